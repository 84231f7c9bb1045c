// One test a job (../shared/jobs.md), each driven through the game's own classes.
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zen.Lib;
using Zen.Lib.Controls;
using static EvsaNex.Tests.World;

namespace EvsaNex.Tests;

public partial class JobTests
{
    /// <summary>
    /// Counts the prefixes, postfixes and transpilers owned by the plug-in's ID across all patched
    /// methods. Finalizers are not counted. ZenMod.OnDestroy unpatches by the mod's Harmony ID, so
    /// Job16 expects 0 after unload and 20 again after reload.
    /// </summary>
    private static int PatchCount() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
        .Sum(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Count(x => x.owner == Plugin.PluginID));

    [Fact]
    public void Job01_LoadsPatchesAndSetsUpSignsAndWatchers()
    {
        // Initialized turns true only after WorldStart or HotRestore, so the world is already
        // running here.
        Assert.True(World.Plugin && ZenMod<Plugin>.Initialized);
        Assert.Equal("RenvoTro.EvsaNex", World.Plugin.Info.Metadata.GUID);
        Assert.Equal(20, PatchCount());
        // KeyHint.Create drops an identical (type, action, order) hint, so 2 means two distinct
        // hints were made.
        Assert.Equal(2, KeyHint.Shown.Count);

        // The sign prefab carries an inactive "EvsaNex" layout child with a "0" count, an icon
        // material and a black outline.
        var prefab = ZNetScene.instance.GetPrefab("sign");
        var layout = prefab.transform.Find("EvsaNex");
        Assert.False(layout.gameObject.activeSelf);
        Assert.Equal("0", layout.Find("Text").GetComponent<TextMeshProUGUI>().text);
        var icon = layout.Find("IconImage");
        Assert.Equal("SignIcon", icon.GetComponent<Image>().material.name);
        Assert.Equal(Color.black, icon.Find("IconImageOutline").GetComponent<Image>().material.color);
        var piece = prefab.GetComponent<Piece>();
        Assert.Null(piece.m_craftingStation);
        // The default recipe is checked in list order as prefab name and amount, the form
        // ToRequirements turns into Piece.Requirement entries.
        Assert.Equal(["Wood:2", "Coal:1"], piece.m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}"));
        // Watcher components are attached to the wood pile, beehive and item stand prefabs, so
        // placed copies carry them.
        Assert.NotNull(ZNetScene.instance.GetPrefab("wood_stack").GetComponent<WatcherStaticResource>());
        Assert.NotNull(ZNetScene.instance.GetPrefab("piece_beehive").GetComponent<WatcherBeehive>());
        Assert.NotNull(ZNetScene.instance.GetPrefab("itemstand").GetComponent<WatcherItemStand>());

        // A placed sign carries its own copy of the layout.
        var sign = Sign(Area());
        var item = sign.GetComponent<SignItem>();
        Assert.Same(sign.transform.Find("EvsaNex").gameObject, item.itemLayout);
        Assert.Same(sign, item.vanillaSign);
        // Each placed sign has its own count text, distinct from the prefab's.
        Assert.NotSame(prefab.GetComponent<SignItem>().qtyText, item.qtyText);
    }

    [Fact]
    public void Job02_UsingAnItemAssignsItAndUsingItAgainClears()
    {
        var o = Area();
        var sign = Sign(o);
        // The default detect range is 20 (checked in Job14), so the chest 25 away is ignored and
        // the count is 25, from the first chest alone.
        Chest(o + new Vector3(5, 0, 0), "Wood", 25);
        Chest(o + new Vector3(25, 0, 0), "Wood", 7);

        Assert.True(Use(sign, "Wood"));
        Assert.True(ShowsItem(sign));
        Assert.Equal("25", Count(sign));
        Assert.Equal("icon_Wood", sign.transform.Find("EvsaNex").Find("IconImage").GetComponent<Image>().sprite.name);
        // Setting holds the value only for the using block. In text mode the layout hides and the
        // sign text shows name and count.
        using (Setting(Configs.ItemDisplayStyle, Configs.ItemDisplayMode.Text))
        {
            Assert.False(ShowsItem(sign));
            Assert.Equal("Wood\n25", sign.m_textWidget.text);
        }

        // Using the same item a second time clears the assignment, and the sign falls back to its
        // plain text.
        Assert.True(Use(sign, "Wood"));
        Assert.False(ShowsItem(sign));
        Assert.Equal("Sign", sign.m_textWidget.text);
    }

