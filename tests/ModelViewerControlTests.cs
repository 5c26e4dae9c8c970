/*
 * Exercises the viewer's painting and keyboard handling through the Sample helpers. Press calls
 * the key handler directly, and each Paint returns the draw calls recorded by the stub graphics
 * device.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using TriExporterNET.Engine;
using Xunit;

public class ModelViewerControlTests
{
    static void Press(Microsoft.Windows.Forms.Xna.ModelViewerControl viewer, Keys key)
    {
        // The handler is called directly rather than by sending a key message to the control.
        viewer.KeyDown1(viewer, new KeyEventArgs(key));
    }

    [Fact]
    public void PaintDrawsOpaquePartsThenTransparentOnesAndTheFps()
    {
        using (var form = new Form())
        {
            var viewer = Sample.ShowViewer(form);
            viewer.Model = new EVEMesh(viewer.GraphicsDevice, Sample.Alpha, Sample.LoadAll());

            var draws = Sample.Paint(viewer);
            Assert.Equal(new[] { 0, 12 }, draws.Select(d => d.StartIndex));
            Assert.Equal(new[] { 4, 2 }, draws.Select(d => d.PrimitiveCount));
            Assert.All(draws, d => Assert.Same(BlendState.Opaque, d.BlendState));
            // The two parts are drawn with different techniques: the hull with technique 1 and the
            // second part with 0.
            Assert.Equal(new[] { 1, 0 }, draws.Select(d => d.Technique.Index));
            Assert.Equal(2, viewer.GraphicsDevice.Texts.Count(t => t.StartsWith("fps: ")));

            // Marking the hull transparent moves it after the opaque part and draws it with alpha
            // blending at 0.9.
            viewer.Model.meshParts[0].IsTransparent = true;
            draws = Sample.Paint(viewer);
            Assert.Equal(new[] { 12, 0 }, draws.Select(d => d.StartIndex));
            Assert.Equal(new[] { BlendState.Opaque, BlendState.AlphaBlend }, draws.Select(d => d.BlendState));
            Assert.Equal(0.9f, draws[1].Parameters["Alpha"]);
        }
    }

    [Fact]
    public void SpacePausesTheTurningAndLeftRightTurnOnlyWhilePaused()
    {
        using (var form = new Form())
        {
            var viewer = Sample.ShowViewer(form);
            viewer.Model = new EVEMesh(viewer.GraphicsDevice, Sample.Alpha, Sample.LoadAll());
            var turning = Sample.Angle(Sample.Paint(viewer));

            // Left before the pause has no effect, so the angle only grows by the little time that
            // passes before Space.
            Press(viewer, Keys.Left);
            Press(viewer, Keys.Space);
            var paused = Sample.Angle(Sample.Paint(viewer));
            Assert.InRange(paused - turning, 0, 0.1);
            Thread.Sleep(100);
            // While paused, the angle stays the same to four places after a 100 ms sleep.
            Assert.Equal(paused, Sample.Angle(Sample.Paint(viewer)), 4);

            Press(viewer, Keys.Left);
            // Each Left adds 0.15 radians while paused. Two Rights then take +0.15 down to -0.15.
            Assert.Equal(paused + 0.15, Sample.Angle(Sample.Paint(viewer)), 4);
            Press(viewer, Keys.Right);
            Press(viewer, Keys.Right);
            Assert.Equal(paused - 0.15, Sample.Angle(Sample.Paint(viewer)), 4);

            Press(viewer, Keys.Space);
            var resumed = Sample.Angle(Sample.Paint(viewer));
            Thread.Sleep(100);
            // After Space again, turning resumes and the angle keeps growing.
            Assert.True(Sample.Angle(Sample.Paint(viewer)) > resumed);
        }
    }

    [Fact]
    public void UpAndDownZoomByOnePercentOfTheRadiusUntilANewModel()
    {
        using (var form = new Form())
        {
            var viewer = Sample.ShowViewer(form);
            var entries = Sample.LoadAll();
            viewer.Model = new EVEMesh(viewer.GraphicsDevice, Sample.Alpha, entries);
            // The camera height over the centre's Y of 1 is 10, the sample's bounding radius.
            Assert.Equal(10, Sample.CameraHeight(Sample.Paint(viewer), 1), 3);

            Press(viewer, Keys.Up);
            // Up moves in by 1% of the radius, 10 − 0.1 = 9.9. The two Downs then give 9.9 + 0.2 =
            // 10.1.
            Assert.Equal(9.9, Sample.CameraHeight(Sample.Paint(viewer), 1), 3);
            Press(viewer, Keys.Down);
            Press(viewer, Keys.Down);
            Assert.Equal(10.1, Sample.CameraHeight(Sample.Paint(viewer), 1), 3);

            // Assigning a model, even an identical one, resets the zoom to the radius.
            viewer.Model = new EVEMesh(viewer.GraphicsDevice, Sample.Alpha, entries);
            Assert.Equal(10, Sample.CameraHeight(Sample.Paint(viewer), 1), 3);
        }
    }
}
