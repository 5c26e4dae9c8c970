/*
 * Drives the main form against the sample folder and checks that choosing the ship in the list
 * draws its two parts in the viewer.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Xna;
using Stuff;
using TriExporterNET;
using Xunit;

public class MainFormTests
{
    [Fact]
    public void ChoosingAShipInTheListShowsItInTheViewer()
    {
        // The static path must be set before the form is created so that it finds the sample
        // archives.
        StuffFileEntry.stuffPath = Sample.Folder;
        using (var form = new MainForm())
        {
            form.Show();
            var list = form.Controls.OfType<ListBox>().Single();
            var viewer = form.Controls.OfType<ModelViewerControl>().Single();
            Assert.Equal(11, list.Items.Count);

            list.SelectedItem = list.Items.Cast<StuffFileEntry>().Single(e => e.FullName == Sample.Alpha);
            Assert.Equal(new[] { 0, 12 }, Sample.Paint(viewer).Select(d => d.StartIndex));

            var shown = viewer.Model;
            // Entries are sorted by name, so index 0 is the readme. Choosing it leaves the shown
            // model in place.
            list.SelectedIndex = 0;
            Assert.Same(shown, viewer.Model);
        }
    }
}
