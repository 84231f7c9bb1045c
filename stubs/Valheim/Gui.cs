// Stand-in for the game (Valheim): the inventory screen, its grid and hover, requirement tooltips and the HUD's piece selection.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITooltip : MonoBehaviour
{
    /// <summary>
    /// The tooltip under the pointer, if any.
    /// </summary>
    public static UITooltip m_current;

    public string m_topic = string.Empty;
    public string m_text = string.Empty;

    public void OnPointerEnter() => m_current = this;

    public void OnPointerExit()
    {
        if (m_current == this) m_current = null;
    }
}

public class InventoryElement
{
    public Vector2i m_pos;
    public Vector2i Position => m_pos;
}

/// <summary>
/// A grid of item slots, m_elementSpace units apart in its local space (x right, y down), shown
/// through the RectMask2D on the same object.
/// </summary>
public class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;
    public float m_elementSpace = 70;
    public Vector2i m_selected;
    public readonly List<InventoryElement> m_elements = new List<InventoryElement>();

    public void UpdateInventory(Inventory inventory)
    {
        m_inventory = inventory;
        if (m_elements.Count != inventory.m_width * inventory.m_height)
        {
            m_elements.Clear();
            for (var y = 0; y < inventory.m_height; y++)
                for (var x = 0; x < inventory.m_width; x++)
                    m_elements.Add(new InventoryElement { m_pos = new Vector2i(x, y) });
        }
        // The hovered slot shows the item's tooltip; the gamepad shows its selected slot.
        if (ZInput.IsGamepadActive())
            GetGamepadSelectedItem();
        else
            GetHoveredElement();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ItemDrop.ItemData GetGamepadSelectedItem()
    {
        if (!ZInput.IsGamepadActive()) return null;
        return m_inventory.GetItemAt(m_selected.x, m_selected.y);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public InventoryElement GetHoveredElement()
    {
        var p = transform.InverseTransformPoint(ZInput.pointerPosition);
        var x = (int)System.Math.Floor(p.x / m_elementSpace);
        var y = (int)System.Math.Floor(p.y / m_elementSpace);
        return m_elements.FirstOrDefault(e => e.m_pos.x == x && e.m_pos.y == y);
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Button m_dropButton;
    public GameObject m_dragGo;
    public ItemDrop.ItemData m_dragItem;
    public InventoryGrid m_playerGrid;
    public GameObject[] m_recipeRequirementList;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
    }

    public void Hide()
    {
        m_visible = false;
        SetupDragItem(null, null, 0);
    }

    private void Update()
    {
        if (m_visible && Player.m_localPlayer) m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory());
    }

    /// <summary>
    /// A click on a slot picks its item up to drag it, or puts the dragged item down.
    /// </summary>
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item)
    {
        if (m_dragItem == null && item != null)
            SetupDragItem(item, grid.m_inventory, item.m_stack);
        else
            SetupDragItem(null, null, 0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
        m_dragItem = item;
        if (item != null) m_dragGo = new GameObject("DragItem");
    }

    /// <summary>
    /// The crafting panel lists the selected recipe's requirements.
    /// </summary>
    public void SetupRequirementList(Piece.Requirement[] resources)
    {
        for (var i = 0; i < m_recipeRequirementList.Length; i++)
        {
            m_recipeRequirementList[i].SetActive(i < resources.Length);
            if (i < resources.Length) SetupRequirement(m_recipeRequirementList[i].transform, resources[i], Player.m_localPlayer, true, 1);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality)
    {
        var icon = elementRoot.Find("res_icon").GetComponent<Image>();
        var name = elementRoot.Find("res_name").GetComponent<TMP_Text>();
        var amount = elementRoot.Find("res_amount").GetComponent<TMP_Text>();
        var tooltip = elementRoot.GetComponent<UITooltip>();
        icon.sprite = req.m_resItem.m_itemData.GetIcon();
        name.text = Localization.instance.Localize(req.m_resItem.m_itemData.m_shared.m_name);
        tooltip.m_text = Localization.instance.Localize(req.m_resItem.m_itemData.m_shared.m_name);
        amount.text = req.m_amount.ToString();
        return true;
    }

    /// <summary>
    /// One requirement slot: an icon, a name and an amount, with a tooltip.
    /// </summary>
    internal static GameObject CreateRequirementElement(Transform parent)
    {
        var go = new GameObject("req", typeof(RectTransform), typeof(UITooltip));
        go.transform.SetParent(parent, false);
        new GameObject("res_icon", typeof(Image)).transform.SetParent(go.transform, false);
        new GameObject("res_name", typeof(TextMeshProUGUI)).transform.SetParent(go.transform, false);
        new GameObject("res_amount", typeof(TextMeshProUGUI)).transform.SetParent(go.transform, false);
        return go;
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_pieceSelectionWindow;
    public GameObject[] m_requirementItems;

    private void Awake()
    {
        instance = this;
    }

    public static bool IsPieceSelectionVisible() => instance && instance.m_pieceSelectionWindow.activeSelf;

    public static void HidePieceSelection()
    {
        if (instance) instance.m_pieceSelectionWindow.SetActive(false);
    }

    public void TogglePieceSelection() => m_pieceSelectionWindow.SetActive(!m_pieceSelectionWindow.activeSelf);

    /// <summary>
    /// The piece selection shows the hovered piece's build requirements.
    /// </summary>
    public void SetupPieceInfo(Piece piece)
    {
        for (var i = 0; i < m_requirementItems.Length; i++)
        {
            m_requirementItems[i].SetActive(i < piece.m_resources.Length);
            if (i < piece.m_resources.Length) InventoryGui.SetupRequirement(m_requirementItems[i].transform, piece.m_resources[i], Player.m_localPlayer, false, 0);
        }
    }

    /// <summary>
    /// The piece selection closes when the inventory opens, as both can't be used at once.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (InventoryGui.IsVisible() && IsPieceSelectionVisible()) HidePieceSelection();
    }
}
