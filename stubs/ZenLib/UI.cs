// Replacement for Zen.Lib (written from the plug-in's calls): hover-text prompts and colours, next-frame timing, piece highlights and the redecorate move.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zen.Lib
{
    public static class UIColor
    {
        /// <summary>Grey for minor details in hover text, as used in &lt;color=...&gt;.</summary>
        public const string MinorInfo = "#A0A0A0";
    }

    public static class UI
    {
        public const string PromptInteract = "[<color=yellow><b>$KEY_Use</b></color>]";
        public const string PromptUseItem = "[<color=yellow><b>1-8</b></color>]";
    }

    public static class MathExt
    {
        /// <summary>True when the points are within 0.01 of each other.</summary>
        public static bool Approximately(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 0.01f * 0.01f;
    }

    public static class Timing
    {
        /// <summary>Runs the callback on the next frame, on a coroutine of the owner.</summary>
        public static void NextFrame(MonoBehaviour owner, Action callback) => owner.StartCoroutine(NextFrameRoutine(callback));

        private static IEnumerator NextFrameRoutine(Action callback)
        {
            yield return null;
            callback();
        }
    }

    /// <summary>A hidden object running Zen.Lib's timers; made again when destroyed.</summary>
    internal sealed class ZenRunner : MonoBehaviour
    {
        private static ZenRunner _instance;

        internal static ZenRunner Instance => _instance ? _instance : _instance = new GameObject("Zen.Lib").AddComponent<ZenRunner>();
    }

    public static class Highlight
    {
        private sealed class Timer
        {
            public Coroutine Routine;
        }

        private static readonly Dictionary<Piece, Timer> Timers = new Dictionary<Piece, Timer>();

        /// <summary>The pieces highlighted now.</summary>
        public static IReadOnlyList<Piece> Selected => Timers.Keys.Where(p => p).ToList();

        /// <summary>
        /// Highlights the piece for duration seconds (0 or less: not at all), then unhighlights it and
        /// runs onEnd. restart: an already highlighted piece gets a new timer. color: unused (nothing is drawn).
        /// </summary>
        public static void Select(Piece piece, float duration, bool restart, Color color, Action onEnd)
        {
            if (!piece || duration <= 0) return;
            if (Timers.ContainsKey(piece))
            {
                if (!restart) return;
                Unselect(piece);
            }
            var timer = new Timer();
            Timers[piece] = timer;
            timer.Routine = ZenRunner.Instance.StartCoroutine(Expire(piece, timer, duration, onEnd));
        }

        private static IEnumerator Expire(Piece piece, Timer timer, float duration, Action onEnd)
        {
            yield return new WaitForSeconds(duration);
            // A timer cancelled meanwhile does nothing.
            if (!Timers.TryGetValue(piece, out var current) || current != timer) yield break;
            Timers.Remove(piece);
            onEnd?.Invoke();
        }

        /// <summary>Unhighlights the piece and cancels its timer (onEnd does not run).</summary>
        public static void Unselect(Piece piece)
        {
            if (piece is null || !Timers.Remove(piece, out var timer)) return;
            if (timer.Routine != null && ZenRunner.Instance) ZenRunner.Instance.StopCoroutine(timer.Routine);
        }

        /// <summary>Unhighlights every piece and cancels all timers.</summary>
        public static void None()
        {
            foreach (var piece in Timers.Keys.ToList()) Unselect(piece);
        }
    }

    /// <summary>A component told when its piece is moved by redecorating.</summary>
    public interface IRedecorate
    {
        void OnRedecorateBefore();
        void OnRedecorateAfter((Vector3 position, Quaternion rotation) before);
    }

    public static class Redecorate
    {
        /// <summary>Moves the piece; its object's IRedecorate components hear before and after (with the old place).</summary>
        public static void Move(Piece piece, Vector3 position, Quaternion rotation)
        {
            var listeners = piece.GetComponents<IRedecorate>();
            foreach (var l in listeners) l.OnRedecorateBefore();
            var transform = piece.transform;
            var before = (transform.position, transform.rotation);
            transform.position = position;
            transform.rotation = rotation;
            foreach (var l in listeners) l.OnRedecorateAfter(before);
        }
    }
}
