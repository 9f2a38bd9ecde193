/*
 * Holds an on/off flag and three connection strings, each filled from the string table when an
 * instance is created.
 */
using System.Management;
using System.Net.NetworkInformation;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Security.Cryptography;
using App;

namespace Activation
{
    internal sealed class ClientSettings
    {
        public bool IsEnabled;
        public string ServerUrl = StringTable.ReadText32();
        public string ApiKey = StringTable.ReadText32();
        public string Endpoint = StringTable.ReadText157();
    }
}
