/*
 * Defines the per-vertex layout and the per-part material record used by the mesh class. The
 * vertex struct reports its byte layout through IVertexType, and each mesh part pairs a triangle
 * range with texture names and colour values.
 */
namespace TriExporterNET.Engine
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    internal partial class EVEMesh
    {
        /// <summary>
        /// Static, so one generator is shared by every mesh; the clock-tick seed is cast to int,
        /// keeping only its low 32 bits.
        /// </summary>
        private static Random rnd = new Random((int) DateTime.Now.Ticks);

        /// <summary>
        /// Implementing IVertexType lets XNA read this layout from the VertexDeclaration property
        /// when the struct is used as vertex data.
        /// </summary>
        public struct MVPTNTB : IVertexType
        {
            public Vector3 Position;
            public Vector3 Normal;
            public Vector3 Tangent;
            public Vector3 Binormal;
            public Vector2 TexCoord;
            public MVPTNTB(Vector3 p, Vector3 n, Vector3 tg, Vector3 bn, Vector2 t)
            {
                this.Position = p;
                this.TexCoord = t;
                this.Normal = n;
                this.Tangent = tg;
                this.Binormal = bn;
            }

            /// <summary>
            /// Each read builds a new declaration object.
            /// </summary>
            public VertexDeclaration VertexDeclaration
            {
                get
                {
                    // Offsets are the fields' byte positions as declared: three-float vectors take
                    // 12 bytes, giving 0, 12, 24, 36, then TexCoord at 48, so
                    // a vertex is 56 bytes. Reordering or retyping a field means changing these
                    // offsets.
                    return new VertexDeclaration(new VertexElement[] { new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0), new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0), new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0), new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0), new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0) });
                }
            }
        }

        /// <summary>
        /// Holds a triangle range, given by TriangleFirst and TriangleCount, plus the texture names
        /// and colours used for that range.
        /// </summary>
        public class EVEMeshPart
        {
            public int TriangleCount;
            public int TriangleFirst;
            public string DiffuseMap;
            public string GlowNormalSpecularMap;
            public string Pgs;
            public string MaskMap;
            /// <summary>
            /// Each part gets its own four-float array, so changing one part's colour leaves the
            /// others unchanged.
            /// </summary>
            public float[] MaskDiffuseColor = new float[] { 0.5f, 0.5f, 0.5f, 1f };
            public float[] MaterialDiffuseColor = new float[] { 0.5f, 0.5f, 0.5f, 1f };
            public bool IsTransparent;
            /// <summary>
            /// Defaults to zero in the first three components with 1 in the last.
            /// </summary>
            public float[] GlowColor = new float[] { 0f, 0f, 0f, 1f };
        }
    }
}
