// Stand-in for Unity: assets (ScriptableObject, art placeholders, meshes), the attributes the scripts use, and Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.FillDefaults(instance);
            return instance;
        }
    }

    public class Resources
    {
        // Every asset of type T in the data folder Resources/<path> and below it.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object asset in AssetLoader.LoadFolder("Resources/" + path))
                if (asset is T)
                    found.Add((T)asset);
            return found.ToArray();
        }

        /// <summary>
        /// Does nothing here; Unity frees assets that nothing references.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    // Art is a blank placeholder: it has a name and a size, and draws nothing.
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < m_width && y < m_height)
                m_pixels[y * m_width + x] = color;
        }

        // Nothing is drawn here, so the screen reads back blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect = new Rect(0f, 0f, 1f, 1f);
        private Vector2 m_pivot = new Vector2(0.5f, 0.5f);
        private float m_pixelsPerUnit = 1f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = pivot;
            sprite.m_pixelsPerUnit = pixelsPerUnit;
            return sprite;
        }

        public Texture2D texture { get { return m_texture; } }
        public Rect rect { get { return m_rect; } }

        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0f);
                Vector3 center = new Vector3((0.5f - m_pivot.x) * size.x, (0.5f - m_pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class Material : Object
    {
        public string[] shaderKeywords = new string[0];

        // Shader properties draw nothing here: there is no renderer.
        public void SetFloat(string name, float value)
        {
        }

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            shaderKeywords = (string[])source.shaderKeywords.Clone();
        }

        public Material(Shader shader)
        {
            name = shader.name;
        }
    }

    // Shaders are known by name only: nothing is drawn.
    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Gives a new shader for any name, even one that does not exist; Unity returns null
            // for an unknown shader.
            return new Shader { name = name };
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
    }
}
