using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;
using Stuff;

namespace TriExporterNET.Engine
{
    partial class EVEMesh
    {
        GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Point around which the model is rotated
        /// </summary>
        public Vector3 modelCenter;

        /// <summary>
        /// Bounding sphere of the model, for drawing the boundaries
        /// </summary>
        public float modelRadius;

        /// <summary>
        /// Static, so one environment cube texture is shared by every mesh instance; replacing it
        /// affects all meshes.
        /// </summary>
        public static TextureCube cube;

        BasicEffect effect;
        public VertexBuffer vertexBuffer;
        /// <summary>
        /// Count of vertices held in vertexBuffer.
        /// </summary>
        public int VertexCount;

        public IndexBuffer IndexBuffer;
    }
}
