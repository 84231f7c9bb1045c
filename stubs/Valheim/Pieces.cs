// Stand-in for the game (Valheim): items, inventories and the pieces a player builds (signs, chests, fires, hives, item stands, wards).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_shared.m_icons.FirstOrDefault();

        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = string.Empty;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = Array.Empty<Sprite>();
        }
    }
}

public class Inventory
{
    public string m_name;
    public int m_width;
    public int m_height;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    public Inventory(string name, int w, int h)
    {
        m_name = name;
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.FirstOrDefault(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public bool HaveItem(string name) => m_inventory.Any(i => i.m_shared.m_name == name);

    /// <summary>
    /// Tops up stacks of the item first, then fills free slots; what does not fit is not added.
    /// </summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        var data = prefab.GetComponent<ItemDrop>().m_itemData;
        foreach (var stack in m_inventory.Where(i => i.m_shared == data.m_shared))
        {
            var add = Math.Min(amount, data.m_shared.m_maxStackSize - stack.m_stack);
            stack.m_stack += add;
            amount -= add;
        }
        while (amount > 0 && FindEmptySlot() is { } slot)
        {
            var item = data.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Math.Min(amount, data.m_shared.m_maxStackSize);
            item.m_gridPos = slot;
            amount -= item.m_stack;
            m_inventory.Add(item);
        }
        Changed();
        return amount == 0;
    }

    /// <summary>
    /// Removes up to amount of the named item (its name token), last stacks first.
    /// </summary>
    public void RemoveItem(string name, int amount)
    {
        foreach (var item in m_inventory.Where(i => i.m_shared.m_name == name).Reverse().ToList())
        {
            var take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
        Changed();
    }

    private Vector2i? FindEmptySlot()
    {
        for (var y = 0; y < m_height; y++)
            for (var x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    private void Changed() => m_onChanged?.Invoke();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = string.Empty;
}

public class Piece : MonoBehaviour
{
    public string m_name = string.Empty;
    public Sprite m_icon;
    public Requirement[] m_resources = Array.Empty<Requirement>();
    public CraftingStation m_craftingStation;
    public ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public void SetCreator(long uid) => m_nview.GetZDO()?.Set(ZDOVars.s_creator, uid);

    public long GetCreator() => m_nview && m_nview.GetZDO() != null ? m_nview.GetZDO().GetLong(ZDOVars.s_creator) : 0;

    public bool IsPlacedByPlayer() => GetCreator() != 0;

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

/// <summary>
/// A ward: inside its radius only its creator and the permitted players have access.
/// </summary>
public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10;
    public List<long> m_permitted = new List<long>();
    public int m_flashCount;
    private Piece m_piece;

    private void Awake()
    {
        m_piece = GetComponent<Piece>();
    }

    public bool HaveAccess(long playerID) => m_piece.GetCreator() == playerID || m_permitted.Contains(playerID);

    /// <summary>
    /// True when the local player may access every ward over the point; a ward that refuses
    /// flashes when asked to.
    /// </summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        var id = Player.m_localPlayer ? Player.m_localPlayer.GetPlayerID() : 0;
        var access = true;
        foreach (var area in UnityEngine.Object.FindObjectsByType<PrivateArea>(FindObjectsSortMode.None))
        {
            // Any ward within reach refuses access here whether or not it is switched on, unlike
            // the game, where only an enabled ward blocks. A refusal's flash is only counted in
            // m_flashCount.
            if (Vector3.Distance(area.transform.position, point) >= area.m_radius + radius || area.HaveAccess(id)) continue;
            access = false;
            if (flash) area.m_flashCount++;
        }
        return access;
    }
}

public class Vagon : MonoBehaviour
{
}

public class Ship : MonoBehaviour
{
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting
    {
        Private,
        Group,
        Public
    }

    public string m_name = "Container";
    public int m_width = 5;
    public int m_height = 4;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public Vagon m_wagon;
    public Piece m_piece;
    public ZNetView m_nview;
    public Inventory m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
        m_piece = GetComponentInParent<Piece>();
        // The inventory starts empty and is never loaded from or saved to the ZDO, unlike the
        // game, which keeps a container's items in its networked object.
        m_inventory = new Inventory(m_name, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
}

public class TextInput
{
    public static readonly TextInput instance = new TextInput();
    public Sign m_queuedSign;
    public string m_topic;

    public static bool IsVisible() => instance.m_queuedSign;

    /// <summary>
    /// charLimit is ignored, so OnEnter writes text of any length onto the sign, unlike the game's
    /// input panel, which caps typed text at the limit.
    /// </summary>
    public void RequestText(Sign sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_topic = topic;
    }

    /// <summary>
    /// The player types text and confirms: it is written on the sign.
    /// </summary>
    public void OnEnter(string text)
    {
        var sign = m_queuedSign;
        m_queuedSign = null;
        if (sign) sign.SetText(text);
    }
}

public class Sign : MonoBehaviour
{
    public TextMeshProUGUI m_textWidget;
    public string m_name = "$piece_sign";
    public string m_defaultText = "Sign";
    public int m_characterLimit = 50;
    public ZNetView m_nview;
    public bool m_isViewable = true;
    public string m_currentText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO() == null) return;
        UpdateText();
    }

    public string GetText() => m_nview.GetZDO().GetString(ZDOVars.s_text, m_defaultText);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetText(string text)
    {
        if (!PrivateArea.CheckAccess(transform.position)) return;
        m_nview.ClaimOwnership();
        m_nview.GetZDO().Set(ZDOVars.s_text, text);
        UpdateText();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateText()
    {
        var text = GetText();
        if (m_currentText == text) return;
        // The platform's check whether user-written text may be shown; it is always granted here.
        OnCheckPermissionCompleted(true, text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCheckPermissionCompleted(bool granted, string text)
    {
        m_isViewable = granted;
        m_currentText = text;
        m_textWidget.text = granted ? text : m_defaultText;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        var text = m_isViewable ? "\"" + GetText() + "\"" : "[TEXT HIDDEN]";
        if (!PrivateArea.CheckAccess(transform.position, 0, false)) return text;
        return text + "\n" + Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        if (!PrivateArea.CheckAccess(transform.position)) return false;
        TextInput.instance.RequestText(this, "$piece_sign_input", m_characterLimit);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }
}

public class Fireplace : MonoBehaviour
{
    public string m_name = "Fire";
    public float m_startFuel;
    public float m_maxFuel = 10;
    public bool m_infiniteFuel;
    public bool m_canRefill = true;
    public bool m_canTurnOff;
    public ItemDrop m_fuelItem;
    public ZNetView m_nview;
    public Piece m_piece;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        if (m_nview.GetZDO() != null && m_nview.GetZDO().GetFloat(ZDOVars.s_fuel, -1) < 0) m_nview.GetZDO().Set(ZDOVars.s_fuel, m_startFuel);
    }

    /// <summary>
    /// Fuel changes only through Awake and Interact, and nothing burns it down over time, unlike
    /// the game's fire, which uses up fuel while it burns.
    /// </summary>
    private float GetFuel() => m_nview.GetZDO().GetFloat(ZDOVars.s_fuel);

    /// <summary>
    /// No more fuel fits: a whole unit would pass the maximum.
    /// </summary>
    public bool IsFuelDaysFull() => GetFuel() > m_maxFuel - 1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold) return false;
        if (m_canTurnOff && !alt && GetFuel() > 0)
        {
            m_nview.GetZDO().Set(ZDOVars.s_fuel, 0f);
            return true;
        }
        if (m_infiniteFuel || !m_canRefill) return false;
        var fuelName = m_fuelItem.m_itemData.m_shared.m_name;
        if (IsFuelDaysFull())
        {
            user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_cantaddmore", fuelName));
            return false;
        }
        var inventory = user.GetInventory();
        if (!inventory.HaveItem(fuelName))
        {
            user.Message(MessageHud.MessageType.Center, "$msg_outof " + fuelName);
            return false;
        }
        inventory.RemoveItem(fuelName, 1);
        m_nview.GetZDO().Set(ZDOVars.s_fuel, GetFuel() + 1);
        user.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_fireadding", fuelName));
        return true;
    }
}

public class Beehive : MonoBehaviour
{
    public ItemDrop m_honeyItem;
    public int m_maxHoney = 4;
    public float m_secPerUnit = 20;
    public ZNetView m_nview;
    private float m_timer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    /// <summary>
    /// The owner's frame timer adds one unit every m_secPerUnit seconds with no check of biome,
    /// cover or free space, unlike the game's hive, which only produces where its surroundings
    /// allow.
    /// </summary>
    private void Update()
    {
        if (!m_nview.IsOwner()) return;
        m_timer += Time.deltaTime;
        if (m_timer < m_secPerUnit) return;
        m_timer = 0;
        if (GetHoneyLevel() < m_maxHoney) IncreseLevel(1);
    }

    public int GetHoneyLevel() => m_nview.GetZDO().GetInt(ZDOVars.s_level);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IncreseLevel(int i)
    {
        m_nview.GetZDO().Set(ZDOVars.s_level, Math.Clamp(GetHoneyLevel() + i, 0, m_maxHoney));
    }
}

public class ItemStand : MonoBehaviour
{
    public ZNetView m_nview;
    public int m_visualHash;
    public string m_currentItemName = string.Empty;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview.GetZDO() != null) UpdateVisual();
    }

