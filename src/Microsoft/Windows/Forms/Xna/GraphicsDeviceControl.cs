using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Windows.Forms.Xna
{
    /// <summary>
    /// A control that draws with an XNA GraphicsDevice: the device is created with the control and
    /// offered through Services; each paint fits the viewport to the control, clears and calls Draw.
    /// </summary>
    abstract class GraphicsDeviceControl : Control, IGraphicsDeviceService
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        public ServiceContainer Services { get; private set; }

        protected override void OnCreateControl()
        {
            GraphicsDevice = new GraphicsDevice();
            Services = new ServiceContainer();
            Services.AddService(typeof(IGraphicsDeviceService), this);
            Initialize();
            base.OnCreateControl();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            GraphicsDevice.Viewport = new Viewport(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsDevice.Clear(Color.Black);
            Draw();
        }

        // Mono's message loop leaves timers and input waiting while a paint is queued, so a repaint
        // asked for from Application.Idle is drawn at once instead of being queued.
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            Update();
        }

        // The device paints the whole control, so no background is painted under it.
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected abstract void Initialize();

        protected abstract void Draw();
    }
}
