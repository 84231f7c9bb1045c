/*
 * Adds a second, hidden canvas to the vanilla sign prefab, holding a quantity label and an item
 * icon with an outline, and stores references to both layouts in a SignItem component. SignInit
 * builds this on the prefab and returns an action that applies the configured crafting station and
 * requirements to the sign piece. RemoveStructure destroys the added layout and component again.
 * CreateStructure adds nothing and returns null when the layout node already exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zen;
using Zen.Lib;

namespace EvsaNex;

internal static class PrefabInit
{
    internal const string SignPrefabName = "sign";
    private const string LayoutNodeName = "EvsaNex";
    /// <summary>
    /// ImageScalingFactor is a const, so it is already set when this static field initializes;
    /// 0.635 × 0.005 gives a uniform scale of 0.003175.
    /// </summary>
    private static readonly Vector3 DefaultIconScale = Vector3.one * 0.635f * ImageScalingFactor;
    private static readonly Vector3 DefaultIconPosition = new Vector3(-0.26f, 0, 0);
    private const float ImageScalingFactor = 0.005f;
    private const float DefaultIconBrightness = 1;

    internal static Action SignInit()
    {
        Logging<Plugin>.Info("Initializing Sign Prefab");
        var signPrefab = ZNetScene.instance.GetPrefab(SignPrefabName).GetComponent<Sign>();
        CreateStructure(signPrefab);

        // The returned action reads the config values each time it runs, not when SignInit is
        // called.
        return () => {
            var piece = signPrefab.GetComponent<Piece>();
            piece.m_craftingStation = Jotunn.Managers.PrefabManager.Instance.GetCraftingStation(Configs.CraftingStation.Value);
            piece.m_resources = Configs.CraftingRequirements.Value.ToRequirements();
        };
    }

    internal static void RemoveStructure()
    {
        if (!ZNetScene.instance) return;
        var signPrefab = ZNetScene.instance.GetPrefab(SignPrefabName);
        if (!signPrefab) return;
        if (!signPrefab.TryGetComponent<SignItem>(out var signItem))
        {
            Logging<Plugin>.Warning("SignItem component not found during cleanup.  This is an unusual sitation that should not happen.");
            return;
        }

        // The layout is a separate child object, so it must be destroyed explicitly; destroying
        // only the component would leave the cloned canvas on the prefab.
        UnityEngine.Object.Destroy(signItem.itemLayout);
        UnityEngine.Object.Destroy(signItem);
    }

    internal static SignItem CreateStructure(Sign sign)
    {
        // The named child doubles as a marker that the structure was already built, which keeps
        // repeated calls from adding a second layout or SignItem.
        if (sign.transform.Find(LayoutNodeName)) {
            Logging<Plugin>.Info($"Structure already exists: {sign.name}");
            return null;
        }

        Logging<Plugin>.Info($"Initializing Structure: {sign.name}");

        // Get orig ui.  If you don't have a random prefab with stuff inside, it's easier to just
        // Instantiate a prefab, modify it, then SetActive false to store for later.
        var origLayout = sign.transform.Find("Canvas").gameObject;
        // Cloning the existing Canvas reuses its setup; the copy keeps its local transform when
        // parented (false) and starts inactive, so the vanilla text still shows.
        var itemLayout = UnityEngine.Object.Instantiate(origLayout);
        itemLayout.transform.SetParent(sign.transform, false);
        itemLayout.name = LayoutNodeName;
        itemLayout.SetActive(false);

        var textItem = itemLayout.transform.Find("Text");
        textItem.localPosition = Vector3.right * 0.05f;
        textItem.localScale *= 0.8f;
        var qtyText = textItem.GetComponent<TextMeshProUGUI>();
        qtyText.alignment = TextAlignmentOptions.MidlineRight;
        qtyText.text = "0";
        qtyText.ApplyOutline();

        var iconRoot = new GameObject("IconImage");
        iconRoot.transform.SetParent(itemLayout.transform, false);
        iconRoot.transform.localPosition = DefaultIconPosition;
        iconRoot.transform.localScale = DefaultIconScale;
        var iconImage = iconRoot.AddComponent<Image>();
        iconImage.material = Assets.SignIconMaterial;
        iconImage.color = Color.white * DefaultIconBrightness;
        // Multiplying by brightness also scales alpha, so with a brightness of 0.5 the alpha would
        // become 0.5; this line restores full opacity.
        iconImage.color = iconImage.color with { a = 1 };

        var outlineRoot = new GameObject("IconImageOutline", typeof(RectTransform));
        var outlineRootTransform = (RectTransform)outlineRoot.transform;
        // At 1.1 times the icon's scale, the black outline extends past the icon's edges.
        outlineRootTransform.localScale = Vector3.one * 1.1f;
        outlineRootTransform.localPosition = outlineRootTransform.localPosition with { z = 0.2f };
        outlineRoot.transform.SetParent(iconRoot.transform, false);
        var iconImageOutline = outlineRoot.AddComponent<Image>();
        iconImageOutline.material = Assets.SignIconOutlineMaterial;

        var signItem = sign.gameObject.AddComponent<SignItem>();
        signItem.vanillaSign = sign;
        signItem.piece = sign.GetComponent<Piece>();
        signItem.origLayout = origLayout;
        signItem.itemLayout = itemLayout;
        signItem.qtyText = qtyText;
        signItem.iconImage = iconImage;
        signItem.iconImageOutline = iconImageOutline;
        return signItem;
    }
}
