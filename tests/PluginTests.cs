/*
 * Tests check a plug-in that, once loaded, keeps Greydwarf_Root out of vegetation placed at a
 * forest position and cancels spawns of root prefabs there, with each behaviour switched by a
 * config entry. Load builds the one shared plug-in, while Zone, Place and Spawns build fresh game
 * objects for every check. Tests that change a setting or WorldGenerator.instance put it back
 * afterwards, because later tests expect both settings on and a generator present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using VelsaZo;
using Xunit;

namespace VelsaZo.Tests
{
    /// <summary>
    /// Patches are process-wide, so the plug-in is loaded once, as the example loads it, and the
    /// tests share one class so that they run one after another.
    /// </summary>
    public class PluginTests
    {
        /// <summary>
        /// The static initialiser runs Load once, before any test reads Plugin.
        /// </summary>
        private static readonly RootRemoverPlugin Plugin = Load();
        /// <summary>
        /// Tests treat x = -2000 as forest and x = 2000 as not forest.
        /// </summary>
        private static readonly Vector3 Forest = new Vector3(-2000f, 0f, 0f);
        private static readonly Vector3 BlackForest = new Vector3(2000f, 0f, 0f);

        private static RootRemoverPlugin Load()
        {
            RootRemoverPlugin plugin = new RootRemoverPlugin();
            plugin.SendMessage("Awake");
            WorldGenerator.instance = new WorldGenerator();
            // Update is sent only after WorldGenerator.instance exists, the same order the tests
            // use when they swap the instance.
            plugin.SendMessage("Update");
            return plugin;
        }

        private static ZoneSystem Zone()
        {
            ZoneSystem zone = new ZoneSystem();
            // The root is listed first, so the expected arrays show that the order is kept and
            // only the root is dropped.
            zone.m_vegetation.Add(new ZoneVegetation { m_prefab = new GameObject("Greydwarf_Root") });
            zone.m_vegetation.Add(new ZoneVegetation { m_prefab = new GameObject("Beech1") });
            return zone;
        }

        private static string[] Place(ZoneSystem zone, Vector3 at)
        {
            List<GameObject> placed = new List<GameObject>();
            zone.PlaceVegetation(new Vector2s(), at, placed);
            return placed.Select(gameObject => gameObject.name).ToArray();
        }

        private static bool Spawns(string prefab, Vector3 at)
        {
            SpawnSystem spawnSystem = new SpawnSystem();
            spawnSystem.Spawn(new SpawnData { m_prefab = new GameObject(prefab) }, at, false);
            // One spawned object means the spawn went through, and zero means it was cancelled.
            return spawnSystem.m_spawned.Count == 1;
        }

        private static void Set(string key, bool value)
        {
            // Binding the same section and key returns the entry the plug-in reads, so setting
            // Value switches its behaviour; true is the default the tests restore.
            Plugin.Config.Bind("General", key, true, "").Value = value;
        }

        [Fact]
        public void AwakeHooksOnePlaceVegetationAndOneSpawn()
        {
            // Names are sorted so the order of patching does not matter, and exactly two methods
            // must be patched.
            Assert.Equal(new[] { "PlaceVegetation", "Spawn" }, Harmony.GetAllPatchedMethods().Select(method => method.Name).OrderBy(name => name));
        }

        [Fact]
        public void ForestZoneIsPlacedWithoutGreydwarfRootAndListIsKept()
        {
            ZoneSystem zone = Zone();
            List<ZoneVegetation> original = zone.m_vegetation;

            Assert.Equal(new[] { "Beech1" }, Place(zone, Forest));
            // The zone must keep the same list object, still holding both entries, after a
            // filtered placement.
            Assert.Same(original, zone.m_vegetation);
            Assert.Equal(2, original.Count);
        }

        [Fact]
        public void GreydwarfRootIsPlacedOutsideForestOrWhenPreventionIsOff()
        {
            Assert.Equal(new[] { "Greydwarf_Root", "Beech1" }, Place(Zone(), BlackForest));
            Set("PreventNewVegetation", false);
            try
            {
                Assert.Equal(new[] { "Greydwarf_Root", "Beech1" }, Place(Zone(), Forest));
            }
            finally
            {
                Set("PreventNewVegetation", true);
            }
        }

        [Fact]
        public void ThrowingPlacementReachesCallerAndRestoresList()
        {
            ZoneSystem zone = Zone();
            List<ZoneVegetation> original = zone.m_vegetation;

            // A null output list makes placement throw, and the exception must reach the caller
            // with the original list still in place.
            Assert.Throws<NullReferenceException>(() => zone.PlaceVegetation(new Vector2s(), Forest, null));
            Assert.Same(original, zone.m_vegetation);
        }

        [Fact]
        public void ForestCancelsBothRootVariantsAndSpawnsOthers()
        {
            Assert.False(Spawns("TentaRoot_wild", Forest));
            Assert.False(Spawns("Aspect_TentaRoot", Forest));
            Assert.True(Spawns("Greydwarf", Forest));
        }

        [Fact]
        public void RootsSpawnWhereNothingBlocksThem()
        {
            Assert.True(Spawns("TentaRoot_wild", BlackForest));
            Assert.True(Spawns("Aspect_TentaRoot", BlackForest));
            // A lowercase name still spawns in the forest, so name matching must be
            // case-sensitive.
            Assert.True(Spawns("tentaroot_wild", Forest));

            // With no generator, an Update makes roots spawn in the forest, and the generator is
            // restored with another Update before the remaining checks.
            WorldGenerator.instance = null;
            Plugin.SendMessage("Update");
            Assert.True(Spawns("TentaRoot_wild", Forest));
            WorldGenerator.instance = new WorldGenerator();
            Plugin.SendMessage("Update");

            Set("PreventWildRootSpawning", false);
            try
            {
                Assert.True(Spawns("TentaRoot_wild", Forest));
            }
            finally
            {
                Set("PreventWildRootSpawning", true);
            }
        }
    }
}