    [Fact]
    public void Job03_ChestChangesUpdateTheSignAtOnce()
    {
        var o = Area();
        var sign = Sign(o);
        Use(sign, "Wood");
        var chest = Chest(o + new Vector3(0, 0, 6));
        // A frame is run after placing the chest and before its contents change.
        StandIn.RunFrame();

        // The count follows chest changes with no frame in between: 30, then 30 − 12 = 18.
        Add(chest, "Wood", 30);
        Assert.Equal("30", Count(sign));
        chest.GetInventory().RemoveItem("$item_wood", 12);
        Assert.Equal("18", Count(sign));

        // Unity's Object.Destroy takes effect at the end of the frame, so a frame runs before the
        // count drops to 0.
        Object.Destroy(chest.gameObject);
        StandIn.RunFrame();
        Assert.Equal("0", Count(sign));
    }

    [Fact]
    public void Job04_PilesAndListedPiecesCountTheirBuildResources()
    {
        var o = Area();
        var woodSign = Sign(o);
        var coinSign = Sign(o + new Vector3(1, 0, 0));
        // "wood_stack" ends in "_stack", so IsStackOrPile treats it as a pile that counts its
        // build resources (10 Wood).
        var stack = Place("wood_stack", o + new Vector3(4, 0, 0));
        Place("piece_chest_treasure", o + new Vector3(-4, 0, 0));
        Use(woodSign, "Wood");
        Use(coinSign, "Coins");

        // The treasure chest's Wood is not in its listed resources.
        Assert.Equal("10", Count(woodSign));
        // The treasure chest is counted only for its listed resources, 50 Coins.
        Assert.Equal("50", Count(coinSign));
        Object.Destroy(stack);
        StandIn.RunFrame();
        Assert.Equal("0", Count(woodSign));
    }

    [Fact]
    public void Job05_BeehivesCountTheirHoneyLevel()
    {
        var o = Area();
        var sign = Sign(o);
        var hive = Place("piece_beehive", o + new Vector3(3, 0, 0)).GetComponent<Beehive>();
        // With one second per unit, 2.5 seconds yields 2 whole units of honey.
        hive.m_secPerUnit = 1;
        Use(sign, "Honey");
        Assert.Equal("0", Count(sign));

        StandIn.Run(2.5f);
        Assert.Equal("2", Count(sign));
    }

    [Fact]
    public void Job06_ItemStandsCountTheItemTheyHold()
    {
        var o = Area();
        var sign = Sign(o);
        var stand = Place("itemstand", o + new Vector3(3, 0, 0)).GetComponent<ItemStand>();
        Use(sign, "Ruby");

        // An item stand counts the single item it holds, and 0 once the item is dropped.
        stand.UseItem(World.Player, Item("Ruby"));
        Assert.Equal("1", Count(sign));
        stand.DropItem();
        Assert.Equal("0", Count(sign));
    }

    [Fact]
    public void Job07_HoverTextShowsPromptsItemAndExactCount()
    {
        var o = Area();
        var sign = Sign(o);
        Chest(o + new Vector3(3, 0, 0), "Coins", 12345);
        Use(sign, "Coins");

        // Hover text shows the exact count grouped ("12,345") in MinorInfo grey. The sign face
        // uses ToHumanString: 12345 * 10 / 1000 = 123 tenths, which gives "12.3k".
        Assert.Equal("Sign\n[<color=yellow><b>E</b></color>] Search\n[<color=yellow><b>1-8</b></color>] Set item\n" +
            "<color=#A0A0A0>Coins</color><color=#A0A0A0>  12,345</color>", sign.GetHoverText());
        Assert.Equal("12.3k", Count(sign));
        // In text mode the interact prompt reads Write instead of Search, and no count is shown.
        using (Setting(Configs.ItemDisplayStyle, Configs.ItemDisplayMode.Text))
            Assert.Equal("Sign\n[<color=yellow><b>E</b></color>] Write\n[<color=yellow><b>1-8</b></color>] Set item\n" +
                "<color=#A0A0A0>Coins</color>", sign.GetHoverText());
        // Once a ward is placed 2 units away and a frame runs, both prompts are dropped, leaving
        // only the title and the item.
        Ward(o + new Vector3(0, 0, 2));
        StandIn.RunFrame();
        Assert.Equal("Sign\n<color=#A0A0A0>Coins</color>", sign.GetHoverText());
    }

