using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Stuff;

/// <summary>The sample game folder of stubs/, and the viewer hosted as the program hosts it.</summary>
static class Sample
{
    public const string Alpha = @"res\dx9\model\ship\alpha\alpha.red";

    public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleGame");

    public static List<StuffFileEntry> LoadAll()
    {
        return StuffFileEntry.LoadAll(new DirectoryInfo(Folder).GetFiles("*.stuff").OrderBy(f => f.Name).ToList());
    }

    public static ModelViewerControl ShowViewer(Form form)
    {
        var viewer = new ModelViewerControl { Dock = DockStyle.Fill };
        form.Controls.Add(viewer);
        form.Show();
        return viewer;
    }

    public static DrawCall[] Paint(ModelViewerControl viewer)
    {
        viewer.Refresh();
        return viewer.GraphicsDevice.Draws.ToArray();
    }

    /// <summary>The model's turn, from the world matrix applied to its first part.</summary>
    public static double Angle(DrawCall[] draws)
    {
        var world = (Matrix)draws[0].Parameters["World"];
        return Math.Atan2(world.M31, world.M11);
    }

    /// <summary>The camera's height over the model's centre, from the view matrix applied.</summary>
    public static double CameraHeight(DrawCall[] draws, float centreY)
    {
        var v = (Matrix)draws[0].Parameters["View"];
        return -(v.M41 * v.M21 + v.M42 * v.M22 + v.M43 * v.M23) - centreY;
    }
}
