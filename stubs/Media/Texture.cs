// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, Sprite and WWW (images decoded with StbImageSharp).
using System;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        // RGBA bytes, rows from top to bottom as decoded.
        private byte[] rgba;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            rgba = new byte[width * height * 4];
        }

        internal static Texture2D Decode(byte[] bytes)
        {
            ImageResult image = ImageResult.FromMemory(bytes, ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new Texture2D(image.Width, image.Height);
            texture.rgba = image.Data;
            return texture;
        }

        // Rows from bottom to top, as the engine returns them.
        public Color[] GetPixels()
        {
            Color[] pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++)
                {
                    int i = row + x * 4;
                    pixels[y * width + x] = new Color(rgba[i] / 255f, rgba[i + 1] / 255f, rgba[i + 2] / 255f, rgba[i + 3] / 255f);
                }
            }
            return pixels;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored, and nothing is ever rendered into this texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
    }

    public class WWW : CustomYieldInstruction
    {
        public Texture2D texture { get; }
        public string error { get; }

        // Reads and decodes at once, so there is nothing to wait for.
        public WWW(string url)
        {
            if (!url.StartsWith("file://"))
            {
                error = "unsupported URL";
                return;
            }
            string path = url.Substring("file://".Length);
            if (!File.Exists(path))
            {
                error = "Cannot open file: " + path;
                return;
            }
            try
            {
                texture = Texture2D.Decode(File.ReadAllBytes(path));
            }
            catch (Exception e)
            {
                error = "Cannot decode image " + path + ": " + e.Message;
            }
        }

        public override bool keepWaiting => false;
    }
}
