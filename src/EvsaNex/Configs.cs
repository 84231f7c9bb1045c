/*
 * Declares the plugin's settings as static ConfigEntry fields built through Define, grouped into
 * General, Crafting, Fuel and Input sections, plus two float constants. SignItem reads
 * SignTextColor and ItemDisplayStyle and also subscribes to their change events. The Sign patches
 * read SignDetectRange, StackableOnly, IgnoredItems and NoRichTextTags each time they act. Static
 * fields initialize in the order they appear, which matters wherever one entry's text reads
 * another entry.
 */
using BepInEx.Configuration;

using Jotunn.Configs;

using UnityEngine;

using Zen.Lib.Config;

using static Zen.Lib.Config.Config;
using static Zen.Lib.UIColor;

namespace EvsaNex
{
    internal static class Configs
    {
        /// <summary>
        /// Chosen through ItemDisplayStyle. With Icons, an assigned sign swaps to its
        /// icon-and-quantity layout. With Text, it keeps the vanilla layout, whose text widget
        /// shows the item name and quantity.
        /// </summary>
        public enum ItemDisplayMode
        {
            Icons,
            Text
        }

        /// <summary>
        /// The upper bound PlayerDetectRange is the constant 25 declared below. This radius is used
        /// both for a sign's container search on interact and for finding the signs to refresh
        /// around a position in UpdateAffected.
        /// </summary>
        public static readonly ConfigEntry<float> SignDetectRange = Define(
            true,
            "General",
            "Sign Search Radius",
            20.0f,
            AcceptRange(1.0f, PlayerDetectRange),
            "Radius of the sign to search for containers.");

        /// <summary>
        /// Color32 channels are bytes scaled by 1/255 on conversion, so 224, 231, 218 becomes about
        /// 0.878, 0.906, 0.855 with full alpha.
        /// </summary>
        public static readonly ConfigEntry<Color> SignTextColor = Define(
            true,
            "General",
            "Sign Text Color",
            (Color)new Color32(224, 231, 218, 255),
            "The color of sign text. (Vanilla: Black)");

        public static readonly ConfigEntry<StringList> IgnoredItems = Define(true,
            "General",
            "Ignored Items",
            StringList.Empty,
            "Comma separated list of item prefab names that are not assignable to signs.");

        public static readonly ConfigEntry<StringList> IgnoredPieces = Define(
            true,
            "General",
            "Ignored Pieces",
            StringList.Empty,
            "Pieces which will be excluded from container tracking\r\nNOTE: Private chests are automatically ignored.");

        /// <summary>
        /// The accepted range is 0 to 60 seconds, and the description gives 0 as the value that
        /// turns highlighting off.
        /// </summary>
        public static readonly ConfigEntry<float> HighlightDuration = Define(
            true,
            "General",
            "Highlight Duration",
            10.0f,
            AcceptRange(0.0f, 60.0f),
            "Number of seconds that highlighted objects will persist.  Set to 0 to disable highlighting.");

        /// <summary>
        /// The UseItem patch checks this before any other rule. A non-stackable item is then left
        /// to the game's own UseItem handling instead of being assigned.
        /// </summary>
        public static readonly ConfigEntry<bool> StackableOnly = Define(
            true,
            "General",
            "Stackable Items Only",
            false,
            "Only allow stackable items to be assigned to Signs. Otherwise any item can be assigned.");

        public static readonly ConfigEntry<ItemDisplayMode> ItemDisplayStyle = Define(
            false,
            "General",
            "Item Display Style",
            ItemDisplayMode.Icons,
            "Show the item on the sign as an icon or text only?");

