/*
 * Cancels SpawnSystem.Spawn(SpawnData, Vector3, bool) calls that would create TentaRoot_wild or
 * Aspect_TentaRoot when PreventWildRootSpawning is on and GetSpawnBlockRegion names a region for
 * the spawn point. Each blocked spawn is recorded through RecordBlockedSpawn. Every other case,
 * including an exception during the checks, returns true and lets the original spawn run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace VelsaZo
{
    [HarmonyPatch]
    internal static class RootVariantSpawnPatch
    {
        internal static int GetTargetMethodCount()
        {
            return GetTargetMethods().Count();
        }

        private static IEnumerable<MethodBase> TargetMethods()
        {
            return GetTargetMethods();
        }

        private static IEnumerable<MethodInfo> GetTargetMethods()
        {
            Type spawnSystem = AccessTools.TypeByName("SpawnSystem");
            if (spawnSystem == null)
            {
                return Enumerable.Empty<MethodInfo>();
            }

            return spawnSystem.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(delegate (MethodInfo method)
                {
                    if (method.Name != "Spawn")
                    {
                        return false;
                    }

                    ParameterInfo[] parameters = method.GetParameters();
                    // Exactly three parameters with these types are required, so other Spawn
                    // overloads are left unpatched.
                    return parameters.Length == 3
                        && parameters[0].ParameterType.Name == "SpawnData"
                        && parameters[1].ParameterType == typeof(Vector3)
                        && parameters[2].ParameterType == typeof(bool);
                })
                .ToArray();
        }

        /// <summary>
        /// Harmony binds these arguments by name, so critter, spawnPoint and eventSpawner must
        /// match the target method's parameter names; returning false skips the original Spawn.
        /// </summary>
        [HarmonyPrefix]
        private static bool Prefix(object critter, Vector3 spawnPoint, bool eventSpawner)
        {
            RootRemoverPlugin plugin = RootRemoverPlugin.Instance;
            if (plugin == null || !plugin.PreventWildRootSpawning || critter == null)
            {
                return true;
            }

            try
            {
                string prefabName = RootRemoverPlugin.GetUnityObjectName(RootRemoverPlugin.GetMemberValue(critter, "m_prefab"));
                // Ordinal comparison means only these exact, case-sensitive names are filtered.
                bool targetVanillaPrefab = string.Equals(prefabName, "TentaRoot_wild", StringComparison.Ordinal);
                bool targetAspectPrefab = string.Equals(prefabName, "Aspect_TentaRoot", StringComparison.Ordinal);
                if (!targetVanillaPrefab && !targetAspectPrefab)
                {
                    return true;
                }

                // Uses the plugin's cached generator; until one is cached, no spawn is blocked.
                object generator = plugin.CachedWorldGenerator;
                if (generator == null)
                {
                    return true;
                }

                string region = RootRemoverPlugin.GetSpawnBlockRegion(prefabName, generator, spawnPoint);
                // A null or empty region means the point lies outside every blocked region.
                if (string.IsNullOrEmpty(region))
                {
                    return true;
                }

                plugin.RecordBlockedSpawn(prefabName, region, spawnPoint, eventSpawner);
                return false;
            }
            catch (Exception ex)
            {
                plugin.LogWarning("TentaRoot variant spawn filter failed safely; original spawn was allowed. " + ex.GetBaseException().Message);
                return true;
            }
        }
    }
}
