// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Content), which no registry serves for
// net48. Compiled content is not read: an asset is opened, then given back as an empty Effect,
// Model or SpriteFont.
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        public IServiceProvider ServiceProvider { get; private set; }

        public ContentManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected virtual Stream OpenStream(string assetName)
        {
            return File.OpenRead(assetName + ".xnb");
        }

        public virtual T Load<T>(string assetName)
        {
            using (var stream = OpenStream(assetName))
            {
                if (typeof(T) != typeof(Effect))
                {
                    return (T)Activator.CreateInstance(typeof(T), true);
                }
                var code = new MemoryStream();
                stream.CopyTo(code);
                var service = (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                return (T)(object)new Effect(service.GraphicsDevice, code.ToArray());
            }
        }
    }
}
