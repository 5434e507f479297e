// The host's part for a run here: loads the plug-in as BepInEx and the engine would, then at each
// world position given as x,z places a zone's vegetation and spawns creatures as the game would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using VelsaZo;

RootRemoverPlugin plugin = new RootRemoverPlugin();
plugin.SendMessage("Awake");
WorldGenerator.instance = new WorldGenerator();
plugin.SendMessage("Update");

ZoneSystem zoneSystem = new ZoneSystem();
foreach (string prefab in new string[] { "Greydwarf_Root", "Beech1", "FirTree", "Rock_4" })
{
    zoneSystem.m_vegetation.Add(new ZoneVegetation { m_prefab = new GameObject(prefab) });
}

SpawnSystem spawnSystem = new SpawnSystem();
foreach (string arg in args)
{
    string[] parts = arg.Split(',');
    if (parts.Length != 2
        || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
        || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z))
    {
        Console.WriteLine("Skipped '" + arg + "': a position is two numbers, x,z.");
        continue;
    }

    Vector3 position = new Vector3(x, 0f, z);
    Console.WriteLine(position + " " + WorldGenerator.instance.GetBiome(position));
    List<GameObject> placed = new List<GameObject>();
    zoneSystem.PlaceVegetation(new Vector2s(), position, placed);
    Console.WriteLine("  placed: " + string.Join(", ", placed.Select(gameObject => gameObject.name)));

    spawnSystem.m_spawned.Clear();
    foreach (string creature in new string[] { "TentaRoot_wild", "Aspect_TentaRoot", "Greydwarf" })
    {
        spawnSystem.Spawn(new SpawnData { m_prefab = new GameObject(creature) }, position, false);
    }

    Console.WriteLine("  spawned: " + string.Join(", ", spawnSystem.m_spawned.Select(gameObject => gameObject.name)));
}
