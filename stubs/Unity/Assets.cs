// Stand-in for the Unity engine: materials, sprites, asset bundles, key codes and the UI and TextMeshPro components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
    }

    public class Sprite : Object
    {
        internal Sprite() { }

        /// <summary>
        /// Stand-in-only: a blank sprite with a name, in place of texture art.
        /// </summary>
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    /// <summary>
    /// A bundle is a text listing one asset a line as "Type Name"; LoadAsset makes that asset,
    /// once, as a blank object of the type.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, string> _listed = new Dictionary<string, string>();
        private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            foreach (var line in Encoding.UTF8.GetString(binary).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                var parts = line.Split(' ', 2);
                if (parts.Length == 2) bundle._listed[parts[1]] = parts[0];
            }
            return bundle;
        }

        public T LoadAsset<T>(string assetName) where T : Object
        {
            if (destroyed) throw new InvalidOperationException("The AssetBundle has been unloaded.");
            if (_loaded.TryGetValue(assetName, out var obj)) return obj as T;
            if (!_listed.TryGetValue(assetName, out var typeName) || typeName != typeof(T).Name) return null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = assetName;
            _loaded[assetName] = asset;
            return asset;
        }

        /// <summary>
        /// With unloadAllLoadedObjects, the assets loaded from the bundle are destroyed as well.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (destroyed) throw new InvalidOperationException("The AssetBundle has already been unloaded.");
            if (unloadAllLoadedObjects)
                foreach (var o in _loaded.Values) o.DestroyNow();
            DestroyNow();
        }
    }

    public enum KeyCode
    {
        None = 0,
        W = 119,
        LeftShift = 304,
        Mouse2 = 325
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public Image image => GetComponent<Image>();
    }

    /// <summary>
    /// Masks its children to canvasRect, in the local space of its RectTransform.
    /// </summary>
    public class RectMask2D : MonoBehaviour
    {
        public Rect canvasRect;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Center,
        Left,
        Right,
        MidlineRight
    }

    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32
    }

    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
        public UnityEngine.Color32 outlineColor;
        public float outlineWidth;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
