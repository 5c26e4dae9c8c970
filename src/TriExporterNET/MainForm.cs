using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Xna;
using Stuff;
using TriExporterNET.Engine;

namespace TriExporterNET
{
    /// <summary>
    /// Lists every entry of the game folder's archives; choosing a .red entry shows its model.
    /// </summary>
    class MainForm : Form
    {
        private readonly ProgressBar progress = new ProgressBar { Dock = DockStyle.Top, Step = 1 };
        private readonly ListBox list = new ListBox { Dock = DockStyle.Left, Width = 400 };
        private readonly ModelViewerControl viewer = new ModelViewerControl { Dock = DockStyle.Fill };
        private List<StuffFileEntry> entries;

        public MainForm()
        {
            Text = "Model Viewer";
            Width = 1200;
            Height = 800;
            Controls.Add(viewer);
            Controls.Add(list);
            Controls.Add(progress);
            list.SelectedIndexChanged += ShowModel;
            // Arrows go to the viewer's keys rather than moving the focus.
            viewer.PreviewKeyDown += (sender, e) => e.IsInputKey = true;
            viewer.KeyDown += viewer.KeyDown1;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var files = new DirectoryInfo(StuffFileEntry.stuffPath).GetFiles("*.stuff").ToList();
            progress.Maximum = files.Count;
            EventHandler step = (sender, args) => progress.PerformStep();
            StuffFileEntry.Loading += step;
            entries = StuffFileEntry.LoadAll(files);
            StuffFileEntry.Loading -= step;
            list.Items.AddRange(entries.ToArray());
        }

        private void ShowModel(object sender, EventArgs e)
        {
            var entry = (StuffFileEntry)list.SelectedItem;
            if (entry != null && entry.Extension == ".red")
            {
                viewer.Model = new EVEMesh(viewer.GraphicsDevice, entry.FullName, entries);
            }
        }
    }
}
