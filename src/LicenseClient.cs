/*
 * Talks to a license server for four operations. Each one builds a small dictionary request, sends
 * it encrypted through SecureTransport.PostEncrypted, and turns the reply into a LicenseResult. A
 * 200 reply goes to ParseLicenseResponse, which checks a success flag, verifies an RSA signature
 * over a base64url payload, and then checks the decoded claims for type, id and expiry before it
 * builds a success result. Any other status goes to DescribeError, which maps a server error code
 * to a message. Exceptions are caught and returned as failures, so callers only need to check
 * IsSuccess.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using App;

namespace Activation
{
    internal sealed class LicenseClient
    {
        internal const string PublicKeyXml = "<RSAKeyValue><Modulus>vkdxeN9kuXd4uXADkl+LXxCihF8lyeS0ab5xJeSe3rwhdYOgOKH3Zk6kIUyk6NUzK13vI3i31hBsiHAqIMA5H8K70EuOuLWr0yF8HZs7PLYZqt39zlSb7gKfvqqQa4KprpIsPoi74N5U697Yb8xP68u2klyYq1ugUZvL5tglzSgxvL1QJ7/v9t67yUyYUeqB3mVcFXpPuRz9pEaWvRZ2jFQoe1NXUnfQXOacbBzphcovImpB7KAHW49AE0baT17BhMin0nK84BZbUZYbRRPuCTci60ucReIXL3xMFuUTXryQciiBVHwkx6sCZrFw4rNlK4Vc/8hhpL54896vwuejIpKp855L1xmWPSU18C/TiAGb2WxxYqrc4t5GHGDAgmk0y0eJclyPVAYjPyl0elG1KS4GXtUlYVONE8Asp4eL7JtcQM6AB0yxzLuGF15/ka5Yl6tOy8R1wXdVWK5LxmPfvVXI1ocx5OoMkXVMzT7yvfVlyCai5JWuOTEHTGlVNfcl</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private const string ProductId = "usb-redirector-auto-connect";
        /// <summary>
        /// ParseLicenseResponse and DescribeError share this one serializer. DeserializeObject
        /// returns JSON objects as Dictionary&lt;string, object&gt;, which is why every result is
        /// cast with as and checked for null.
        /// </summary>
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        /// <summary>
        /// Sends the license key, license id and device id. A success is tied to licenseId because
        /// ParseLicenseResponse rejects claims whose id differs from it.
        /// </summary>
        public LicenseResult ActivateLicense(string serverUrl, string licenseKey, string licenseId, string deviceId)
        {
            try
            {
                var request = new Dictionary<string, object>();
                request.Add(StringTable.ReadText66(), licenseKey);
                request.Add(StringTable.ReadText67(), licenseId);
                request.Add(StringTable.ReadText68(), deviceId);

                HttpResult response = SecureTransport.PostEncrypted(serverUrl, StringTable.ReadText69(), request);

                if (response.StatusCode == 200)
                {
                    return ParseLicenseResponse(response.Body, licenseId);
                }

                return LicenseResult.Failure(DescribeError(response));
            }
            catch (System.Net.WebException webError)
            {
                // The WebException message is added to a fixed prefix, so the caller gets a single
                // display string for a network failure.
                return LicenseResult.Failure(StringTable.ReadText70() + webError.Message);
            }
            catch (System.Exception error)
            {
                // This also catches exceptions thrown inside ParseLicenseResponse. For example,
                // its unguarded claim indexers throw KeyNotFoundException when a required claim
                // key is absent.
                return LicenseResult.Failure(StringTable.ReadText71() + error.Message);
            }
        }

        /// <summary>
        /// Same shape as ActivateLicense, but it sends no license key, adds the current Windows
        /// user name, and uses a different endpoint.
        /// </summary>
        public LicenseResult RegisterDevice(string serverUrl, string licenseId, string deviceId)
        {
            try
            {
                var request = new Dictionary<string, object>();
                request.Add(StringTable.ReadText67(), licenseId);
                request.Add(StringTable.ReadText68(), deviceId);
                request.Add(StringTable.ReadText72(), Environment.UserName);

                HttpResult response = SecureTransport.PostEncrypted(serverUrl, StringTable.ReadText73(), request);

                if (response.StatusCode == 200)
                {
                    return ParseLicenseResponse(response.Body, licenseId);
                }

                return LicenseResult.Failure(DescribeError(response));
            }
            catch (System.Net.WebException webError)
            {
                return LicenseResult.Failure(StringTable.ReadText74() + webError.Message);
            }
            catch (System.Exception error)
            {
                return LicenseResult.Failure(StringTable.ReadText75() + error.Message);
            }
        }

        /// <summary>
        /// Builds the same request as RegisterDevice; only the endpoint and the error prefixes
        /// differ.
        /// </summary>
        public LicenseResult RefreshLicense(string serverUrl, string licenseId, string deviceId)
        {
            try
            {
                var request = new Dictionary<string, object>();
                request.Add(StringTable.ReadText67(), licenseId);
                request.Add(StringTable.ReadText68(), deviceId);
                request.Add(StringTable.ReadText72(), Environment.UserName);

                HttpResult response = SecureTransport.PostEncrypted(serverUrl, StringTable.ReadText76(), request);

                if (response.StatusCode == 200)
                {
                    return ParseLicenseResponse(response.Body, licenseId);
                }

                return LicenseResult.Failure(DescribeError(response));
            }
            catch (System.Net.WebException webError)
            {
                return LicenseResult.Failure(StringTable.ReadText77() + webError.Message);
            }
            catch (System.Exception error)
            {
                return LicenseResult.Failure(StringTable.ReadText78() + error.Message);
            }
        }

        /// <summary>
        /// Uses Environment.MachineName as the device id instead of a value from the caller, so
        /// repeated calls from one machine send the same id while its name is unchanged.
        /// </summary>
        public LicenseResult RegisterMachine(string serverUrl, string licenseId)
        {
            try
            {
                var request = new Dictionary<string, object>();
                request.Add(StringTable.ReadText67(), licenseId);
                request.Add(StringTable.ReadText68(), Environment.MachineName);
                request.Add(StringTable.ReadText72(), Environment.UserName);

                HttpResult response = SecureTransport.PostEncrypted(serverUrl, StringTable.ReadText79(), request);

                if (response.StatusCode == 200)
                {
                    return ParseLicenseResponse(response.Body, licenseId);
                }

                return LicenseResult.Failure(DescribeError(response));
            }
            catch
            {
                // Unlike the other three operations, every exception here gives one fixed message,
                // and the exception text is dropped.
                return LicenseResult.Failure(StringTable.ReadText32());
            }
        }

        private LicenseResult ParseLicenseResponse(string json, string expectedId)
        {
            var root = serializer.DeserializeObject(json) as Dictionary<string, object>;
            // The (bool) cast throws InvalidCastException if the flag is present but not a
            // boolean, and the caller's catch turns that into a failure.
            if (root == null || !root.ContainsKey(StringTable.ReadText80()) || !(bool)root[StringTable.ReadText80()] || !root.ContainsKey(StringTable.ReadText81()))
            {
                return LicenseResult.Failure(StringTable.ReadText82());
            }

            var license = root[StringTable.ReadText81()] as Dictionary<string, object>;
            if (license == null || !license.ContainsKey(StringTable.ReadText83()) || !license.ContainsKey(StringTable.ReadText84()))
            {
                return LicenseResult.Failure(StringTable.ReadText85());
            }

            string payload = Convert.ToString(license[StringTable.ReadText83()]);
            string signature = Convert.ToString(license[StringTable.ReadText84()]);

            // The signature covers the payload text exactly as received, before decoding, so any
            // change to the encoded string makes verification fail.
            if (!VerifySignature(payload, signature))
            {
                return LicenseResult.Failure(StringTable.ReadText86());
            }

            // The claims need a type claim equal to a fixed string and an id claim equal to
            // expectedId. A validly signed payload issued for another id or type is therefore
            // still rejected.
            var claims = serializer.DeserializeObject(Encoding.UTF8.GetString(DecodeBase64Url(payload))) as Dictionary<string, object>;
            if (claims == null
                || Convert.ToString(claims[StringTable.ReadText87()]) != StringTable.ReadText88()
                || Convert.ToString(claims[StringTable.ReadText89()]) != expectedId)
            {
                return LicenseResult.Failure(StringTable.ReadText90());
            }

            long expiresAt;
            // Expiry is in Unix seconds and the check is inclusive: with expiresAt 1000, a clock
            // reading of exactly 1000 already fails. A value that is not numeric fails too.
            if (!long.TryParse(Convert.ToString(claims[StringTable.ReadText91()]), out expiresAt)
                || System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() >= expiresAt)
            {
                return LicenseResult.Failure(StringTable.ReadText92());
            }

            // The issue time is optional. If it is missing, null or unparsable, issuedAt stays 0,
            // because TryParse writes 0 when it fails.
            long issuedAt = 0;
            if (claims.ContainsKey(StringTable.ReadText93()) && claims[StringTable.ReadText93()] != null)
            {
                long.TryParse(Convert.ToString(claims[StringTable.ReadText93()]), out issuedAt);
            }

            // The plan falls back to a string-table default when absent. The token claim has no
            // such fallback, so if it is missing the indexer throws.
            string plan = claims.ContainsKey(StringTable.ReadText94()) ? Convert.ToString(claims[StringTable.ReadText94()]) : StringTable.ReadText95();
            return LicenseResult.Success(Convert.ToString(claims[StringTable.ReadText96()]), expiresAt, issuedAt, plan);
        }

        /// <summary>
        /// Reads an error code from the reply body and maps five known codes to fixed messages. An
        /// unknown code, a body that is not a JSON object, or a missing code key all give a generic
        /// message that includes the HTTP status.
        /// </summary>
        private string DescribeError(HttpResult response)
        {
            try
            {
                var body = serializer.DeserializeObject(response.Body) as Dictionary<string, object>;
                string code = body == null ? StringTable.ReadText32() : Convert.ToString(body.ContainsKey(StringTable.ReadText97()) ? body[StringTable.ReadText97()] : StringTable.ReadText32());

                if (code == StringTable.ReadText98())
                {
                    return StringTable.ReadText99();
                }
                if (code == StringTable.ReadText100())
                {
                    return StringTable.ReadText101();
                }
                if (code == StringTable.ReadText102())
                {
                    return StringTable.ReadText103();
                }
                if (code == StringTable.ReadText104())
                {
                    return StringTable.ReadText105();
                }
                if (code == StringTable.ReadText106())
                {
                    return StringTable.ReadText107();
                }
                return StringTable.ReadText108() + response.StatusCode + StringTable.ReadText109();
            }
            catch
            {
                // A body that is not valid JSON throws during deserialization. The same generic
                // status message is returned here, so reporting an error cannot itself fail.
                return StringTable.ReadText108() + response.StatusCode + StringTable.ReadText109();
            }
        }

        /// <summary>
        /// Checks a base64url RSA signature against the payload, using key XML and a hash name read
        /// from the string table. It is static so UpdateChecker can reuse it for update manifests.
        /// </summary>
        internal static bool VerifySignature(string payload, string signature)
        {
            // When the key text contains a given marker, the method returns false for every input
            // without loading the key.
            if (StringTable.ReadText110().Contains(StringTable.ReadText111())) return false;

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(StringTable.ReadText110());
                // VerifyData hashes the payload's UTF-8 bytes with the algorithm named by the OID
                // and returns false on a mismatch. A signature that is not valid base64 makes
                // DecodeBase64Url throw instead.
                return rsa.VerifyData(
                    Encoding.UTF8.GetBytes(payload),
                    CryptoConfig.MapNameToOID(StringTable.ReadText112()),
                    DecodeBase64Url(signature)
                );
            }
        }

        /// <summary>
        /// Turns base64url into standard base64: '-' and '_' map back to '+' and '/', and '='
        /// padding is restored up to a multiple of four.
        /// </summary>
        internal static byte[] DecodeBase64Url(string value)
        {
            value = value.Replace('-', '+').Replace('_', '/');
            // Example: 10 characters gives (4 - 2) % 4 = 2 pad characters, for 12 in total. 8
            // characters gives (4 - 0) % 4 = 0, so the outer modulo stops four needless '=' being
            // added.
            return Convert.FromBase64String(value.PadRight(value.Length + (4 - value.Length % 4) % 4, '='));
        }
    }

    /// <summary>
    /// Result of a license call. On failure only IsSuccess and Message are set, so Token and Plan
    /// stay null and both times stay 0.
    /// </summary>
    internal sealed class LicenseResult
    {
        public bool IsSuccess;
        public string Message;
        public string Token;
        public string Plan;
        public long ExpiresAt;
        public long IssuedAt;

        /// <summary>
        /// The default plan applies only to callers that leave it out; ParseLicenseResponse always
        /// passes one.
        /// </summary>
        public static LicenseResult Success(string token, long expiresAt, long issuedAt, string plan = "standard")
        {
            LicenseResult result = new LicenseResult();
            result.IsSuccess = true;
            result.Message = StringTable.ReadText113();
            result.Token = token;
            result.Plan = plan;
            result.ExpiresAt = expiresAt;
            result.IssuedAt = issuedAt;
            return result;
        }

        public static LicenseResult Failure(string message)
        {
            var result = new LicenseResult();
            result.IsSuccess = false;
            result.Message = message;
            return result;
        }
    }
}
