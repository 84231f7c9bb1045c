/*
 * Searches registered locations near a point for an item, adding up the total quantity,
 * highlighting each location that holds it, telling the player about the closest one and
 * optionally turning the camera toward it. The latest outcome lives in the static Result, which
 * Reset replaces after unhighlighting its pieces. Reset is also passed to Highlight.Select as a
 * callback. BlockInput is set while the look turn runs and is cleared after a delay or by Reset.
 * SumInRange gives a plain quantity sum around a position and falls back to the configured sign
 * range when no range is passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using BepInEx;
using UnityEngine;
using Zen;
using Zen.Lib;
using Zen.Lib.Controls;

namespace EvsaNex;

internal static class Search
{
    public static class All
    {
        public static readonly HashSet<IContainer> Containers = [];
        public static readonly HashSet<ISign> Signs = [];
    }

    public static bool BlockInput;

    private static bool IsToggleFocusPressed => ZInput.GetKey(Configs.SearchResultCameraFocusToggleKey.Value) || ZInput.GetButton(ControlInputs.JoyAlt);
    /// <summary>
    /// XOR of the two settings: with the default true, focus happens unless the toggle is held;
    /// with the default false, it happens only while the toggle is held.
    /// </summary>
    public static bool IsDisableFocusPressed => Configs.SearchResultCameraFocusDefault.Value ^ !IsToggleFocusPressed;

    public class SearchResult
    {
        public int Total;
        public ISearchable Closest;
        public string ItemName = string.Empty;
        public readonly HashSet<ISearchable> Found = [];
        public readonly double Timestamp = Time.timeAsDouble;

        public Vector3 SearchOrigin;
        public float SearchRange;

        // Add a quick property to help determine whether any searching has yet been done.
        public bool IsActive => ItemName != string.Empty || SearchRange > 0 || Found.Count > 0;

        public override string ToString()
        {
            return $"{ItemName} Origin: {SearchOrigin} Range: {SearchRange} Locations: {Found.Count}";
        }
    }
    public static SearchResult Result = new SearchResult();

    public static void Find<T>(IEnumerable<T> searchLocations, string itemName, Vector3 origin, float range, bool highlight, bool showNotFoundMsg, bool lookAtClosest, bool showResultsMsg = true, Action onSuccess = null) where T : ISearchable
    {
        if (itemName.IsNullOrWhiteSpace()) return;
        Logging<Plugin>.Info($"SearchItem: {itemName} Origin: {origin} Range: {range}");
        // A repeat of the same item from roughly the same origin, within one second of when the
        // current Result was created, is dropped and leaves the earlier highlights in place.
        if (Result.ItemName == itemName && MathExt.Approximately(origin, Result.SearchOrigin) && Time.timeAsDouble - Result.Timestamp < 1.0)
        {
            Logging<Plugin>.Info("Duplicate search, aborting");
            return;
        }

        // Earlier highlights are cleared before the new search fills a fresh Result, whose
        // Timestamp dates this search.
        Reset();
        Result = new SearchResult();
        ISearchable closest = null;
        var closestDst = float.PositiveInfinity;
        var total = 0;

        var watch = new Stopwatch();
        watch.Start();
        // Find all containers with item in specified range
        foreach (var item in searchLocations.InRange(origin, range, false))
        {
            int qty = item.GetItemAmount(itemName);
            if (qty == 0) continue;

            Result.Found.Add(item);
            total += qty;

            if (highlight)
            {
                var highlightDuration = Configs.HighlightDuration.Value;
                Highlight.Select(item.Piece, highlightDuration, true, default, Reset);
            }

            // Closeness is measured from the player, not from the search origin. Only a strictly
            // greater distance is skipped, so an equal distance replaces the earlier pick.
            var targetDst = item.Position.DistanceTo(Player.m_localPlayer.transform.position);
            if (targetDst > closestDst) continue;
            closest = item;
            closestDst = targetDst;
        }

        watch.Stop();

        Result.ItemName = itemName;
        Result.Total = total;
        Result.Closest = closest;
        Result.SearchRange = range;
        Result.SearchOrigin = origin;

        if (showResultsMsg && closest != null && total > 0 && closest.Piece)
        {
            var targetPiece = closest.Piece;
            var text = "$msg_sign_search_result".Localize(targetPiece.m_name, itemName);
            // This is the quantity in the closest location only, not the total; a single unit is
            // passed to Message as 0.
            var qty = closest.GetItemAmount(itemName);
            var sprite = targetPiece.m_icon;
            if (qty == 1) qty = 0;

            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, text, qty, sprite);
            // onSuccess runs only when a result message is shown, so with showResultsMsg false it
            // never runs, even when items are found.
            onSuccess?.Invoke();
        }
        else if (showNotFoundMsg && total == 0)
            NotFoundMessage(itemName);

        Logging<Plugin>.Info($"{total} found in {Result.Found.Count} nearby containers: {watch.ElapsedMilliseconds}ms");

        if (lookAtClosest)
            LookAt(Result.Closest);
    }

    private static void LookAt(ISearchable target)
    {
        if (IsDisableFocusPressed) return;
        if (target == null) return;
        // No new turn starts while a look transition is still under way; once a turn is issued,
        // input stays blocked for LookAnimationTime.
        if (Player.m_localPlayer.m_lookTransitionTime > float.Epsilon) return;
        var lookDir = target.Position - Player.m_localPlayer.GetHeadPoint();
        Player.m_localPlayer.SetLookDir(lookDir);
        BlockInput = true;
        Player.m_localPlayer.Delay(Configs.LookAnimationTime, () => BlockInput = false);
    }

    private static void NotFoundMessage(string itemName)
    {
        // Inside a ward the player cannot access, the private-zone message replaces the not-found
        // text, since such containers were left out of the search.
        string text = !Player.m_localPlayer.CanAccessWard() ? "$msg_privatezone" : "$msg_sign_search_fail".Localize(itemName);

        Player.m_localPlayer.Message(MessageHud.MessageType.Center, text);
    }

    public static void Reset()
    {
        // With no search run there is nothing to clear, so the call returns early and leaves
        // BlockInput and the highlights untouched.
        if (!Result.IsActive) return;

        Logging<Plugin>.Info("Resetting search");
        foreach (var found in Result.Found)
            Highlight.Unselect(found.Piece);

        Result = new SearchResult();
        BlockInput = false;
        Highlight.None();
    }

    public static int SumInRange<T>(this IEnumerable<T> list, string itemName, Vector3 position, float range = 0) where T : ISearchable
    {
        Logging<Plugin>.Info("CalcQty: " + itemName);

        var sum = 0;
        var totalContainers = 0;
        var watch = new Stopwatch();
        watch.Start();
        // A range of 0 or less means the configured sign detect range is used; wards are ignored
        // here, unlike in Find.
        foreach (var container in list.InRange(position, range > 0 ? range : Configs.SignDetectRange.Value, true))
        {
            totalContainers++;
            var amt = container.GetItemAmount(itemName);
            if (amt <= 0) continue;
            sum += amt;
            Logging<Plugin>.Debug($"+ {amt} from {container}");
        }

        watch.Stop();

        var msg = $"= {sum} Scan {totalContainers} containers in {watch.ElapsedMilliseconds}ms";
        if (watch.ElapsedMilliseconds > 2)
            Logging<Plugin>.Warning(msg);
        else Logging<Plugin>.Debug(msg);
        return sum;
    }
}
