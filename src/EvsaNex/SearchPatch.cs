/*
 * Patches the player controller and head animation so a search can freeze player input while
 * BlockInput is set and turn the local player's head toward the nearest found piece.
 */
using HarmonyLib;
using UnityEngine;
using Zen.Lib;

namespace EvsaNex;

[HarmonyPatch]
internal static class SearchPatch
{
    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
    [HarmonyPostfix]
    private static void PlayerController_TakeInput(ref bool __result)
    {
        // This only narrows the original result: input is refused while BlockInput is set, and is
        // never granted when the game refused it.
        __result = __result && !Search.BlockInput;
    }

    [HarmonyPatch(typeof(CharacterAnimEvent), nameof(CharacterAnimEvent.UpdateHeadRotation))]
    [HarmonyPrefix]
    private static void CharacterAnimEvent_UpdateHeadRotation(CharacterAnimEvent __instance, ref bool __runOriginal)
    {
        if (__instance.m_character != Player.m_localPlayer) return;
        if (!Player.m_localPlayer.IsReady()) return;
        if (!Search.Result.IsActive || Search.Result.Found.Count == 0) return;

        var headPos = __instance.GetLookFromPos();
        var closest = Vector3.zero;
        var closestDistance = float.PositiveInfinity;
        foreach (var result in Search.Result.Found)
        {
            if (!result.Piece) continue;
            var targetPos = result.Position;

            // Distance is measured from the head position.
            var dist = targetPos.DistanceTo(headPos);

            if (dist >= closestDistance) continue;
            closestDistance = dist;
            closest = targetPos;
        }

        // With every found piece destroyed there is no target, so the game turns the head.
        if (float.IsPositiveInfinity(closestDistance)) return;
        __runOriginal = false;
        // A slerp of 0.1 per call eases the head toward the target instead of snapping, while the
        // game's own head rotation is skipped.
        __instance.m_headLookDir = Vector3.Slerp(__instance.m_headLookDir, (closest - headPos).normalized, 0.1f);
    }
}
