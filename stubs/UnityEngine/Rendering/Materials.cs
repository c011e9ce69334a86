// Stand-in for the Unity engine: Material (a property store), Shader (names and property ids), Font and QualitySettings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out int id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name] = id;
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            lock (Shaders)
            {
                if (!Shaders.TryGetValue(name, out Shader shader))
                {
                    shader = new Shader { name = name };
                    Shaders[name] = shader;
                }
                return shader;
            }
        }

        public bool isSupported => true;

        public int maximumLOD { get; set; } = -1;
    }

    public partial class Material : Object
    {
        [Serializable]
        private struct Property
        {
            public int id;
            public float number;
            public Vector4 vector;
            public Texture texture;
            public bool isTexture;
        }

        private List<Property> properties = new List<Property>();
        private List<string> keywords = new List<string>();
        private Shader shaderValue;
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            shaderValue = shader;
            name = string.Empty;
        }

        public Material(Material source)
        {
            shaderValue = source.shaderValue;
            properties = new List<Property>(source.properties);
            keywords = new List<string>(source.keywords);
            renderQueue = source.renderQueue;
            name = source.name;
        }

        public Shader shader
        {
            get => shaderValue;
            set => shaderValue = value;
        }

        public int renderQueue { get; set; } = -1;

        public bool enableInstancing { get; set; }

        public string[] shaderKeywords
        {
            get => keywords.ToArray();
            set => keywords = (value ?? new string[0]).Distinct().ToList();
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
            {
                keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        private int IndexOf(int id) => properties.FindIndex(p => p.id == id);

        private Property Get(int id)
        {
            int i = IndexOf(id);
            return i >= 0 ? properties[i] : new Property { id = id };
        }

        private void Put(Property p)
        {
            int i = IndexOf(p.id);
            if (i >= 0)
            {
                properties[i] = p;
            }
            else
            {
                properties.Add(p);
            }
        }

        public bool HasProperty(int nameID) => IndexOf(nameID) >= 0;

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value)
        {
            Property p = Get(nameID);
            p.number = value;
            Put(p);
        }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public float GetFloat(int nameID) => Get(nameID).number;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int nameID, int value) => SetFloat(nameID, value);

        public void SetInt(string name, int value) => SetFloat(name, value);

        public int GetInt(int nameID) => (int)GetFloat(nameID);

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetVector(int nameID, Vector4 value)
        {
            Property p = Get(nameID);
            p.vector = value;
            Put(p);
        }

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);

        public Vector4 GetVector(int nameID) => Get(nameID).vector;

        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) => SetVector(nameID, new Vector4(value.r, value.g, value.b, value.a));

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public Color GetColor(int nameID)
        {
            Vector4 v = GetVector(nameID);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value)
        {
            Property p = Get(nameID);
            p.texture = value;
            p.isTexture = true;
            Put(p);
        }

        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);

        public Texture GetTexture(int nameID) => Get(nameID).texture;

        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        private Vector4 ScaleOffset(int nameID)
        {
            int i = IndexOf(nameID);
            return i >= 0 && properties[i].isTexture ? properties[i].vector : new Vector4(1f, 1f, 0f, 0f);
        }

        private void SetScaleOffset(int nameID, Vector4 value)
        {
            Property p = Get(nameID);
            p.vector = value;
            p.isTexture = true;
            Put(p);
        }

        public void SetTextureScale(int nameID, Vector2 value)
        {
            Vector4 st = ScaleOffset(nameID);
            SetScaleOffset(nameID, new Vector4(value.x, value.y, st.z, st.w));
        }

        public void SetTextureScale(string name, Vector2 value) => SetTextureScale(Shader.PropertyToID(name), value);

        public Vector2 GetTextureScale(int nameID)
        {
            Vector4 st = ScaleOffset(nameID);
            return new Vector2(st.x, st.y);
        }

        public Vector2 GetTextureScale(string name) => GetTextureScale(Shader.PropertyToID(name));

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            Vector4 st = ScaleOffset(nameID);
            SetScaleOffset(nameID, new Vector4(st.x, st.y, value.x, value.y));
        }

        public void SetTextureOffset(string name, Vector2 value) => SetTextureOffset(Shader.PropertyToID(name), value);

        public Vector2 GetTextureOffset(int nameID)
        {
            Vector4 st = ScaleOffset(nameID);
            return new Vector2(st.z, st.w);
        }

        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));

        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(MainTexId);
            set => SetTexture(MainTexId, value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale(MainTexId);
            set => SetTextureScale(MainTexId, value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset(MainTexId);
            set => SetTextureOffset(MainTexId, value);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            properties = new List<Property>(mat.properties);
            keywords = new List<string>(mat.keywords);
        }
    }

    public partial class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public Material material { get; set; }

        public int fontSize { get; set; }

        public bool dynamic => true;
    }

    public static partial class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }

        public static int GetQualityLevel() => currentLevel;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => currentLevel = index;

        private static int currentLevel;
    }
}
