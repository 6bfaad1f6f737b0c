using System;
using System.IO;

namespace ContentWriter
{
    /// <summary>
    /// XNB files as MonoGame's ContentManager reads them: "XNB", platform 'd' (DesktopGL),
    /// version 5, no compression, the type readers, no shared resources, then the object.
    /// </summary>
    static class Xnb
    {
        public const int SurfaceFormatColor = 0;

        /// <summary>Writes the file whose single object is read by the named reader; body writes the object.</summary>
        public static byte[] Build(string readerName, Action<BinaryWriter> body)
        {
            return Build(new[] { readerName }, body);
        }

        /// <summary>
        /// As above with several readers; each shared resource writes its own reader index
        /// (Write7BitEncodedInt, 1-based) and then its object, after the main object.
        /// </summary>
        public static byte[] Build(string[] readerNames, Action<BinaryWriter> body, params Action<BinaryWriter>[] sharedResources)
        {
            MemoryStream content = new MemoryStream();
            BinaryWriter w = new BinaryWriter(content);
            Write7BitEncodedInt(w, readerNames.Length);
            foreach (string reader in readerNames)
            {
                w.Write(reader);
                w.Write(0);
            }
            Write7BitEncodedInt(w, sharedResources.Length);
            Write7BitEncodedInt(w, 1);  // the object is read by the first reader
            body(w);
            foreach (Action<BinaryWriter> resource in sharedResources)
                resource(w);
            w.Flush();

            MemoryStream file = new MemoryStream();
            BinaryWriter f = new BinaryWriter(file);
            f.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
            f.Write((int)(10 + content.Length));
            f.Write(content.ToArray());
            f.Flush();
            return file.ToArray();
        }

        public static void Write7BitEncodedInt(BinaryWriter w, int value)
        {
            uint v = (uint)value;
            while (v >= 0x80)
            {
                w.Write((byte)(v | 0x80));
                v >>= 7;
            }
            w.Write((byte)v);
        }

        /// <summary>A Texture2D of SurfaceFormat.Color, one level, from RGBA bytes.</summary>
        public static byte[] Texture2D(int width, int height, byte[] rgba)
        {
            return Build("Microsoft.Xna.Framework.Content.Texture2DReader", w =>
            {
                w.Write(SurfaceFormatColor);
                w.Write(width);
                w.Write(height);
                w.Write(1);
                w.Write(rgba.Length);
                w.Write(rgba);
            });
        }

        /// <summary>A Texture2D of one colour.</summary>
        public static byte[] Texture2D(int width, int height, byte r, byte g, byte b, byte a)
        {
            byte[] rgba = new byte[width * height * 4];
            for (int i = 0; i < rgba.Length; i += 4)
            {
                rgba[i] = r; rgba[i + 1] = g; rgba[i + 2] = b; rgba[i + 3] = a;
            }
            return Texture2D(width, height, rgba);
        }
    }
}
