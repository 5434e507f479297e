using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace VelsaZo
{
    /// <summary>
    /// BepInEx creates this plug-in and the engine calls Awake once and Update every frame. The
    /// patches reach its settings, helpers and log through Instance.
    /// </summary>
    [BepInPlugin("velsazo.rootremover", "Root Remover", "1.0.0")]
    public class RootRemoverPlugin : BaseUnityPlugin
    {
        private const string RootAltBiomeName = "RootBlackForest";
        private const string RootAltRegionName = "Root Black Forest";

        private readonly HashSet<string> loggedReflectionFailures = new HashSet<string>();
        private ConfigEntry<bool> preventNewVegetation;
        private ConfigEntry<bool> preventWildRootSpawning;
        private ConfigEntry<bool> verboseLogging;
        private int blockedSpawnCount;

        internal static RootRemoverPlugin Instance { get; private set; }

        internal bool PreventNewVegetation => preventNewVegetation.Value;

        internal bool PreventWildRootSpawning => preventWildRootSpawning.Value;

        internal bool VerboseLogging => verboseLogging.Value;

        internal object CachedWorldGenerator { get; private set; }

        private void Awake()
        {
            Instance = this;
            preventNewVegetation = Config.Bind("General", "PreventNewVegetation", true, "Leave Greydwarf_Root out of vegetation placed in Root Black Forest zones.");
            preventWildRootSpawning = Config.Bind("General", "PreventWildRootSpawning", true, "Cancel wild TentaRoot_wild and Aspect_TentaRoot spawns inside the Root Black Forest.");
            verboseLogging = Config.Bind("General", "VerboseLogging", false, "Log how many vegetation entries each Root Black Forest zone left out.");

            Harmony harmony = new Harmony("velsazo.rootremover");
            ApplyPatch(harmony, typeof(PlaceVegetationPatch), PlaceVegetationPatch.GetTargetMethodCount(), "ZoneSystem.PlaceVegetation", "New-root prevention");
            ApplyPatch(harmony, typeof(RootVariantSpawnPatch), RootVariantSpawnPatch.GetTargetMethodCount(), "SpawnSystem.Spawn", "Wild root spawn prevention");
        }

        /// <summary>
        /// Harmony 2.4.3 throws on a patch class whose TargetMethods is empty, so each class is
        /// applied on its own, and a missing game type leaves only its own feature inactive.
        /// </summary>
        private void ApplyPatch(Harmony harmony, Type patchType, int targetCount, string target, string feature)
        {
            if (targetCount == 0)
            {
                LogWarning("Hooked 0 " + target + " methods. " + feature + " is inactive.");
                return;
            }

            LogInfo("Hooked " + harmony.CreateClassProcessor(patchType).Patch().Count + " " + target + " method(s).");
        }

        /// <summary>
        /// The world generator exists only once a world is loaded, so it is looked up every frame.
        /// </summary>
        private void Update()
        {
            CachedWorldGenerator = GetSingleton("WorldGenerator");
        }

        internal static object GetSingleton(string typeName)
        {
            Type type = AccessTools.TypeByName(typeName);
            return type == null ? null : GetMemberValue(type, null, "instance");
        }

        /// <summary>
        /// The game's biome type is only known at run time, so GetBiome is called by reflection
        /// and its result compared by name.
        /// </summary>
        internal static bool IsInRootAltBiome(object generator, object position)
        {
            MethodInfo getBiome = AccessTools.Method(generator.GetType(), "GetBiome", new Type[] { typeof(Vector3) });
            object biome = getBiome?.Invoke(generator, new object[] { position });
            return string.Equals(biome?.ToString(), RootAltBiomeName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Both root variants are blocked in the same region, so the prefab does not change it.
        /// </summary>
        internal static string GetSpawnBlockRegion(string prefabName, object generator, Vector3 spawnPoint)
        {
            return IsInRootAltBiome(generator, spawnPoint) ? RootAltRegionName : null;
        }

        internal static object GetMemberValue(object instance, string memberName)
        {
            return instance == null ? null : GetMemberValue(instance.GetType(), instance, memberName);
        }

        /// <summary>
        /// The game keeps some values in fields and others in properties, so both are tried.
        /// </summary>
        private static object GetMemberValue(Type type, object instance, string memberName)
        {
            FieldInfo field = AccessTools.Field(type, memberName);
            if (field != null)
            {
                return field.GetValue(instance);
            }

            PropertyInfo property = AccessTools.Property(type, memberName);
            return property?.GetValue(instance, null);
        }

        internal static string GetUnityObjectName(object value)
        {
            return (value as UnityEngine.Object)?.name;
        }

        internal static bool IsTargetVegetationPrefab(string prefabName)
        {
            return string.Equals(prefabName, "Greydwarf_Root", StringComparison.Ordinal);
        }

        internal void RecordBlockedSpawn(string prefabName, string region, Vector3 spawnPoint, bool eventSpawner)
        {
            blockedSpawnCount++;
            LogInfo("Blocked " + prefabName + " spawn in " + region + " at " + spawnPoint + " (event spawner: " + eventSpawner + "). Blocked so far: " + blockedSpawnCount + ".");
        }

        /// <summary>
        /// The Prefix runs for every zone, so each distinct failure is written only once.
        /// </summary>
        internal void LogReflectionFailure(string message)
        {
            if (loggedReflectionFailures.Add(message))
            {
                LogWarning(message);
            }
        }

        internal void LogInfo(string message)
        {
            Logger.LogInfo(message);
        }

        internal void LogWarning(string message)
        {
            Logger.LogWarning(message);
        }

        internal void LogError(string message)
        {
            Logger.LogError(message);
        }
    }
}
