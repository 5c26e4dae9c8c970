using System.Resources;

namespace Microsoft.Windows.Forms.Xna.Properties
{
    /// <summary>The compiled content and effect code embedded from Resources.resx.</summary>
    internal static class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager(typeof(Resources));
    }
}
