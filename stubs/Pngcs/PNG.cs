// Stand-in for Pngcs.Unity's PNG: textures written to and read from PNG files through the Hjg.Pngcs package.
using System.IO;
using System.Threading.Tasks;
using Hjg.Pngcs;
using UnityEngine;

namespace Pngcs.Unity
{
    public static class PNG
    {
        // Writes the texture as an 8-bit RGBA PNG, its top row first.
        public static void Write(Texture2D texture, string filePath) => Write(texture.GetPixels(), texture.width, texture.height, filePath);

        // The pixels are taken on the caller's thread; the file is written on a worker thread.
        public static Task WriteAsync(Texture2D texture, string filePath)
        {
            Color[] pixels = texture.GetPixels();
            int width = texture.width, height = texture.height;
            return Task.Run(() => Write(pixels, width, height, filePath));
        }

        public static ImageInfo ReadImageInfo(string filePath)
        {
            var reader = FileHelper.CreatePngReader(filePath);
            try { return reader.ImgInfo; }
            finally { reader.End(); }
        }

        // Reads any PNG (grey, palette, RGB, with or without alpha, 1 to 16 bits) into a texture named after the file.
        public static Texture2D Read(string filePath)
        {
            var reader = FileHelper.CreatePngReader(filePath);
            try
            {
                reader.SetUnpackedMode(true);
                ImageInfo info = reader.ImgInfo;
                var texture = new Texture2D(info.Cols, info.Rows, TextureFormat.RGBA32, false) { name = Path.GetFileNameWithoutExtension(filePath) };
                var pixels = new Color[info.Cols * info.Rows];
                var palette = info.Indexed ? reader.GetMetadata().GetPLTE() : null;
                var alphas = info.Indexed ? reader.GetMetadata().GetTRNS() : null;
                float max = info.Indexed ? 255f : (1 << info.BitDepth) - 1;
                int[] rgb = null;
                for (int row = 0; row < info.Rows; row++)
                {
                    ImageLine imageLine = reader.ReadRowInt(row);
                    int[] line = imageLine.Scanline;
                    int channels = info.Channels;
                    if (info.Indexed)
                    {
                        rgb = ImageLineHelper.Palette2rgb(imageLine, palette, alphas, rgb);
                        line = rgb;
                        channels = alphas != null ? 4 : 3;
                    }
                    int y = info.Rows - 1 - row;
                    for (int x = 0; x < info.Cols; x++)
                    {
                        int i = x * channels;
                        Color c;
                        if (channels <= 2)
                        {
                            float g = line[i] / max;
                            c = new Color(g, g, g, channels == 2 ? line[i + 1] / max : 1f);
                        }
                        else c = new Color(line[i] / max, line[i + 1] / max, line[i + 2] / max, channels == 4 ? line[i + 3] / max : 1f);
                        pixels[y * info.Cols + x] = c;
                    }
                }
                texture.SetPixels(pixels);
                texture.Apply();
                return texture;
            }
            finally { reader.End(); }
        }

        static void Write(Color[] pixels, int width, int height, string filePath)
        {
            var info = new ImageInfo(width, height, 8, true);
            var writer = FileHelper.CreatePngWriter(filePath, info, true);
            try
            {
                var line = new int[width * 4];
                for (int row = 0; row < height; row++)
                {
                    int y = height - 1 - row;
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        line[x * 4] = Byte(c.r);
                        line[x * 4 + 1] = Byte(c.g);
                        line[x * 4 + 2] = Byte(c.b);
                        line[x * 4 + 3] = Byte(c.a);
                    }
                    writer.WriteRowInt(line, row);
                }
            }
            finally { writer.End(); }
        }

        static int Byte(float v) => Mathf.Clamp(Mathf.RoundToInt(v * 255f), 0, 255);
    }
}
