/*
 * Builds a window whose three text fields, six buttons and status label are stacked top-down in
 * one FlowLayoutPanel, in the order they are added. Each licence button reads the fields' current
 * text at click time, passes it with the settings' ServerUrl to one shared LicenseClient, and
 * writes the returned result's Message to the status label. The update button hands the URL and
 * the form itself to the UpdateChecker. The technician button launches the tool only when
 * EnsureInstalled returns true.
 */
using System;
using System.Windows.Forms;
using Activation;

namespace App
{
    /// <summary>
    /// The main window: one button a job, every call made against the settings' ServerUrl, and a
    /// status line for the licence result.
    /// </summary>
    internal sealed class MainForm : Form
    {
        private readonly LicenseClient licenseClient = new LicenseClient();
        private readonly UpdateChecker updateChecker = new UpdateChecker();
        /// <summary>
        /// The boxes are read only inside the click handlers, so whatever they hold at click time
        /// is what gets sent.
        /// </summary>
        internal readonly TextBox LicenseKeyBox = new TextBox();
        internal readonly TextBox LicenseIdBox = new TextBox();
        internal readonly TextBox DeviceIdBox = new TextBox();
        internal readonly Label StatusLabel = new Label();
        /// <summary>
        /// Each button field is set once in the constructor from the Button that AddButton returns.
        /// </summary>
        internal readonly Button ActivateButton;
        internal readonly Button RegisterDeviceButton;
        internal readonly Button RegisterMachineButton;
        internal readonly Button RefreshButton;
        internal readonly Button UpdateButton;
        internal readonly Button TechnicianButton;
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel();

        public MainForm(ClientSettings settings)
        {
            Text = "App";
            Width = 420;
            Height = 420;
            panel.Dock = DockStyle.Fill;
            panel.FlowDirection = FlowDirection.TopDown;
            Controls.Add(panel);
            AddField("Licence key", LicenseKeyBox);
            AddField("Licence id", LicenseIdBox);
            AddField("Device id", DeviceIdBox);
            // The handler captures the settings object and reads ServerUrl again on every click.
            ActivateButton = AddButton("Activate", delegate
            {
                ShowResult(licenseClient.ActivateLicense(settings.ServerUrl, LicenseKeyBox.Text, LicenseIdBox.Text, DeviceIdBox.Text));
            });
            RegisterDeviceButton = AddButton("Register device", delegate
            {
                ShowResult(licenseClient.RegisterDevice(settings.ServerUrl, LicenseIdBox.Text, DeviceIdBox.Text));
            });
            RegisterMachineButton = AddButton("Register machine", delegate
            {
                // Only the licence id is sent here; the device id box is ignored.
                ShowResult(licenseClient.RegisterMachine(settings.ServerUrl, LicenseIdBox.Text));
            });
            RefreshButton = AddButton("Refresh", delegate
            {
                ShowResult(licenseClient.RefreshLicense(settings.ServerUrl, LicenseIdBox.Text, DeviceIdBox.Text));
            });
            UpdateButton = AddButton("Check for updates", delegate
            {
                // The status label is not touched by this button.
                updateChecker.CheckForUpdate(settings.ServerUrl, this);
            });
            TechnicianButton = AddButton("Start technician tool", delegate
            {
                // When EnsureInstalled returns false, nothing is launched and the status label
                // keeps its old text.
                if (TechnicianLauncher.EnsureInstalled())
                {
                    TechnicianLauncher.LaunchTechnician();
                }
            });
            StatusLabel.AutoSize = true;
            // A height of 0 leaves the height unlimited, so the auto-sized label wraps at 380
            // pixels and grows downward.
            StatusLabel.MaximumSize = new System.Drawing.Size(380, 0);
            // It is added last, so it sits below all the buttons.
            panel.Controls.Add(StatusLabel);
        }

        private void AddField(string caption, TextBox box)
        {
            var label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            box.Width = 360;
            panel.Controls.Add(label);
            panel.Controls.Add(box);
        }

        private Button AddButton(string caption, EventHandler onClick)
        {
            var button = new Button();
            button.Text = caption;
            button.Width = 200;
            // The caller's handler is attached before the button joins the panel, so the button
            // never appears without it.
            button.Click += onClick;
            panel.Controls.Add(button);
            return button;
        }

        private void ShowResult(LicenseResult result)
        {
            // Only Message is shown, so a success and a refusal look alike apart from their text.
            StatusLabel.Text = result.Message;
        }
    }
}
