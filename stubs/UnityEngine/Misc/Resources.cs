// Stand-in for the Unity engine: Resources, TextAsset and ScriptableObject (text and PNG assets read from files under Resources.RootPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        private byte[] data;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal static TextAsset FromBytes(string name, byte[] bytes)
        {
            return new TextAsset { data = bytes, name = name };
        }

        public string text
        {
            get
            {
                int offset = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, offset, data.Length - offset);
            }
        }

        public override string ToString() => text;
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.Invoke("Awake");
            instance.Invoke("OnEnable");
            return instance;
        }

        private void Invoke(string methodName)
        {
            for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public static partial class Resources
    {
        private static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        private static readonly string[] imageExtensions = { ".png" };
        private static readonly Dictionary<string, Object> imageCache = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.Ordinal);
        private static readonly Dictionary<string, TextAsset> textCache = new Dictionary<string, TextAsset>(StringComparer.Ordinal);
        private static string rootPath;

        public static string RootPath
        {
            get => rootPath ??= Path.Combine(AppContext.BaseDirectory, "Resources");
            set
            {
                rootPath = value;
                textCache.Clear();
                imageCache.Clear();
            }
        }

        public static Func<string, Type, Object> AssetLoader { get; set; }

        private static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        /// <summary>
        /// Unity loads built assets, while this stub tries in turn a registered entry, a text file
        /// with the first extension in textExtensions that exists, a PNG as Texture2D or Sprite,
        /// and then AssetLoader; results are cached by full file path until RootPath is set.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            string key = Normalize(path);
            if (registered.TryGetValue(key, out Object asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset))
            {
                return asset;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                TextAsset text = LoadText(Path.Combine(RootPath, key));
                if (text != null)
                {
                    return text;
                }
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) || systemTypeInstance == typeof(Sprite))
            {
                Object image = LoadImage(Path.Combine(RootPath, key), systemTypeInstance == typeof(Sprite));
                if (image != null)
                {
                    return image;
                }
            }
            Object loaded = AssetLoader?.Invoke(key, systemTypeInstance);
            return loaded != null && systemTypeInstance.IsInstanceOfType(loaded) ? loaded : null;
        }

        private static TextAsset LoadText(string pathWithoutExtension)
        {
            foreach (string ext in textExtensions)
            {
                string file = pathWithoutExtension + ext;
                if (File.Exists(file))
                {
                    return LoadTextFile(file);
                }
            }
            return null;
        }

        private static TextAsset LoadTextFile(string file)
        {
            string full = Path.GetFullPath(file);
            lock (textCache)
            {
                if (!textCache.TryGetValue(full, out TextAsset asset) || asset == null)
                {
                    asset = TextAsset.FromBytes(Path.GetFileNameWithoutExtension(full), File.ReadAllBytes(full));
                    textCache[full] = asset;
                }
                return asset;
            }
        }

        private static Object LoadImage(string pathWithoutExtension, bool asSprite)
        {
            foreach (string ext in imageExtensions)
            {
                string file = Path.GetFullPath(pathWithoutExtension + ext);
                if (!File.Exists(file))
                {
                    continue;
                }
                string cacheKey = (asSprite ? "sprite:" : "texture:") + file;
                lock (imageCache)
                {
                    if (imageCache.TryGetValue(cacheKey, out Object cached) && cached != null)
                    {
                        return cached;
                    }
                    var texture = new Texture2D(2, 2);
                    if (!texture.LoadImage(File.ReadAllBytes(file)))
                    {
                        return null;
                    }
                    texture.name = Path.GetFileNameWithoutExtension(file);
                    Object asset = texture;
                    if (asSprite)
                    {
                        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
                        sprite.name = texture.name;
                        asset = sprite;
                    }
                    imageCache[cacheKey] = asset;
                    return asset;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            var result = new List<Object>();
            foreach (var pair in registered.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if ((key.Length == 0 || pair.Key == key || pair.Key.StartsWith(key + "/", StringComparison.Ordinal)) && pair.Value != null && systemTypeInstance.IsInstanceOfType(pair.Value))
                {
                    result.Add(pair.Value);
                }
            }
            // Only text files are read from disk here, so textures or sprites under the folder
            // come back only if registered, unlike Unity, which loads every asset of the type in
            // the folder.
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string dir = Path.Combine(RootPath, key);
                if (Directory.Exists(dir))
                {
                    foreach (string file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        if (textExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
                        {
                            result.Add(LoadTextFile(file));
                        }
                    }
                }
                else
                {
                    TextAsset single = LoadText(dir);
                    if (single != null)
                    {
                        result.Add(single);
                    }
                }
            }
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // In this stub this completes at once and frees nothing, unlike Unity, which unloads
            // unreferenced assets.
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
