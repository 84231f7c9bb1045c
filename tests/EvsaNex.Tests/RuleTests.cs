// The rules and error paths the jobs rest on, related cases grouped.
using System.Linq;
using UnityEngine;
using Xunit;
using Zen.Lib;
using Zen.Lib.Config;
using static EvsaNex.Tests.World;

namespace EvsaNex.Tests;

public partial class JobTests
{
    [Fact]
    public void Job02_Rules_RefusedItemsGoToTheGameAndAWardConsumesTheUse()
    {
        var o = Area();
        var sign = Sign(o);
        // Each refused use returns false, so the item goes back to the game and the sign shows
        // nothing; the lowercase "wood" entry still refuses Wood, so the test expects the ignore
        // list to match without regard to case.
        using (Setting(Configs.StackableOnly, true))
            Assert.False(Use(sign, "AxeStone"));
        using (Setting(Configs.IgnoredItems, new StringList { "wood" }))
            Assert.False(Use(sign, "Wood"));
        Assert.False(ShowsItem(sign));

        // The ward is placed 2 m east by another player. The Coal use returns true, so it is taken
        // and not passed on, yet the sign still shows no item.
        Ward(o + new Vector3(2, 0, 0));
        Assert.True(Use(sign, "Coal"));
        Assert.False(ShowsItem(sign));
    }

    [Fact]
    public void Job03_Rules_OnlyWatchedContainersInsideTheRadiusCount()
    {
        var o = Area();
        var sign = Sign(o);
        // Each chest holds a different power of two of Wood, so any chest wrongly counted would
        // change the total away from 64.
        Chest(o + new Vector3(2, 0, 0), "Wood", 1, "piece_chest_private");
        Chest(o + new Vector3(3, 0, 0), "Wood", 2, "Cart");
        Chest(o + new Vector3(4, 0, 0), "Wood", 4, "Karve");
        // This chest is instantiated directly instead of being placed by the player, and the test
        // expects its 8 Wood not to count.
        Object.Instantiate(ZNetScene.instance.GetPrefab("piece_chest_wood"), o + new Vector3(5, 0, 0), Quaternion.identity)
            .GetComponent<Container>().GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 8);
        // The upper-case entry must still exclude the lower-case prefab name for the 16 to stay
        // out.
        using (Setting(Configs.IgnoredPieces, new StringList { "PIECE_CHEST_WOOD" }))
        {
            Chest(o + new Vector3(6, 0, 0), "Wood", 16);
            // The frame runs inside the using, so this chest starts while the ignore setting is in
            // force; the setting is restored before the count.
            StandIn.RunFrame();
        }
        // This chest is exactly 20 m from the sign and is expected to be left out. The one at 19.9
        // m is expected to count and holds the 64.
        Chest(o + new Vector3(0, 0, 20), "Wood", 32);
        Chest(o + new Vector3(0, 0, -19.9f), "Wood", 64);