        /// <summary>
        /// The default entry uses the piece-name-then-resources form the description names,
        /// limiting the treasure chest to three of its resources.
        /// </summary>
        public static readonly ConfigEntry<StringList> StaticResourcePieces = Define(
            true,
            "General",
            "Static Resource Pieces",
            new StringList
            {
                "piece_chest_treasure:Coins:Ruby:SilverNecklace"
            },
            "List of pieces that signs should track because they hold resources but are not Containers.\r\nUses the build cost resource list of the piece itself for resource tracking.\r\nAll prefabs that end in _stack or _pile are included automatically and do not need to be enumerated.\r\nFor example: Your sign totals for coins will include your gold piles.\r\nCan restrict the resource list of a piece to only include a subset of its resource list. \r\nFor example: See piece_treasure_chest.");

        public static readonly ConfigEntry<string> CraftingStation = Define(
            true,
            "Crafting",
            "Crafting Station",
            "None",
            CraftingStations.GetAcceptableValueList(),
            "Crafting station required to construct a sign. (Vanilla: None)\r\n[restart required for changes to take effect]");

        public static readonly ConfigEntry<StringList> CraftingRequirements = Define(
            true,
            "Crafting",
            "Crafting Requirements",
            new StringList
            {
                "Wood:2",
                "Coal:1"
            },
            "Crafting material requirements for building a sign.\r\n[restart required for changes to take effect]");

        /// <summary>
        /// Defaults to PlayerDetectRange, which is 25, inside an accepted range of 0 to 50.
        /// </summary>
        public static readonly ConfigEntry<float> FuelSearchRange = Define(
            true,
            "Fuel",
            "Fuel Search Range",
            PlayerDetectRange,
            AcceptRange(0f, 50f),
            "Range to search when sourcing fuel from containers for lights.");

        public static readonly ConfigEntry<bool> NoRichTextTags = Define(
            true,
            "Input",
            "No Rich Text Tags",
            true,
            "Remove Rich Text formatting tags from sign text.\r\nThis prevents <color> tag changes, but also prevents abuse of <size> tags on multiplayer servers.");

        public static readonly ConfigEntry<bool> InventorySearchEnabled = Define(
            true,
            "Input",
            "Inventory Search",
            true,
            "Search from your inventory to locate items in nearby chests.\r\nPoint at any item in your inventory and press the Inventory Search button.\r\nThis also works on crafting or building requirements.\r\n[Admin in God mode can always search from inventory]");

        public static readonly ConfigEntry<KeyCode> InventorySearchKeyboard = Define(
            false,
            "Input",
            "Inventory Search - Keyboard/Mouse",
            KeyCode.Mouse2,
            "Keyboard or mouse button to press to search for an item from the inventory UI.\r\nGamepad is the \"Select\" button. KeyHints at the bottom of the screen show the correct button.");

        public static readonly ConfigEntry<KeyCode> SearchResultCameraFocusToggleKey = Define(
            false,
            "Input",
            "Search Result - Focus Camera Toggle",
            KeyCode.LeftShift,
            "Hold this key down when performing a search to invert the default behavior of focusing the camera on the nearest search result.\r\nNote: Gamepad uses the standard alt-function button as defined in on the in game controls screen and can not be changed.");

        /// <summary>
        /// The description interpolates SearchResultCameraFocusToggleKey.Definition.Key, which is
        /// that setting's name rather than its bound key. This works only because that field is
        /// declared, and so initialized, above this one. Moved below, it would still be null here
        /// during static initialization.
        /// </summary>
        public static readonly ConfigEntry<bool> SearchResultCameraFocusDefault = Define(
            false,
            "Input",
            "Search Result - Focus Camera Default",
            true,
            $"After searching for an item the camera will be focused on the nearest search result.\r\nIf this is false it will not move the camera.\r\nWhatever this setting is {SearchResultCameraFocusToggleKey.Definition.Key} will invoke the opposite behavior when pressed.");

        /// <summary>
        /// A compile-time constant, so it can bound SignDetectRange and serve as FuelSearchRange's
        /// default even though it is declared after them.
        /// </summary>
        public const float PlayerDetectRange = 25.0f;

        public const float LookAnimationTime = 1f;
    }
}
