// Small replacement of the outside DDSLib loader, which can't be had here. It hands the decoding to
// the Pfim package and fills the XNA stand-in's textures with their size and pixels (as Pfim gives
// them). A stream it can't read gives null.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Pfim;

namespace AlphaSubmarines
{
    public static class DDSLib
    {
        const uint Caps2CubeMap = 0x200;

        public static void DDSFromStream(Stream stream, GraphicsDevice device, int streamOffset, bool loadMipMap, out Texture2D texture)
        {
            texture = null;
            try
            {
                using (var dds = Dds.Create(ReadAll(stream, streamOffset), new PfimConfig()))
                {
                    texture = new Texture2D(device, dds.Width, dds.Height, loadMipMap, SurfaceFormat.Color);
                    texture.SetData(dds.Data);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Gives a texture only when the header marks a cube map; its six faces follow one another.</summary>
        public static void DDSFromStream(Stream stream, GraphicsDevice device, int streamOffset, bool loadMipMap, out TextureCube texture)
        {
            texture = null;
            try
            {
                var bytes = ReadAll(stream, streamOffset);
                using (var dds = Dds.Create(bytes, new PfimConfig()))
                {
                    if ((dds.Header.Caps2 & Caps2CubeMap) == 0)
                    {
                        return;
                    }
                    int header = dds.Header10 == null ? 128 : 148, faceLength = (bytes.Length - header) / 6;
                    var cube = new TextureCube(device, dds.Width, loadMipMap, SurfaceFormat.Color);
                    for (int face = 0; face < 6; face++)
                    {
                        var faceBytes = new byte[header + faceLength];
                        Array.Copy(bytes, faceBytes, header);
                        Array.Copy(bytes, header + face * faceLength, faceBytes, header, faceLength);
                        using (var faceDds = Dds.Create(faceBytes, new PfimConfig()))
                        {
                            cube.SetData((CubeMapFace)face, faceDds.Data);
                        }
                    }
                    texture = cube;
                }
            }
            catch (Exception)
            {
            }
        }

        static byte[] ReadAll(Stream stream, int streamOffset)
        {
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray().Skip(streamOffset).ToArray();
        }
    }
}
