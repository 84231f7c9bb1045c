// Stand-in for the game (Valheim): the player, the look direction, head rotation, input taking and messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Stands in for the game's characters: Character eases its look direction by slerping from target
/// to start, weighted by the fraction of transition time left, so the weight falls from 1 to 0 (0.2
/// s over 0.05 s frames gives 0.75, 0.5, 0.25, 0). The head rotation follows that direction each
/// frame, and PlayerController walks along it only when its shared input delay has run out and
/// neither the inventory nor text input is shown. Messages reach the HUD only for the local player.
/// </summary>
public class Character : MonoBehaviour
{
    public float m_lookTransitionTime;
    public Vector3 m_lookDir = Vector3.forward;
    private Vector3 m_lookTransitionStart;
    private Vector3 m_lookTransitionTarget;
    private float m_lookTransitionTimeTotal;

    public Vector3 GetHeadPoint() => transform.position + new Vector3(0, 1.6f, 0);

    public Vector3 GetLookDir() => m_lookDir;

    /// <summary>
    /// Turns the view at once, or over transitionTime seconds.
    /// </summary>
    public void SetLookDir(Vector3 dir, float transitionTime = 0)
    {
        if (transitionTime > 0)
        {
            m_lookTransitionStart = m_lookDir;
            m_lookTransitionTarget = dir.normalized;
            m_lookTransitionTime = m_lookTransitionTimeTotal = transitionTime;
            return;
        }
        m_lookDir = dir.normalized;
        m_lookTransitionTime = 0;
    }

    protected virtual void Update()
    {
        if (m_lookTransitionTime <= 0) return;
        m_lookTransitionTime = Math.Max(0, m_lookTransitionTime - Time.deltaTime);
        m_lookDir = Vector3.Slerp(m_lookTransitionTarget, m_lookTransitionStart, m_lookTransitionTime / m_lookTransitionTimeTotal);
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
    }
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", 8, 4);

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public long m_playerID;
    public bool m_godMode;
    public bool m_spawned;
    public GameObject m_placementGhost;

    public long GetPlayerID() => m_playerID;

    public bool InGodMode() => m_godMode;

    public bool IsReady() => m_spawned && this == m_localPlayer;

    public static bool IsPlacementGhost(GameObject obj) => m_localPlayer && obj && obj == m_localPlayer.m_placementGhost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_spawned = true;
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this == m_localPlayer && MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    /// <summary>
    /// The build preview of a piece: a copy with no networked state that follows the cursor.
    /// </summary>
    public void SetupPlacementGhost(Piece piece)
    {
        if (m_placementGhost) Destroy(m_placementGhost);
        ZNetView.m_forceDisableInit = true;
        m_placementGhost = Instantiate(piece.gameObject);
        ZNetView.m_forceDisableInit = false;
    }

    /// <summary>
    /// Builds the piece at the position with this player as its creator.
    /// </summary>
    public GameObject PlacePiece(Piece piece, Vector3 pos, Quaternion rot)
    {
        var go = Instantiate(piece.gameObject, pos, rot);
        go.GetComponent<Piece>().SetCreator(GetPlayerID());
        return go;
    }
}

public class CharacterAnimEvent : MonoBehaviour
{
    public Character m_character;
    public Vector3 m_headLookDir = Vector3.forward;

    private void Awake()
    {
        m_character = GetComponentInParent<Character>();
    }

    private void Update()
    {
        UpdateHeadRotation(Time.deltaTime);
    }

    public Vector3 GetLookFromPos() => m_character.GetHeadPoint();

    /// <summary>
    /// The head eases toward the direction the character looks, seen from the head.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateHeadRotation(float dt)
    {
        var lookFrom = GetLookFromPos();
        var target = lookFrom + m_character.GetLookDir();
        m_headLookDir = Vector3.Slerp(m_headLookDir, (target - lookFrom).normalized, 0.1f);
    }
}

public class PlayerController : MonoBehaviour
{
    private static float m_inputDelay;
    public float m_speed = 4;
    private Player m_character;

    private void Awake()
    {
        m_character = GetComponent<Player>();
    }

    public static void SetTakeInputDelay(float delay) => m_inputDelay = Math.Max(m_inputDelay, delay);

    /// <summary>
    /// Walks forward while the Forward button is held and input is taken.
    /// </summary>
    private void Update()
    {
        if (m_inputDelay > 0) m_inputDelay -= Time.deltaTime;
        if (!TakeInput()) return;
        if (ZInput.GetButton("Forward")) m_character.transform.position += m_character.GetLookDir() * (m_speed * Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look = false)
    {
        return m_inputDelay <= 0 && !InventoryGui.IsVisible() && !TextInput.IsVisible();
    }
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    public static readonly MessageHud instance = new MessageHud();

    /// <summary>
    /// Every message shown, localized, newest last.
    /// </summary>
    public readonly List<(MessageType type, string text, int amount, Sprite icon)> m_messages = new List<(MessageType, string, int, Sprite)>();

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_messages.Add((type, Localization.instance.Localize(text), amount, icon));
    }
}
