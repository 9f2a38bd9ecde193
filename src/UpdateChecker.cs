/*
 * Asks the server for an update manifest and verifies it with the same RSA check used for license
 * replies. If the manifest names a newer version and the user agrees, it downloads the package
 * over HTTPS, checks its SHA-256 hash, hands off to a generated script and exits. CheckForUpdate
 * returns true when the program may continue: no update was offered, or the manifest failed a
 * check. It returns false when the user declined, an error box was shown, or the application is
 * exiting. Every exception is caught and shown in a message box.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using App;

namespace Activation
{
    internal sealed class UpdateChecker
    {
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        // Signed, SHA-256-pinned update flow.
        public bool CheckForUpdate(string serverUrl, IWin32Window owner)
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    // The request body is an empty dictionary, so the endpoint alone tells the
                    // server what is wanted.
                    HttpResult response = SecureTransport.PostEncrypted(serverUrl, StringTable.ReadText114(), new Dictionary<string, object>());
                    if (response.StatusCode != 200)
                    {
                        throw new InvalidOperationException(StringTable.ReadText115());
                    }
                    var root = serializer.DeserializeObject(response.Body) as Dictionary<string, object>;
                    // If the update key is missing, the root indexer throws and the generic error
                    // box is shown. A null value there means no update, and the method returns
                    // true.
                    var update = root == null ? null : root[StringTable.ReadText116()] as Dictionary<string, object>;
                    if (update == null) return true;

                    string payload = Convert.ToString(update[StringTable.ReadText83()]);
                    string signature = Convert.ToString(update[StringTable.ReadText84()]);
                    // A manifest whose signature fails is ignored rather than reported: the user
                    // sees nothing and the program continues.
                    if (!LicenseClient.VerifySignature(payload, signature)) return true;

                    var manifest = serializer.DeserializeObject(Encoding.UTF8.GetString(LicenseClient.DecodeBase64Url(payload))) as Dictionary<string, object>;
                    if (manifest == null || Convert.ToString(manifest[StringTable.ReadText87()]) != StringTable.ReadText88()) return true;

                    Version latest;
                    Version current = typeof(UpdateChecker).Assembly.GetName().Version;
                    if (!Version.TryParse(Convert.ToString(manifest[StringTable.ReadText117()]), out latest) || latest <= current) return true;

                    if (MessageBox.Show(owner, StringTable.ReadText118() + latest + StringTable.ReadText119(), StringTable.ReadText120(),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information) != DialogResult.Yes)
                    {
                        return false;
                    }

                    string url = Convert.ToString(manifest[StringTable.ReadText121()]);
                    string expectedHash = Convert.ToString(manifest[StringTable.ReadText122()]).ToLowerInvariant();
                    Uri downloadUri;
                    // The URL must be absolute https and the hash must be 64 characters, the
                    // length of a hex SHA-256 digest; otherwise nothing is downloaded.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out downloadUri) || downloadUri.Scheme != Uri.UriSchemeHttps || expectedHash.Length != 64)
                    {
                        throw new InvalidOperationException(StringTable.ReadText123());
                    }

                    string updateDir = Path.Combine(Application.StartupPath, StringTable.ReadText124());
                    Directory.CreateDirectory(updateDir);
                    // A new Guid in each file name keeps a download from colliding with earlier
                    // files left in the folder.
                    string downloadPath = Path.Combine(updateDir, StringTable.ReadText125() + Guid.NewGuid().ToString(StringTable.ReadText126()) + StringTable.ReadText127());
                    client.DownloadFile(downloadUri, downloadPath);

                    using (var sha256 = SHA256.Create())
                    using (var stream = File.OpenRead(downloadPath))
                    {
                        // The comparison ignores case, so the manifest may give the digest in
                        // upper- or lower-case hex.
                        if (!string.Equals(BitConverter.ToString(sha256.ComputeHash(stream)).Replace(StringTable.ReadText46(), StringTable.ReadText32()), expectedHash, StringComparison.OrdinalIgnoreCase))
                        {
                            // The stream is closed first because an open read handle would stop
                            // File.Delete from removing the file on Windows.
                            stream.Dispose();
                            File.Delete(downloadPath);
                            throw new InvalidOperationException(StringTable.ReadText128());
                        }
                    }

                    StartUpdateHelper(downloadPath, updateDir);
                    // The helper receives this process id, so the process exits right after
                    // starting it. Returning false tells the caller not to continue.
                    Application.Exit();
                    return false;
                }
            }
            catch (System.Net.WebException webError)
            {
                MessageBox.Show(owner, StringTable.ReadText129() + webError.Message + StringTable.ReadText17(), StringTable.ReadText130(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            catch (Exception error)
            {
                MessageBox.Show(owner, StringTable.ReadText131() + error.Message + StringTable.ReadText17(), StringTable.ReadText130(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Builds a script from string-table fragments mixed with the process id, the downloaded
        /// file path, the current executable path and a second path beside it, then runs the script
        /// through the shell.
        /// </summary>
        private static void StartUpdateHelper(string downloadPath, string updateDir)
        {
            string scriptPath = Path.Combine(updateDir, StringTable.ReadText132());
            string exePath = Application.ExecutablePath;
            string otherPath = Path.Combine(Application.StartupPath, StringTable.ReadText133());
            int processId = Process.GetCurrentProcess().Id;
            string script =
                StringTable.ReadText134() + processId + StringTable.ReadText135() + processId + StringTable.ReadText136() +
                otherPath + StringTable.ReadText137() + downloadPath + StringTable.ReadText138() + otherPath + StringTable.ReadText139() + exePath + StringTable.ReadText140() + otherPath +
                StringTable.ReadText141() + exePath + StringTable.ReadText142() + otherPath + StringTable.ReadText143();
            // The console reads the script in the OEM code page, so the paths are written in it.
            File.WriteAllText(scriptPath, script, Encoding.GetEncoding(System.Globalization.CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
            var startInfo = new ProcessStartInfo();
            startInfo.FileName = scriptPath;
            startInfo.WorkingDirectory = updateDir;
            // UseShellExecute lets Windows pick the program that runs the script by its file type,
            // since the script is not itself an executable.
            startInfo.UseShellExecute = true;
            Process.Start(startInfo);
        }
    }
}