    [Fact]
    public void Job08_InteractingSearchesHighlightsAndTurnsTheView()
    {
        var o = Area();
        var sign = Sign(o);
        Chest(o + new Vector3(4, 0, 0), "Wood", 5);
        Chest(o + new Vector3(-12, 0, 0), "Wood", 1);
        Chest(o + new Vector3(0, 0, 5), "Stone", 9);
        Use(sign, "Wood");

        // Interacting reports the closest match (Chest, 5 Wood at distance 4) in the top-left
        // message.
        sign.Interact(World.Player, false, false);
        Assert.Equal((MessageHud.MessageType.TopLeft, "Wood closest in Chest", 5), (LastMessage.type, LastMessage.text, LastMessage.amount));
        // Both Wood chests, at +4 and −12, are highlighted, and the Stone chest is not. The list
        // is sorted for a stable comparison.
        Assert.Equal([4f, -12f], Highlight.Selected.Select(p => p.transform.position.x - o.x).OrderDescending());
        // The player's view is turned to face the closest chest from the head point.
        var toChest = (o + new Vector3(4, 0, 0) - World.Player.GetHeadPoint()).normalized;
        Assert.Equal(toChest, World.Player.GetLookDir());

        // Input is blocked for a second while the head keeps turning to the closest result.
        ZInput.Press(KeyCode.W);
        var start = World.Player.transform.position;
        // After 0.5 s of holding W the player has not moved. After 1.5 s in all, movement has
        // resumed.
        StandIn.Run(0.5f);
        Assert.Equal(start, World.Player.transform.position);
        StandIn.Run(1f);
        ZInput.Release(KeyCode.W);
        Assert.NotEqual(start, World.Player.transform.position);
        var head = World.Player.GetComponentInChildren<CharacterAnimEvent>();
        // The head look direction stays on the closest chest to within 0.05.
        Assert.True(Vector3.Distance(head.m_headLookDir, (o + new Vector3(4, 0, 0) - head.GetLookFromPos()).normalized) < 0.05f);

        // By 10.5 s every highlight timer has expired, and Highlight.Expire has removed its piece.
        StandIn.Run(9f);
        Assert.Empty(Highlight.Selected);
    }

    [Fact]
    public void Job09_SignTextLosesTagsAndGetsItsLook()
    {
        var o = Area();
        var sign = Sign(o);
        StandIn.RunFrame();
        // Rich-text tags (anything in angle brackets) are stripped. The text gets bold small caps
        // and a 0.05 outline.
        sign.SetText("<b>Hello</b> there");
        Assert.Equal("Hello there", sign.m_textWidget.text);
        Assert.Equal(FontStyles.Bold | FontStyles.SmallCaps, sign.m_textWidget.fontStyle);
        Assert.Equal(0.05f, sign.m_textWidget.outlineWidth);
        // With tag stripping off, the text is kept as written and only Bold is applied.
        using (Setting(Configs.NoRichTextTags, false))
            sign.SetText("<b>HI</b>");
        Assert.Equal("<b>HI</b>", sign.m_textWidget.text);
        Assert.Equal(FontStyles.Bold, sign.m_textWidget.fontStyle);

        var red = new Color(1, 0, 0);
        // The text colour follows the setting while it is held and changes back when it is
        // restored.
        using (Setting(Configs.SignTextColor, red))
            Assert.Equal(red, sign.m_textWidget.color);
        Assert.NotEqual(red, sign.m_textWidget.color);
    }

