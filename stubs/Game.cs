// Stand-in for the game's own types that the patches look up by name: a small world with a Root
// Black Forest region, vegetation placement and creature spawning.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public enum Biome
{
    Meadows,
    BlackForest,
    RootBlackForest,
    Plains
}

public struct Vector2s
{
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    /// <summary>
    /// Meadows near the centre, then a Black Forest ring whose western half is the Root Black
    /// Forest, then Plains.
    /// </summary>
    public Biome GetBiome(Vector3 point)
    {
        double distance = Math.Sqrt(point.x * point.x + point.z * point.z);
        if (distance < 1000)
        {
            return Biome.Meadows;
        }

        if (distance < 3000)
        {
            return point.x < 0 ? Biome.RootBlackForest : Biome.BlackForest;
        }

        return Biome.Plains;
    }
}

public class ZoneVegetation
{
    public GameObject m_prefab;
}

public class ZoneSystem
{
    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlaceVegetation(Vector2s zoneID, Vector3 zoneCenterPos, List<GameObject> placed)
    {
        foreach (ZoneVegetation vegetation in m_vegetation)
        {
            placed.Add(vegetation.m_prefab);
        }
    }
}

public class SpawnData
{
    public GameObject m_prefab;
}

public class SpawnSystem
{
    public List<GameObject> m_spawned = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn(SpawnData critter, Vector3 spawnPoint, bool eventSpawner)
    {
        m_spawned.Add(critter.m_prefab);
    }
}
