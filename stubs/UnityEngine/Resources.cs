// Stand-in for the Unity engine: Resources.Load from a folder of files, TextAsset, Texture2D (PNG), Sprite.
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public static class Resources
    {
        // The stand-in's Resources folder (Unity packs Assets/Resources into the build).
        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string file = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
            string name = Path.GetFileName(path);
            // Only .xml or .txt text and .png images are found; any other file or type gives null,
            // where Unity loads every asset kind.
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in new[] { ".xml", ".txt" })
                    if (File.Exists(file + ext)) return new TextAsset(File.ReadAllText(file + ext)) { name = name };
            if (File.Exists(file + ".png"))
            {
                if (type.IsAssignableFrom(typeof(Texture2D))) return Texture2D.FromPng(File.ReadAllBytes(file + ".png"), name);
                if (type == typeof(Sprite))
                {
                    Texture2D tex = Texture2D.FromPng(File.ReadAllBytes(file + ".png"), name);
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels; // row 0 is the bottom row, as in Unity

        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }

        internal static Texture2D FromPng(byte[] data, string name)
        {
            ImageResult img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            Texture2D t = new Texture2D(img.Width, img.Height) { name = name };
            for (int row = 0; row < img.Height; row++)
                for (int x = 0; x < img.Width; x++)
                {
                    int i = (row * img.Width + x) * 4;
                    t.pixels[(img.Height - 1 - row) * img.Width + x] =
                        new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
                }
            return t;
        }

        int Index(int x, int y)
        {
            x = Math.Max(0, Math.Min(width - 1, x));
            y = Math.Max(0, Math.Min(height - 1, y));
            return y * width + x;
        }
        public Color GetPixel(int x, int y) { return pixels[Index(x, y)]; }
    }

    public class RenderTexture : Texture { }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture, rect and pivot are dropped, unlike Unity, whose sprite keeps them.
            return new Sprite();
        }
    }
}
