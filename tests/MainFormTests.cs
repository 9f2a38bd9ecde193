/*
 * Drives MainForm end to end. Open writes a temporary settings file with the given ServerUrl,
 * loads it through Program.LoadSettings, deletes the file and shows the form. The tests press
 * buttons with PerformClick, then check the path the loopback Listener last received and the
 * status label. The technician test instead looks for a new process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// One test a job, each through the main window as Program builds it from a settings file.
    /// </summary>
    public class MainFormTests
    {
        private static MainForm Open(string serverUrl)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "{ \"ServerUrl\": \"" + serverUrl + "\" }");
            var form = new MainForm(Program.LoadSettings(path));
            // The file is gone right after loading, so LoadSettings must have read everything it
            // needs by then.
            File.Delete(path);
            // The form must be shown first, because PerformClick raises Click only when the button
            // can be selected, and a hidden control cannot be.
            form.Show();
            return form;
        }

        [Fact]
        public void LicenceButtonsShowTheServersRefusal()
        {
            // The keys are distinct delegate instances, and each check stands alone, so the
            // enumeration order does not matter.
            var buttonPaths = new Dictionary<Func<MainForm, Button>, string>();
            buttonPaths.Add(delegate(MainForm form) { return form.ActivateButton; }, StringTable.ReadText69());
            buttonPaths.Add(delegate(MainForm form) { return form.RegisterDeviceButton; }, StringTable.ReadText73());
            buttonPaths.Add(delegate(MainForm form) { return form.RefreshButton; }, StringTable.ReadText76());
            buttonPaths.Add(delegate(MainForm form) { return form.RegisterMachineButton; }, StringTable.ReadText79());
            using (var server = new Listener())
            using (MainForm form = Open(server.Url))
            {
                server.StatusCode = 403;
                // One 403 body serves all four buttons, so each one must map Text98 to Text99.
                server.Body = "{\"" + StringTable.ReadText97() + "\":\"" + StringTable.ReadText98() + "\"}";
                foreach (KeyValuePair<Func<MainForm, Button>, string> buttonPath in buttonPaths)
                {
                    // Clearing the label stops text left by the previous button from satisfying
                    // the assertion.
                    form.StatusLabel.Text = "";
                    buttonPath.Key(form).PerformClick();
                    Assert.Equal("/" + buttonPath.Value, server.LastPath);
                    Assert.Equal(StringTable.ReadText99(), form.StatusLabel.Text);
                }
            }
        }

        [Fact]
        public void CheckForUpdatesAsksTheServerAndStaysQuietWithoutAnUpdate()
        {
            using (var server = new Listener())
            using (MainForm form = Open(server.Url))
            {
                server.Body = "{\"" + StringTable.ReadText116() + "\":null}";
                form.UpdateButton.PerformClick();
                // Only the request path is asserted.
                Assert.Equal("/" + StringTable.ReadText114(), server.LastPath);
            }
        }

        [Fact]
        public void StartTechnicianToolStartsTheToolBesideTheProgram()
        {
            // Beside the program means beside the test host here, so the stand-in stays there only
            // for this test.
            string toolPath = Path.Combine(Application.StartupPath, StringTable.ReadText144());
            // The tool is copied with overwrite, so a copy left by an earlier run does not make
            // this fail.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TechnicianTool.exe"), toolPath, true);
            try
            {
                // Process ids are taken before the click, so only a process that appears
                // afterwards can match.
                int[] before = Process.GetProcesses().Select(delegate(Process process) { return process.Id; }).ToArray();
                // Port 1 serves only to give the settings a URL, since this button makes no server
                // call.
                using (MainForm form = Open("http://127.0.0.1:1/"))
                {
                    form.TechnicianButton.PerformClick();
                }

                // Under Mono the tool runs as a mono process, so it is found by its command line
                // once the new process has loaded it.
                Process started = null;
                // It polls every 100 ms for at most 50 rounds, about five seconds, and stops as
                // soon as a match is found.
                for (int wait = 0; started == null && wait < 50; wait++)
                {
                    Thread.Sleep(100);
                    started = Process.GetProcesses().FirstOrDefault(delegate(Process process)
                    {
                        // The /proc cmdline file exists only on systems that provide /proc, and a
                        // match must name the copied tool's path.
                        string commandLine = "/proc/" + process.Id + "/cmdline";
                        return !before.Contains(process.Id) && File.Exists(commandLine) && File.ReadAllText(commandLine).Contains(toolPath);
                    });
                }
                Assert.NotNull(started);
                // The tool is killed so it does not outlive the test.
                started.Kill();
            }
            finally
            {
                // This runs in finally, so the copied tool is removed even when an assertion
                // fails.
                File.Delete(toolPath);
            }
        }
    }
}
