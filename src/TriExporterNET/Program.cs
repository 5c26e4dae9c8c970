using System;
using System.Windows.Forms;
using Stuff;

namespace TriExporterNET
{
    static class Program
    {
        /// <summary>
        /// Opens the game folder given as the first argument, or asks for one.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            string path = args.Length > 0 ? args[0] : null;
            if (path == null)
            {
                using (var dialog = new FolderBrowserDialog { Description = "Game folder with the .stuff files" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    path = dialog.SelectedPath;
                }
            }
            StuffFileEntry.stuffPath = path;
            Application.Run(new MainForm());
        }
    }
}