    [Fact]
    public void Job10_AssignmentIsSavedAndShared()
    {
        var o = Area();
        Chest(o + new Vector3(3, 0, 0), "Stone", 8);
        var sign = Sign(o);
        Use(sign, "Stone");
        var zdo = sign.m_nview.GetZDO();
        // The assignment is stored in the ZDO as the stable hash of the prefab name, matching
        // GetPrefabHash.
        Assert.Equal("Stone".GetStableHashCode(), zdo.GetInt(ZDOVars.s_itemPrefab));

        // Loaded again from its ZDO.
        Object.Destroy(sign.gameObject);
        // Setting m_initZDO makes the next placed sign load from the saved ZDO. Two frames then
        // let it show the item.
        ZNetView.m_initZDO = zdo;
        var loaded = Sign(o);
        StandIn.RunFrame();
        StandIn.RunFrame();
        Assert.True(ShowsItem(loaded));
        Assert.Equal("8", Count(loaded));

        // Another player's reset, then assignment, reach this sign.
        loaded.m_nview.HandleRPC(12345, "RPC_SyncDisplayItem", 0);
        Assert.False(ShowsItem(loaded));
        loaded.m_nview.HandleRPC(12345, "RPC_SyncDisplayItem", "Stone".GetStableHashCode());
        Assert.Equal("8", Count(loaded));
        // This player's own broadcast and an unknown item change nothing.
        loaded.m_nview.HandleRPC(ZNet.GetUID(), "RPC_SyncDisplayItem", 0);
        loaded.m_nview.HandleRPC(12345, "RPC_SyncDisplayItem", 999);
        Assert.True(ShowsItem(loaded));
        Assert.Equal("8", Count(loaded));
    }

    [Fact]
    public void Job11_InventorySearchFindsTheHoveredItem()
    {
        var o = Area();
        Chest(o + new Vector3(3, 0, 0), "Coal", 4);
        World.Player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab("Coal"), 1);
        InventoryGui.instance.Show(null);
        // The pointer rests over a slot holding Coal. Clicking the middle mouse button then
        // searches for it and closes the inventory.
        ZInput.pointerPosition = new Vector3(35, 35, 0);
        StandIn.RunFrame();

