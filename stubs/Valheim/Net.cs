// Stand-in for the game (Valheim): hashes, prefab names, networked objects (ZNetView, ZDO, RPCs), texts and input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>
    /// A hash that stays the same across runs, as prefab and ZDO keys need.
    /// </summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            var hash = 5381;
            foreach (var c in str) hash = (hash << 5) + hash ^ c;
            return hash;
        }
    }
}

public static class Utils
{
    /// <summary>
    /// The name of the prefab an instance came from: the name without "(Clone)".
    /// </summary>
    public static string GetPrefabName(string name)
    {
        var i = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? name.Substring(0, i) : name).Trim();
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
}

/// <summary>
/// The saved and shared state of one networked object.
/// </summary>
public class ZDO
{
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    public long m_owner;

    public int GetInt(int hash, int defaultValue = 0) => _values.TryGetValue(hash, out var v) ? (int)v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0) => _values.TryGetValue(hash, out var v) ? (long)v : defaultValue;
    public float GetFloat(int hash, float defaultValue = 0) => _values.TryGetValue(hash, out var v) ? (float)v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => _values.TryGetValue(hash, out var v) ? (string)v : defaultValue;
    public void Set(int hash, int value) => _values[hash] = value;
    public void Set(int hash, long value) => _values[hash] = value;
    public void Set(int hash, float value) => _values[hash] = value;
    public void Set(int hash, string value) => _values[hash] = value;
    public bool IsOwner() => m_owner == ZNet.GetUID();
    public void SetOwner(long uid) => m_owner = uid;
}

public static class ZDOVars
{
    public static readonly int s_itemPrefab = "itemPrefab".GetStableHashCode();
    public static readonly int s_fuel = "fuel".GetStableHashCode();
    public static readonly int s_text = "text".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_item = "item".GetStableHashCode();
}

public static class ZNet
{
    private static readonly long Uid = Random.Shared.NextInt64(1, long.MaxValue);

    /// <summary>
    /// This client's peer id.
    /// </summary>
    public static long GetUID() => Uid;
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0;

    /// <summary>
    /// The next networked object to wake takes this ZDO (an object loaded from the world save).
    /// </summary>
    public static ZDO m_initZDO;

    /// <summary>
    /// Set while a placement ghost is made: its objects get no ZDO.
    /// </summary>
    public static bool m_forceDisableInit;

    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    private void Awake()
    {
        if (m_forceDisableInit) return;
        m_zdo = m_initZDO ?? new ZDO { m_owner = ZNet.GetUID() };
        m_initZDO = null;
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public void ClaimOwnership() => m_zdo?.SetOwner(ZNet.GetUID());

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = f;
    public void Register(string name, Action<long> f) => m_functions[name] = f;
    public void Unregister(string name) => m_functions.Remove(name);

    /// <summary>
    /// A call to Everybody, or to this client, reaches this client too, sent by this client.
    /// </summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (target == Everybody || target == ZNet.GetUID()) HandleRPC(ZNet.GetUID(), method, parameters);
    }

    /// <summary>
    /// Delivers an RPC that arrived from the given peer.
    /// </summary>
    public void HandleRPC(long sender, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method, out var f)) f.DynamicInvoke(new object[] { sender }.Concat(parameters).ToArray());
    }
}

/// <summary>
/// Translates $tokens with the words of the current language; an unknown token comes back in
/// brackets.
/// </summary>
public class Localization
{
    public static readonly Localization instance = new Localization();

    private static readonly Regex Token = new Regex(@"\$([A-Za-z_][A-Za-z0-9_]*)");
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_translations[key.TrimStart('$')] = text;

    public string Localize(string text) => Token.Replace(text ?? string.Empty, m => m_translations.TryGetValue(m.Groups[1].Value, out var t) ? t : $"[{m.Groups[1].Value}]");

    public string Localize(string text, params string[] words)
    {
        var result = Localize(text);
        for (var i = words.Length - 1; i >= 0; i--)
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        return result;
    }
}

/// <summary>
/// Named buttons bound to keys and gamepad buttons. The host presses and releases them; a
/// release is seen by GetButtonUp in the frame that follows it.
/// </summary>
public static class ZInput
{
    private static readonly Dictionary<string, (List<KeyCode> keys, List<string> pads)> Buttons = new Dictionary<string, (List<KeyCode>, List<string>)>();
    private static readonly HashSet<object> Held = new HashSet<object>();
    private static readonly HashSet<object> Released = new HashSet<object>();

    public static Vector3 pointerPosition;
    public static bool m_gamepadActive;

    static ZInput()
    {
        StandIn.EndOfFrame += Released.Clear;
        AddButton("Forward", KeyCode.W);
    }

    public static void AddButton(string name, KeyCode key) => Binding(name).keys.Add(key);
    public static void AddButton(string name, string gamepadButton) => Binding(name).pads.Add(gamepadButton);

    private static (List<KeyCode> keys, List<string> pads) Binding(string name)
    {
        if (!Buttons.TryGetValue(name, out var b)) Buttons[name] = b = (new List<KeyCode>(), new List<string>());
        return b;
    }

    private static bool Any(string name, HashSet<object> set) =>
        Buttons.TryGetValue(name, out var b) && (b.keys.Any(k => set.Contains(k)) || b.pads.Any(p => set.Contains(p)));

    public static bool GetKey(KeyCode key) => Held.Contains(key);
    public static bool GetButton(string name) => Any(name, Held);
    public static bool GetButtonUp(string name) => Any(name, Released);
    public static bool IsGamepadActive() => m_gamepadActive;

    /// <summary>
    /// Stand-in only: the host presses a key (KeyCode) or a gamepad button (its name).
    /// </summary>
    public static void Press(object keyOrPad)
    {
        Held.Add(keyOrPad);
    }

    public static void Release(object keyOrPad)
    {
        if (Held.Remove(keyOrPad)) Released.Add(keyOrPad);
    }
}
