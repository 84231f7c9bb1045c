using HarmonyLib;
using Zen;
using Zen.Lib;

namespace EvsaNex;

[HarmonyPatch]
public static class FindLightsFuel
{
    [HarmonyPatch(typeof(Fireplace), nameof(Fireplace.Interact))]
    [HarmonyPrefix]
    private static void Fireplace_Interact(Fireplace __instance, Humanoid user, bool hold, bool alt, ref bool __runOriginal)
    {
        Logging<Plugin>.Info($"Interact with {__instance.m_piece.m_name}");

        // The alternate interaction is left to the game.
        if (alt) return;
        var curFuel = __instance.m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);

        // Fireplaces that never need fuel or cannot take it are skipped. So are lit ones that can
        // be turned off, since interacting with those toggles them rather than refuels.
        if (__instance.m_infiniteFuel || !__instance.m_canRefill || __instance.m_canTurnOff && curFuel > 0) return;
        var itemName = __instance.m_fuelItem?.GetName();
        // Without a fuel item there is nothing to search for.
        if (itemName == null) return;

        // Fuel is Full: However the user is still interacting with the fireplace.  Assume the user is attempting to light a torch.
        // Alert the user that we could not add anymore fuel to the fireplace.
        if (__instance.IsFuelDaysFull())
        {
            Logging<Plugin>.Info("Can not add more fuel");
            var text = Localization.instance.Localize("$msg_cantaddmore", itemName);
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, text);
            // Skipping the original stops the game's own interaction once the message is shown.
            __runOriginal = false;
            return;
        }

        // Player has fuel in their inventory
        if (user.GetInventory().HaveItem(itemName)) return;

        // Scan nearby
        Search.Find(Search.All.Containers, itemName, __instance.transform.position,
            Configs.FuelSearchRange.Value, true, true, true, true, null);
    }
}