        ZInput.Press(KeyCode.Mouse2);
        ZInput.Release(KeyCode.Mouse2);
        StandIn.RunFrame();
        Assert.Equal("Coal closest in Chest", LastMessage.text);
        Assert.False(InventoryGui.IsVisible());
        // The Coal added above is removed so the player's inventory ends as it began.
        World.Player.GetInventory().RemoveItem("$item_coal", 1);
    }

    [Fact]
    public void Job12_AnUnlitFireSearchesNearbyContainersForFuel()
    {
        var o = Area();
        Chest(o + new Vector3(3, 0, 0), "Wood", 6);
        var fire = Place("fire_pit", o).GetComponent<Fireplace>();
        StandIn.RunFrame();

        // Only messages added after this point are checked.
        var before = Messages;
        fire.Interact(World.Player, false, false);
        Assert.Contains(MessageHud.instance.m_messages.Skip(before), m => m.text == "Wood closest in Chest");
        // Only the one chest holding Wood is highlighted.
        Assert.Single(Highlight.Selected);
    }

    [Fact]
    public void Job13_MovingAChestUpdatesSignsAtBothPlaces()
    {
        var o = Area();
        var near = Sign(o);
        var far = Sign(o + new Vector3(100, 0, 0));
        Chest(o + new Vector3(3, 0, 0), "Wood", 9);
        Use(near, "Wood");
        Use(far, "Wood");
        Assert.Equal(("9", "0"), (Count(near), Count(far)));

        var chest = Object.FindObjectsByType<Piece>(FindObjectsSortMode.None).First(p => p.transform.position == o + new Vector3(3, 0, 0));
        // Redecorate.Move notifies the chest's IRedecorate components before and after. The 9 Wood
        // then moves from the near sign to the far one, now 3 away.
        Redecorate.Move(chest, o + new Vector3(103, 0, 0), Quaternion.identity);
        Assert.Equal(("0", "9"), (Count(near), Count(far)));
    }

    [Fact]
    public void Job14_SettingsAreRangedAndReapplyTheSignRecipe()
    {
        // AcceptRange clamps the value: 40 is stored as the maximum, 25.
        using (Setting(Configs.SignDetectRange, 40f))
            Assert.Equal(25f, Configs.SignDetectRange.Value);
        Assert.Equal(("General", 20f, "Radius of the sign to search for containers."),
            (Configs.SignDetectRange.Definition.Section, (float)Configs.SignDetectRange.DefaultValue, Configs.SignDetectRange.Description.Description));

        var piece = ZNetScene.instance.GetPrefab("sign").GetComponent<Piece>();
        // The recipe is rebuilt from the list while the setting is held, then restored.
        using (Setting(Configs.CraftingRequirements, new Zen.Lib.Config.StringList { "Stone:3" }))
            Assert.Equal("Stone:3", string.Join(",", piece.m_resources.Select(r => $"{r.m_resItem.name}:{r.m_amount}")));
        using (Setting(Configs.CraftingStation, "piece_workbench"))
            Assert.Equal("$piece_workbench", piece.m_craftingStation.m_name);
        Assert.Null(piece.m_craftingStation);
        // An unknown station name is replaced by "None".
        using (Setting(Configs.CraftingStation, "no_such_station"))
            Assert.Equal("None", Configs.CraftingStation.Value);
        // 99 is clamped to the maximum, 60.
        using (Setting(Configs.HighlightDuration, 99f))
            Assert.Equal(60f, Configs.HighlightDuration.Value);
    }

    [Fact]
    public void Job15_HelpShowsTheSignEntry()
    {
        // HelpInfo.Format puts the heading on its own line, then the text.
        Assert.Contains("Sign\nDescription\nItems can be assigned to signs.", Help.Page());
        Assert.Contains("Inventory Search - Keyboard/Mouse", Help.Page());
        // While inventory search is disabled, its help section is left out of the page.
        using (Setting(Configs.InventorySearchEnabled, false))
            Assert.DoesNotContain("Inventory Search", Help.Page());
    }

    [Fact]
    public void Job16_UnloadRemovesEverythingAndHotRestoreBringsItBack()
    {
        var o = Area();
        var sign = Sign(o);
        Chest(o + new Vector3(3, 0, 0), "Wood", 3);
        Place("wood_stack", o + new Vector3(-3, 0, 0));
        Use(sign, "Wood");
        // The count is 13: 3 from the chest plus 10 from the wood pile.
        Assert.Equal("13", Count(sign));

        // Destroying the plug-in runs OnDestroy, which unpatches and removes the mod from
        // ZenHooks. A frame then lets Unity finish the destruction.
        Object.Destroy(World.Plugin.gameObject);
        StandIn.RunFrame();
        Assert.Equal(0, PatchCount());
        Assert.Empty(Resources.FindObjectsOfTypeAll<SignItem>());
        Assert.Empty(Object.FindObjectsByType<WatcherContainer>(FindObjectsSortMode.None));
        Assert.Empty(Object.FindObjectsByType<WatcherStaticResource>(FindObjectsSortMode.None));
        Assert.Null(sign.transform.Find("EvsaNex"));
        // The shared sign icon material is destroyed as well.
        Assert.False(Assets.SignIconMaterial);

        // Refused beside an incompatible sign add-on, and without Jotunn.
        Chainloader.PluginInfos["Azumatt.AzuSigns"] = new BepInEx.PluginInfo();
        Assert.Null(Chainloader.LoadPlugin(typeof(Plugin).Assembly));
        Chainloader.PluginInfos.Remove("Azumatt.AzuSigns");
        // Jotunn's entry is removed only while the refusal is checked, then put back.
        var jotunn = Chainloader.PluginInfos[Jotunn.Main.ModGuid];
        Chainloader.PluginInfos.Remove(Jotunn.Main.ModGuid);
        Assert.Null(Chainloader.LoadPlugin(typeof(Plugin).Assembly));
        Chainloader.PluginInfos[Jotunn.Main.ModGuid] = jotunn;

        // ZNetScene and the local player already exist, so Awake takes the HotRestore path. Two
        // frames then let signs and watchers return.
        World.Plugin = Chainloader.LoadPlugin(typeof(Plugin).Assembly);
        StandIn.RunFrame();
        StandIn.RunFrame();
        Assert.Equal(20, PatchCount());
        Assert.True(ShowsItem(sign));
        Assert.Equal("13", Count(sign));
    }

    [Fact]
    public void Job17_AChestNamesTheItemsItHolds()
    {
        var o = Area();
        var chest = Chest(o, "Wood", 3);
        Add(chest, "Ruby", 1);
        StandIn.RunFrame();

        // The watcher of the chest placed at the area origin reports raw name tokens, ordered here
        // for comparison.
        var watcher = Object.FindObjectsByType<WatcherContainer>(FindObjectsSortMode.None).Single(w => w.Position == o);
        Assert.Equal(["$item_ruby", "$item_wood"], watcher.GetItemNames().Order());
    }
}
