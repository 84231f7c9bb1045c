// Stand-in for the game (Valheim): the prefab registries, the game's content and opening a world with its local player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (var item in m_items)
        {
            m_itemByHash[item.name.GetStableHashCode()] = item;
            item.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());

    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var item) ? item : null;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        // Only the listed prefabs register in this stub; the game's scene also creates and
        // destroys networked objects as zones load.
        foreach (var prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var prefab) ? prefab : null;
}

/// <summary>
/// Stand-in only: the game's content (item and piece prefabs, English texts) and the steps of
/// starting a game that the host drives.
/// </summary>
public static class Game
{
    public static readonly List<GameObject> Items = new List<GameObject>();
    public static readonly List<GameObject> Pieces = new List<GameObject>();

    private static readonly Dictionary<string, string> English = new Dictionary<string, string>
    {
        ["item_wood"] = "Wood", ["item_coal"] = "Coal", ["item_stone"] = "Stone", ["item_coins"] = "Coins",
        ["item_ruby"] = "Ruby", ["item_silvernecklace"] = "Silver necklace", ["item_honey"] = "Honey",
        ["item_axe_stone"] = "Stone axe", ["piece_sign"] = "Sign", ["piece_chestwood"] = "Chest",
        ["piece_chestprivate"] = "Personal chest", ["piece_chesttreasure"] = "Treasure chest",
        ["piece_woodstack"] = "Wood stack", ["piece_beehive"] = "Beehive", ["piece_itemstand"] = "Item stand",
        ["piece_firepit"] = "Campfire", ["piece_workbench"] = "Workbench", ["piece_guardstone"] = "Ward",
        ["piece_cart"] = "Cart", ["piece_karve"] = "Karve", ["piece_use"] = "Use",
        ["piece_sign_input"] = "Write", ["hud_switchitem"] = "Set item", ["KEY_Use"] = "E",
        ["msg_cantaddmore"] = "Can't add more $1", ["msg_outof"] = "Out of", ["msg_fireadding"] = "Adding $1",
        ["msg_privatezone"] = "Private zone"
    };

    /// <summary>
    /// Makes the content once: prefabs are assets, never woken.
    /// </summary>
    public static void CreateContent()
    {
        if (Items.Count > 0) return;
        foreach (var (key, text) in English) Localization.instance.AddWord(key, text);

        var wood = Item("Wood", "$item_wood", 50);
        Item("Coal", "$item_coal", 50);
        var stone = Item("Stone", "$item_stone", 50);
        var coins = Item("Coins", "$item_coins", 999);
        var ruby = Item("Ruby", "$item_ruby", 20);
        var necklace = Item("SilverNecklace", "$item_silvernecklace", 30);
        var honey = Item("Honey", "$item_honey", 50);
        Item("AxeStone", "$item_axe_stone", 1);

        var sign = Piece("sign", "$piece_sign", (wood, 1));
        sign.AddComponent<Sign>();
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.SetParent(sign.transform, false);
        var widget = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
        widget.transform.SetParent(canvas.transform, false);
        sign.GetComponent<Sign>().m_textWidget = widget.GetComponent<TextMeshProUGUI>();

        Chest("piece_chest_wood", "$piece_chestwood", Container.PrivacySetting.Public);
        Chest("piece_chest_private", "$piece_chestprivate", Container.PrivacySetting.Private);
        Piece("piece_chest_treasure", "$piece_chesttreasure", (coins, 50), (ruby, 2), (necklace, 1), (wood, 4));
        Piece("wood_stack", "$piece_woodstack", (wood, 10));
        var hive = Piece("piece_beehive", "$piece_beehive", (wood, 10));
        hive.AddComponent<Beehive>().m_honeyItem = honey.GetComponent<ItemDrop>();
        Piece("itemstand", "$piece_itemstand", (wood, 1)).AddComponent<ItemStand>();
        var fire = Piece("fire_pit", "$piece_firepit", (stone, 5), (wood, 2));
        fire.AddComponent<Fireplace>().m_fuelItem = wood.GetComponent<ItemDrop>();
        Piece("piece_workbench", "$piece_workbench", (wood, 10)).AddComponent<CraftingStation>().m_name = "$piece_workbench";
        Piece("guard_stone", "$piece_guardstone", (stone, 5)).AddComponent<PrivateArea>();

        var cart = Chest("Cart", "$piece_cart", Container.PrivacySetting.Public);
        cart.GetComponent<Container>().m_wagon = cart.AddComponent<Vagon>();
        var karve = Piece("Karve", "$piece_karve", (wood, 30));
        karve.AddComponent<Ship>();
        var storage = new GameObject("piece_chest_wood");
        storage.transform.SetParent(karve.transform, false);
        storage.AddComponent<Container>().m_name = "$piece_karve";
    }

