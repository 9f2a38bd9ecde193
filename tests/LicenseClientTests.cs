/*
 * Each licence test points LicenseClient at a loopback Listener, sets the reply's status and body,
 * and checks the Message or success flag of the LicenseResult it gets back. Reply bodies are JSON
 * text assembled with Pair and Quoted from StringTable keys. The tests cover error-code mapping,
 * refusal of replies without a verified licence, network faults, and base64url decoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Activation;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The rules the licence jobs rest on, run through LicenseClient against a loopback listener.
    /// </summary>
    public class LicenseClientTests
    {
        private readonly LicenseClient client = new LicenseClient();

        private static string Pair(string key, string value)
        {
            // The value is inserted raw, so it must already be JSON. For example, Pair("a",
            // "true") gives "a":true, and string values must be passed through Quoted first.
            return "\"" + key + "\":" + value;
        }

        private static string Quoted(string value)
        {
            // Nothing is escaped, so only plain text without quotes or backslashes may be passed.
            return "\"" + value + "\"";
        }

        [Fact]
        public void ErrorCodesBecomeTheirMessagesAndOthersNameTheStatus()
        {
            // Dictionary.Add throws on a repeated key, so each error code must be distinct.
            var messages = new Dictionary<string, string>();
            messages.Add(StringTable.ReadText98(), StringTable.ReadText99());
            messages.Add(StringTable.ReadText100(), StringTable.ReadText101());
            messages.Add(StringTable.ReadText102(), StringTable.ReadText103());
            messages.Add(StringTable.ReadText104(), StringTable.ReadText105());
            messages.Add(StringTable.ReadText106(), StringTable.ReadText107());
            using (var server = new Listener())
            {
                server.StatusCode = 403;
                foreach (KeyValuePair<string, string> code in messages)
                {
                    server.Body = "{" + Pair(StringTable.ReadText97(), Quoted(code.Key)) + "}";
                    Assert.Equal(code.Value, client.ActivateLicense(server.Url, "key", "id", "device").Message);
                }
                // This is checked after the loop, so it shows where the last activation request
                // was sent.
                Assert.Equal("/" + StringTable.ReadText69(), server.LastPath);

                server.StatusCode = 500;
                server.Body = "{" + Pair(StringTable.ReadText97(), Quoted("unknown")) + "}";
                // An unrecognised code at status 500 gives a message with the status number
                // concatenated between two table texts.
                Assert.Equal(StringTable.ReadText108() + 500 + StringTable.ReadText109(), client.ActivateLicense(server.Url, "key", "id", "device").Message);

                server.StatusCode = 502;
                server.Body = "not json";
                // A body that is not JSON gives the same status-based message, here with 502.
                Assert.Equal(StringTable.ReadText108() + 502 + StringTable.ReadText109(), client.ActivateLicense(server.Url, "key", "id", "device").Message);
            }
        }

        [Fact]
        public void RepliesWithoutAVerifiedLicenceAreRefused()
        {
            string success = Pair(StringTable.ReadText80(), "true");
            string payload = Pair(StringTable.ReadText83(), Quoted("e30"));
            var replies = new Dictionary<string, string>();
            // Success false, even when a licence object is present, gives the same refusal as
            // success true with no licence object. A licence object holding a payload but no
            // Text84 member gives Text85.
            replies.Add("{" + Pair(StringTable.ReadText80(), "false") + "," + Pair(StringTable.ReadText81(), "{" + payload + "}") + "}", StringTable.ReadText82());
            replies.Add("{" + success + "}", StringTable.ReadText82());
            replies.Add("{" + success + "," + Pair(StringTable.ReadText81(), "{" + payload + "}") + "}", StringTable.ReadText85());
            using (var server = new Listener())
            {
                foreach (KeyValuePair<string, string> reply in replies)
                {
                    server.Body = reply.Key;
                    Assert.Equal(reply.Value, client.ActivateLicense(server.Url, "key", "id", "device").Message);
                }

                // The stand-in string table holds no key or hash name, so the signature check
                // throws and the reply is refused through the general failure message.
                server.Body = "{" + success + "," + Pair(StringTable.ReadText81(), "{" + payload + "," + Pair(StringTable.ReadText84(), Quoted("AAAA")) + "}") + "}";
                LicenseResult result = client.ActivateLicense(server.Url, "key", "id", "device");
                Assert.False(result.IsSuccess);
                // Only the prefix is asserted, because text may follow the general failure
                // message.
                Assert.StartsWith(StringTable.ReadText71(), result.Message);
            }
        }

        [Fact]
        public void NetworkFaultsGetEachCallsPrefixAndRegisterMachineItsFixedMessage()
        {
            // The port comes from Listener.FreePort, and no listener is started on it, so every
            // call meets a network fault.
            string url = "http://127.0.0.1:" + Listener.FreePort() + "/";
            Assert.StartsWith(StringTable.ReadText70(), client.ActivateLicense(url, "key", "id", "device").Message);
            Assert.StartsWith(StringTable.ReadText74(), client.RegisterDevice(url, "id", "device").Message);
            Assert.StartsWith(StringTable.ReadText77(), client.RefreshLicense(url, "id", "device").Message);
            // Equal rather than StartsWith means RegisterMachine's message has nothing appended.
            Assert.Equal(StringTable.ReadText32(), client.RegisterMachine(url, "id").Message);
        }

        [Fact]
        public void DecodeBase64UrlRestoresThePadding()
        {
            Assert.Equal(Encoding.ASCII.GetBytes("abc"), LicenseClient.DecodeBase64Url("YWJj"));
            // "-" and "_" map to "+" and "/", and a single "=" is appended, giving "+/8=" and the
            // bytes 0xfb 0xff.
            Assert.Equal(new byte[] { 0xfb, 0xff }, LicenseClient.DecodeBase64Url("-_8"));
            Assert.Equal(Encoding.ASCII.GetBytes("a"), LicenseClient.DecodeBase64Url("YQ"));
            // A length of 5 leaves a remainder of 1 modulo 4, which no padding can make valid, so
            // a FormatException is expected.
            Assert.Throws<FormatException>(delegate { LicenseClient.DecodeBase64Url("YWJjZ"); });
        }
    }
}