    /// <summary>
    /// The prefab hash of the attached item, 0 when empty.
    /// </summary>
    public int GetAttachedItem() => m_nview.GetZDO().GetInt(ZDOVars.s_item);

    public bool HaveAttachment() => GetAttachedItem() != 0;

    /// <summary>
    /// Attaches one of the item, taken from the user's inventory.
    /// </summary>
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (HaveAttachment()) return false;
        user.GetInventory().RemoveItem(item.m_shared.m_name, 1);
        // The stand keeps the hash of the prefab name as an int and accepts any item, unlike the
        // game, which stores the prefab name as a string and refuses items the stand does not
        // support.
        m_nview.GetZDO().Set(ZDOVars.s_item, Utils.GetPrefabName(item.m_dropPrefab.name).GetStableHashCode());
        UpdateVisual();
        return true;
    }

    public void DropItem()
    {
        m_nview.GetZDO().Set(ZDOVars.s_item, 0);
        UpdateVisual();
    }

    private void UpdateVisual() => SetVisualItem(GetAttachedItem(), 0, 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetVisualItem(int itemHash, int variant, int quality)
    {
        if (m_visualHash == itemHash) return;
        m_visualHash = itemHash;
        var prefab = itemHash == 0 ? null : ObjectDB.instance.GetItemPrefab(itemHash);
        m_currentItemName = prefab ? prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name : string.Empty;
    }
}