    private static GameObject Asset(string name)
    {
        var go = new GameObject(name) { isAsset = true };
        return go;
    }

    private static GameObject Item(string name, string token, int maxStack)
    {
        var go = Asset(name);
        var shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = token;
        shared.m_maxStackSize = maxStack;
        shared.m_icons = new[] { Sprite.Create("icon_" + name) };
        Items.Add(go);
        return go;
    }

    private static GameObject Piece(string name, string token, params (GameObject item, int amount)[] resources)
    {
        var go = Asset(name);
        go.AddComponent<ZNetView>();
        var piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_icon = Sprite.Create("icon_" + name);
        piece.m_resources = resources.Select(r => new Piece.Requirement { m_resItem = r.item.GetComponent<ItemDrop>(), m_amount = r.amount }).ToArray();
        Pieces.Add(go);
        return go;
    }

    private static GameObject Chest(string name, string token, Container.PrivacySetting privacy)
    {
        var go = Piece(name, token, (Items[0], 10));
        var container = go.AddComponent<Container>();
        container.m_name = token;
        container.m_privacy = privacy;
        return go;
    }

    /// <summary>
    /// Opens a world: the registries wake (ObjectDB, then ZNetScene), the HUD and inventory
    /// screen are made, and the local player spawns at the position.
    /// </summary>
    public static Player OpenWorld(Vector3 spawnPoint)
    {
        CreateContent();
        var main = new GameObject("_GameMain");
        main.SetActive(false);
        main.AddComponent<ObjectDB>().m_items = Items.ToList();
        main.AddComponent<ZNetScene>().m_prefabs = Pieces.ToList();
        main.SetActive(true);

        // The inventory screen updates its hover before the HUD reads it, each frame.
        var gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        gui.m_dropButton = new GameObject("DropButton", typeof(RectTransform), typeof(Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>();
        var grid = new GameObject("PlayerGrid", typeof(RectTransform), typeof(RectMask2D), typeof(InventoryGrid));
        grid.transform.SetParent(gui.transform, false);
        grid.GetComponent<RectMask2D>().canvasRect = new Rect(0, 0, 8 * 70, 4 * 70);
        gui.m_playerGrid = grid.GetComponent<InventoryGrid>();
        gui.m_recipeRequirementList = Enumerable.Range(0, 4).Select(_ => InventoryGui.CreateRequirementElement(gui.transform)).ToArray();

        var hud = new GameObject("Hud").AddComponent<Hud>();
        hud.m_pieceSelectionWindow = new GameObject("PieceSelection");
        hud.m_pieceSelectionWindow.SetActive(false);
        hud.m_requirementItems = Enumerable.Range(0, 4).Select(_ => InventoryGui.CreateRequirementElement(hud.m_pieceSelectionWindow.transform)).ToArray();

        return SpawnPlayer(spawnPoint);
    }

    public static Player SpawnPlayer(Vector3 position)
    {
        var go = new GameObject("Player");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        var player = go.AddComponent<Player>();
        player.m_playerID = Random.Shared.NextInt64(1, long.MaxValue);
        go.AddComponent<PlayerController>();
        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.AddComponent<CharacterAnimEvent>();
        go.SetActive(true);
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }
}
