using Microsoft.Xna.Framework.Graphics;

namespace TriExporterNET
{
    /// <summary>The plain effect, built from its compiled code.</summary>
    class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device)
            : base(device, (byte[])Microsoft.Windows.Forms.Xna.Properties.Resources.ResourceManager.GetObject("BasicEffect"))
        {
        }
    }
}
