/*
 * After each Container wakes, attaches a WatcherContainer component to its game object.
 */
using HarmonyLib;

namespace EvsaNex;

[HarmonyPatch]
public static class ContainerPatch
{
    [HarmonyPatch(typeof(Container), nameof(Container.Awake))]
    [HarmonyPostfix]
    private static void Container_Awake(Container __instance)
    {
        __instance.gameObject.AddComponent<WatcherContainer>();
    }
}
