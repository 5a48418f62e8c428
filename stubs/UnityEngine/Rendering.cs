// Stand-in for Unity (UnityEngine): meshes, materials, textures, the camera and resources. There is no
// renderer: meshes and materials keep what is set, and the screen holds the camera's background colour.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Changed only by RecalculateBounds, and Clear leaves it as it was, whereas Unity
        /// recomputes bounds whenever vertices are assigned.
        /// </summary>
        public Bounds bounds { get; private set; }

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
        }

        // No renderer reads normals here.
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            Bounds box = new Bounds();
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 v = vertices[i];
                box.min = i == 0 ? v : new Vector3(Math.Min(box.min.x, v.x), Math.Min(box.min.y, v.y), Math.Min(box.min.z, v.z));
                box.max = i == 0 ? v : new Vector3(Math.Max(box.max.x, v.x), Math.Max(box.max.y, v.y), Math.Max(box.max.z, v.z));
            }
            bounds = box;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material instance;

        // Each renderer has its own material.
        public Material material
        {
            get { return instance ?? (instance = new Material()); }
            set { instance = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }

        // The screen holds the background colour of the camera.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color screen = Camera.main != null ? Camera.main.backgroundColor : Color.black;
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                    pixels[y * width + x] = screen;
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            MemoryStream rows = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                rows.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    foreach (float channel in new[] { c.r, c.g, c.b, c.a })
                        rows.WriteByte((byte)Math.Round(Math.Clamp(channel, 0f, 1f) * 255f));
                }
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                rows.WriteTo(zlib);

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;  // bits per channel
            header[9] = 6;  // RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(chunk, data.Length + 8, ~crc);
            png.Write(chunk);
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            for (int i = 0; i < 4; i++)
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
        }
    }

    public class Camera : Component
    {
        /// <summary>
        /// The newest camera becomes Camera.main whatever its tag, where Unity uses the enabled
        /// camera tagged MainCamera.
        /// </summary>
        public Camera() { main = this; }

        public static Camera main { get; private set; }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; }
    }

    public static class Resources
    {
        // A Texture2D named path where Assets/Resources/<path>.png exists, else null.
        public static Object Load(string path)
        {
            string file = Application.dataPath + "/Resources/" + path + ".png";
            if (!File.Exists(file))
                return null;
            byte[] png = File.ReadAllBytes(file);
            // Only the size is read from the PNG header and the pixels stay at their default,
            // unlike Unity, which loads the image; no other asset type is found.
            Texture2D texture = new Texture2D(ReadBigEndian(png, 16), ReadBigEndian(png, 20));
            texture.name = path;
            return texture;
        }

        static int ReadBigEndian(byte[] buffer, int offset)
        {
            return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        // Unity reports 0 where the screen's density is unknown.
        public static float dpi { get; set; } = 96f;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }
}
