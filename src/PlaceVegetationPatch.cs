/*
 * Temporarily hides certain vegetation entries from ZoneSystem while it places vegetation, by
 * patching every instance PlaceVegetation method whose first two parameters are a type named
 * Vector2s and a UnityEngine.Vector3. When PreventNewVegetation is on and the position argument
 * passes IsInRootAltBiome, the Prefix swaps the instance's m_vegetation list for a copy without
 * entries whose prefab IsTargetVegetationPrefab matches. It passes the original list, field and
 * instance to the Finalizer through __state. The Finalizer then puts the original list back
 * whether or not the method threw, so the filtering lasts for that one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace VelsaZo
{
    [HarmonyPatch]
    internal static class PlaceVegetationPatch
    {
        /// <summary>
        /// Holds what the Finalizer needs to undo the swap; it is only created once at least one
        /// entry was actually removed.
        /// </summary>
        private sealed class PatchState
        {
            internal object OriginalList;
            internal FieldInfo VegetationField;
            internal object Instance;
        }

        /// <summary>
        /// Re-runs the reflection search on each call and yields 0 when ZoneSystem cannot be
        /// resolved.
        /// </summary>
        internal static int GetTargetMethodCount()
        {
            return GetTargetMethods().Count();
        }

        /// <summary>
        /// Harmony calls this to choose what to patch, so every overload matched below gets the
        /// same Prefix and Finalizer.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            return GetTargetMethods();
        }

        private static IEnumerable<MethodInfo> GetTargetMethods()
        {
            Type zone = AccessTools.TypeByName("ZoneSystem");
            if (zone == null)
            {
                return Enumerable.Empty<MethodInfo>();
            }

            return zone.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(delegate (MethodInfo method)
                {
                    if (method.Name != "PlaceVegetation")
                    {
                        return false;
                    }

                    ParameterInfo[] parameters = method.GetParameters();
                    // Only the first two parameters are checked, so overloads with extra trailing
                    // parameters also match; Vector2s is compared by short name, Vector3 by full
                    // name.
                    return parameters.Length >= 2
                        && parameters[0].ParameterType.Name == "Vector2s"
                        && parameters[1].ParameterType.FullName == "UnityEngine.Vector3";
                })
                .ToArray();
        }

        /// <summary>
        /// __args[1] is the Vector3 position used for the biome test; every early return leaves
        /// __state null, which makes the Finalizer a no-op.
        /// </summary>
        private static void Prefix(object __instance, object[] __args, ref object __state)
        {
            RootRemoverPlugin plugin = RootRemoverPlugin.Instance;
            if (plugin == null || !plugin.PreventNewVegetation || __instance == null || __args == null || __args.Length < 2)
            {
                return;
            }

            try
            {
                object generator = RootRemoverPlugin.GetSingleton("WorldGenerator");
                if (generator == null || !RootRemoverPlugin.IsInRootAltBiome(generator, __args[1]))
                {
                    return;
                }

                FieldInfo field = AccessTools.Field(__instance.GetType(), "m_vegetation");
                if (field == null)
                {
                    plugin.LogReflectionFailure("ZoneSystem.m_vegetation was not found. New-root prevention is inactive.");
                    return;
                }

                object originalList = field.GetValue(__instance);
                IList filterable = originalList as IList;
                if (filterable == null)
                {
                    plugin.LogReflectionFailure("ZoneSystem.m_vegetation was not an IList. New-root prevention is inactive.");
                    return;
                }

                // Kept entries are added in their original order to a list built for the field's
                // declared type, so SetValue can accept it.
                IList replacement = CreateListLike(filterable, field.FieldType);
                int removed = 0;
                foreach (object entry in filterable)
                {
                    string prefabName = RootRemoverPlugin.GetUnityObjectName(RootRemoverPlugin.GetMemberValue(entry, "m_prefab"));
                    if (RootRemoverPlugin.IsTargetVegetationPrefab(prefabName))
                    {
                        removed++;
                    }
                    else
                    {
                        replacement.Add(entry);
                    }
                }

                // When nothing matched, the field is left alone and no state is passed, so there
                // is nothing to restore.
                if (removed == 0)
                {
                    return;
                }

                // State is recorded before the swap; if SetValue throws, the catch clears it and
                // the field still holds the original list.
                __state = new PatchState
                {
                    OriginalList = originalList,
                    VegetationField = field,
                    Instance = __instance
                };

                field.SetValue(__instance, replacement);
                if (plugin.VerboseLogging)
                {
                    plugin.LogInfo("Temporarily excluded " + removed + " Greydwarf_Root vegetation entry/entries while generating Root Black Forest.");
                }
            }
            catch (Exception ex)
            {
                plugin.LogWarning("New-root prevention Prefix failed safely; vanilla vegetation list was retained. " + ex.GetBaseException().Message);
                // A null state tells the Finalizer there is no swap to undo.
                __state = null;
            }
        }

        /// <summary>
        /// Returning __exception unchanged keeps the patched method's own outcome: Harmony rethrows
        /// a non-null result and nothing is thrown for null.
        /// </summary>
        private static Exception Finalizer(object __instance, object __state, Exception __exception)
        {
            PatchState state = __state as PatchState;
            if (state == null)
            {
                return __exception;
            }

            try
            {
                // Restores the original list object itself, so later calls see the full vegetation
                // set again.
                state.VegetationField.SetValue(state.Instance, state.OriginalList);
            }
            catch (Exception ex)
            {
                RootRemoverPlugin.Instance?.LogError("Could not restore ZoneSystem.m_vegetation after placement. " + ex.GetBaseException().Message);
            }

            return __exception;
        }

        /// <summary>
        /// If the field type cannot be instantiated (for example an interface), falls back to a
        /// List&lt;T&gt; built from its first generic argument, or List&lt;object&gt;; should that
        /// list not fit the field, the later SetValue throws and the Prefix's catch keeps the
        /// original list.
        /// </summary>
        private static IList CreateListLike(IList source, Type listType)
        {
            try
            {
                return (IList)Activator.CreateInstance(listType);
            }
            catch
            {
                Type elementType = listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
                return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            }
        }
    }
}