        Use(sign, "Wood");
        Assert.Equal("64", Count(sign));
    }

    [Fact]
    public void Job08_Rules_NotFoundRepeatsHoldsAndSignsWithoutItems()
    {
        var o = Area();
        var sign = Sign(o);
        // No chest holds Honey, so the interaction that follows is expected to end in a centre
        // message.
        Use(sign, "Honey");
        sign.Interact(World.Player, false, false);
        Assert.Equal((MessageHud.MessageType.Center, "No Honey found nearby"), (LastMessage.type, LastMessage.text));

        // The same search within a second, and a held button, do nothing.
        var shown = Messages;
        // This repeats the search inside the one-second window. The call at 65 passes true for the
        // hold argument. The assertion at 66 expects neither to add a message.
        sign.Interact(World.Player, false, false);
        StandIn.Run(1.1f);
        sign.Interact(World.Player, true, false);
        Assert.Equal(shown, Messages);

        // A player in a ward he cannot access is told it is private.
        Ward(o + new Vector3(0, 0, -13));
        // Waiting 1.1 s moves past the repeat window, so the message that follows comes from the
        // ward check.
        StandIn.Run(1.1f);
        sign.Interact(World.Player, false, false);
        Assert.Equal("Private zone", LastMessage.text);

        // A sign without an item opens the game's text input.
        var blank = Sign(o + new Vector3(2, 0, 0));
        StandIn.RunFrame();
        Assert.True(blank.Interact(World.Player, false, false));
        Assert.True(TextInput.IsVisible());
        TextInput.instance.OnEnter("Tools");
        Assert.Equal("Tools", blank.m_textWidget.text);

        // Without ward access nothing happens.
        Ward(o + new Vector3(3, 0, 0));
        StandIn.RunFrame();
        Assert.False(sign.Interact(World.Player, false, false));
        Assert.False(TextInput.IsVisible());
    }

    [Fact]
    public void Job08_Rules_TheViewTurnsUnlessFocusIsOffOrInverted()
    {
        var o = Area();
        var sign = Sign(o);
        Chest(o + new Vector3(6, 0, 0), "Stone", 1);
        Use(sign, "Stone");

        // With camera focus off by default, the player keeps looking north, and the centre message
        // carries an amount of 0.
        using (Setting(Configs.SearchResultCameraFocusDefault, false))
            sign.Interact(World.Player, false, false);
        Assert.Equal(Vector3.forward, World.Player.GetLookDir());
        Assert.Equal(0, LastMessage.amount);

        StandIn.Run(1.1f);
        // After the setting is restored, holding LeftShift is expected to invert it, so the view
        // still does not turn.
        ZInput.Press(KeyCode.LeftShift);
        sign.Interact(World.Player, false, false);
        ZInput.Release(KeyCode.LeftShift);
        Assert.Equal(Vector3.forward, World.Player.GetLookDir());
    }

    [Fact]
    public void Job11_Rules_TooltipsGamepadSettingAndDragging()
    {
        var o = Area();
        Chest(o + new Vector3(3, 0, 0), "Stone", 2);
        var gui = InventoryGui.instance;
        gui.Show(null);
        // Moving the pointer off screen means a hover comes only from the explicit OnPointerEnter
        // calls.
        ZInput.pointerPosition = new Vector3(-999, -999, 0);

        // A crafting requirement's tooltip keeps the raw token and searches its item.
        gui.SetupRequirementList(ZNetScene.instance.GetPrefab("fire_pit").GetComponent<Piece>().m_resources);
        var tooltip = gui.m_recipeRequirementList[0].GetComponent<UITooltip>();
        Assert.Equal("$item_stone", tooltip.m_text);
        tooltip.OnPointerEnter();
        Assert.Equal("Stone closest in Chest", Search(false));
        tooltip.OnPointerExit();

        // A build requirement in the piece selection, and a tooltip that is not an item.
        Hud.instance.TogglePieceSelection();
        Hud.instance.SetupPieceInfo(ZNetScene.instance.GetPrefab("wood_stack").GetComponent<Piece>());
        Hud.instance.m_requirementItems[0].GetComponent<UITooltip>().OnPointerEnter();
        Assert.Equal("No Wood found nearby", Search(false));
        // This reuses the crafting tooltip with text that is not an item token, so no search
        // message is expected.
        tooltip.m_text = "Keeps you warm";
        tooltip.OnPointerEnter();
        Assert.Null(Search(false));
        Hud.HidePieceSelection();

        // The gamepad's selected item; with the setting off only god mode searches.
        World.Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Stone"), 1);
        gui.Show(null);
        using (Setting(Configs.InventorySearchEnabled, false))
        {
            // With the setting off, the gamepad press gives nothing, and the same press gives a
            // result once god mode is on.
            Assert.Null(Search(true));
            World.Player.m_godMode = true;
            Assert.Equal("Stone closest in Chest", Search(true));
            World.Player.m_godMode = false;
        }

        // The drop button catches clicks only while an item is dragged.
        gui.Show(null);
        // Selecting an item starts a drag, which turns on raycasts for the drop button; selecting
        // null turns them off again.
        gui.OnSelectedItem(gui.m_playerGrid, World.Player.GetInventory().GetItemAt(0, 0));
        Assert.True(gui.m_dropButton.image.raycastTarget);
        gui.OnSelectedItem(gui.m_playerGrid, null);
        Assert.False(gui.m_dropButton.image.raycastTarget);
        gui.Hide();
        World.Player.GetInventory().RemoveItem("$item_stone", 1);
    }

    /// <summary>
    /// Hovers for a frame, then releases Inventory Search (the middle mouse button or the
    /// gamepad's Y); returns the message it brought, if any.
    /// </summary>
    private static string Search(bool gamepad)
    {
        // Waiting 1.1 s clears the repeat window left by the previous search, and the frame
        // afterwards lets the hover register before the press.
        StandIn.Run(1.1f);
        ZInput.m_gamepadActive = gamepad;
        StandIn.RunFrame();
        var shown = Messages;
        // The button is held as an object because it is a key code for the mouse and an input name
        // for the gamepad.
        object button = gamepad ? "JoyButtonY" : KeyCode.Mouse2;
        ZInput.Press(button);
        ZInput.Release(button);
        StandIn.RunFrame();
        ZInput.m_gamepadActive = false;
        // Only a rise in the message count is taken as this press's result; otherwise the result
        // is null.
        return Messages > shown ? LastMessage.text : null;
    }

    [Fact]
    public void Job11_Rules_AHoverIsConsumedByOnePress()
    {
        var o = Area();
        World.Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Honey"), 1);
        InventoryGui.instance.Show(null);
        ZInput.pointerPosition = new Vector3(35, 35, 0);
        Assert.Equal("No Honey found nearby", Search(false));

        ZInput.pointerPosition = new Vector3(-999, -999, 0);
        // The second press brings no message, as the test expects the earlier hover to have been
        // spent by the first press.
        Assert.Null(Search(false));
        InventoryGui.instance.Hide();
        World.Player.GetInventory().RemoveItem("$item_honey", 1);
    }

    [Fact]
    public void Job12_Rules_OtherFiresAreLeftToTheGame()
    {
        var o = Area();
        Chest(o + new Vector3(3, 0, 0), "Wood", 6);
        var fire = Place("fire_pit", o).GetComponent<Fireplace>();
        StandIn.RunFrame();
        var zdo = fire.m_nview.GetZDO();

        // At 10 fuel the fire is treated as full, and the game's own refusal message is expected.
        zdo.Set(ZDOVars.s_fuel, 10f);
        var shown = Messages;
        Assert.False(fire.Interact(World.Player, false, false));
        Assert.Equal((shown + 1, "Can't add more Wood"), (Messages, LastMessage.text));

        zdo.Set(ZDOVars.s_fuel, 0f);
        // The alternate interaction and an infinite-fuel fire both return false. The Wood then
        // comes from the player's inventory, giving 1 fuel, not from the chest's 6.
        Assert.False(fire.Interact(World.Player, false, true));
        fire.m_infiniteFuel = true;
        Assert.False(fire.Interact(World.Player, false, false));
        fire.m_infiniteFuel = false;
        World.Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Wood"), 1);
        Assert.True(fire.Interact(World.Player, false, false));
        Assert.Equal(1f, zdo.GetFloat(ZDOVars.s_fuel));
        fire.m_canTurnOff = true;
        // With turning off allowed, the same interaction puts the fuel back to 0, and no chest is
        // left highlighted.
        Assert.True(fire.Interact(World.Player, false, false));
        Assert.Equal(0f, zdo.GetFloat(ZDOVars.s_fuel));
        Assert.Empty(Highlight.Selected);
    }
}
