// Stand-in for the Unity engine: Material (a property store), Shader (names and property ids) and QualitySettings.
using System;
using System.Collections.Generic;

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

        public int renderQueue { get; set; } = -1;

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

        public void SetVector(int nameID, Vector4 value)
        {
            Property p = Get(nameID);
            p.vector = value;
            Put(p);
        }

        public Vector4 GetVector(int nameID) => Get(nameID).vector;

        public void SetColor(int nameID, Color value) => SetVector(nameID, new Vector4(value.r, value.g, value.b, value.a));

        public Color GetColor(int nameID)
        {
            Vector4 v = GetVector(nameID);
            return new Color(v.x, v.y, v.z, v.w);
        }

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

        public Vector2 GetTextureScale(int nameID)
        {
            Vector4 st = ScaleOffset(nameID);
            return new Vector2(st.x, st.y);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale(MainTexId);
            set => SetTextureScale(MainTexId, value);
        }
    }

    public static partial class QualitySettings
    {
        /// <summary>
        /// The count is only stored, so nothing in this stub paces frames by it, whereas in Unity a
        /// value of 1 or more syncs rendering to the display's refresh.
        /// </summary>
        public static int vSyncCount { get; set; } = 1;
    }
}
