// The shared world of the tests: the plug-in loaded by the BepInEx stand-in into an open game world.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("EvsaNex.Tests.ByName", "EvsaNex.Tests")]

namespace EvsaNex.Tests;

internal static class World
{
    public static BaseUnityPlugin Plugin;
    public static readonly Player Player;
    private static int _areas;

    static World()
    {
        Plugin = Chainloader.LoadPlugin(typeof(Plugin).Assembly);
        Player = Game.OpenWorld(Vector3.zero);
        StandIn.RunFrame();
    }

    /// <summary>
    /// A spot of its own, far from the other tests' pieces, with the player 4 m south of it
    /// looking north, after earlier searches have run out.
    /// </summary>
    public static Vector3 Area()
    {
        StandIn.Run(10.5f);
        var origin = new Vector3(++_areas * 1000, 0, 0);
        Player.transform.position = origin + new Vector3(0, 0, -4);
        Player.SetLookDir(Vector3.forward);
        return origin;
    }

    public static GameObject Place(string prefab, Vector3 position) =>
        Player.PlacePiece(ZNetScene.instance.GetPrefab(prefab).GetComponent<Piece>(), position, Quaternion.identity);

    public static Sign Sign(Vector3 position) => Place("sign", position).GetComponent<Sign>();

    public static Container Chest(Vector3 position, string item = null, int amount = 0, string prefab = "piece_chest_wood")
    {
        var chest = Place(prefab, position).GetComponentInChildren<Container>();
        if (item != null) Add(chest, item, amount);
        return chest;
    }

    public static void Add(Container chest, string item, int amount) => chest.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

    /// <summary>
    /// A ward placed by another player, so the local player has no access inside it.
    /// </summary>
    public static void Ward(Vector3 position) =>
        UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab("guard_stone"), position, Quaternion.identity).GetComponent<Piece>().SetCreator(-1);

    public static ItemDrop.ItemData Item(string name) => ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData;

    /// <summary>
    /// Lets placed pieces start, uses the item on the sign and runs a frame.
    /// </summary>
    public static bool Use(Sign sign, string item)
    {
        StandIn.RunFrame();
        var used = sign.UseItem(Player, Item(item));
        StandIn.RunFrame();
        return used;
    }

    public static string Count(Sign sign) => sign.transform.Find("EvsaNex").Find("Text").GetComponent<TextMeshProUGUI>().text;

    public static bool ShowsItem(Sign sign) => sign.transform.Find("EvsaNex").gameObject.activeSelf;

    public static (MessageHud.MessageType type, string text, int amount, Sprite icon) LastMessage => MessageHud.instance.m_messages.LastOrDefault();

    public static int Messages => MessageHud.instance.m_messages.Count;

    /// <summary>
    /// Sets a setting until the returned value is disposed.
    /// </summary>
    public static IDisposable Setting<T>(ConfigEntry<T> entry, T value)
    {
        var old = entry.Value;
        entry.Value = value;
        return new Undo(() => entry.Value = old);
    }

    private sealed class Undo(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }
}

/// <summary>
/// Runs the tests in name order, so the unload and hot restore of job 16 comes after the jobs that
/// need the world as it first opened.
/// </summary>
public sealed class ByName : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
        testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
}
