/*
 * Checks that a companion executable sits beside the running program, starts it when no process
 * with its file name is running, and places a desktop shortcut. EnsureInstalled shows a message
 * box and returns false when the file is missing; otherwise it attempts the shortcut and returns
 * true. LaunchTechnician builds the same path, so it relies on the file that EnsureInstalled looks
 * for.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using App;

namespace Activation
{
    internal static class TechnicianLauncher
    {
        private const string TechnicianExecutable = "usbredirector-technician.exe";

        public static bool EnsureInstalled()
        {
            string startupDir = Application.StartupPath;
            string technicianPath = Path.Combine(startupDir, StringTable.ReadText144());
            if (!File.Exists(technicianPath))
            {
                MessageBox.Show(StringTable.ReadText145(), StringTable.ReadText146(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // Shortcut failures are swallowed, so a missing or failing shell COM object never
            // makes EnsureInstalled return false.
            try { CreateDesktopShortcut(); } catch { }
            return true;
        }

        public static bool LaunchTechnician()
        {
            string startupDir = Application.StartupPath;
            string technicianPath = Path.Combine(startupDir, StringTable.ReadText144());
            try
            {
                // The lookup is by process name without extension. Any running process with that
                // name, even one started from another folder, skips the launch, and the method
                // still returns true.
                if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(StringTable.ReadText144())).Length == 0)
                {
                    var startInfo = new ProcessStartInfo();
                    startInfo.FileName = technicianPath;
                    // The working directory is the program folder, so relative paths used by the
                    // started process resolve there.
                    startInfo.WorkingDirectory = startupDir;
                    Process.Start(startInfo);
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(StringTable.ReadText147() + error.Message, StringTable.ReadText148(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        // Creates the desktop shortcut through COM late binding.
        private static void CreateDesktopShortcut()
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string shortcutPath = Path.Combine(desktopDir, StringTable.ReadText149());

            // GetTypeFromProgID returns null when the ProgID is not registered; in that case no
            // shortcut is made and nothing is reported.
            Type shellType = Type.GetTypeFromProgID(StringTable.ReadText150());
            if (shellType == null) return;

            object shell = Activator.CreateInstance(shellType);
            // The shell object's method returns a shortcut object for the path. The three property
            // sets all come before the final argument-free method call, so their values are in
            // place when it runs.
            object shortcut = shell.GetType().InvokeMember(
                StringTable.ReadText151(), System.Reflection.BindingFlags.InvokeMethod, null, shell, new object[] { shortcutPath });

            shortcut.GetType().InvokeMember(
                StringTable.ReadText152(), System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { Application.ExecutablePath });
            shortcut.GetType().InvokeMember(
                StringTable.ReadText153(), System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { Application.StartupPath });
            // This property gets the executable path with a string-table suffix appended.
            shortcut.GetType().InvokeMember(
                StringTable.ReadText154(), System.Reflection.BindingFlags.SetProperty, null, shortcut, new object[] { Application.ExecutablePath + StringTable.ReadText155() });
            shortcut.GetType().InvokeMember(
                StringTable.ReadText156(), System.Reflection.BindingFlags.InvokeMethod, null, shortcut, null);
        }
    }
}
