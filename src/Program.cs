using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Activation;

namespace App
{
    /// <summary>
    /// Loads the settings file that ships beside the program and runs the main window.
    /// </summary>
    internal static class Program
    {
        internal const string SettingsFile = "settings.json";

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(LoadSettings(Path.Combine(Application.StartupPath, SettingsFile))));
        }

        internal static ClientSettings LoadSettings(string path)
        {
            return new JavaScriptSerializer().Deserialize<ClientSettings>(File.ReadAllText(path));
        }
    }
}
