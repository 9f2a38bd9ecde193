using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace App
{
    /// <summary>
    /// Posts a request as JSON to the server. TLS carries the encryption when the URL is https.
    /// Every HTTP answer comes back as an HttpResult, an error status included; a fault with no
    /// answer escapes as WebException.
    /// </summary>
    internal static class SecureTransport
    {
        public static HttpResult PostEncrypted(string serverUrl, string path, Dictionary<string, object> request)
        {
            byte[] body = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(request));
            var webRequest = (HttpWebRequest)WebRequest.Create(serverUrl.TrimEnd('/') + "/" + path.TrimStart('/'));
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json; charset=utf-8";
            webRequest.ContentLength = body.Length;
            using (Stream stream = webRequest.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException error)
            {
                response = error.Response as HttpWebResponse;
                if (response == null)
                {
                    throw;
                }
            }

            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var result = new HttpResult();
                result.StatusCode = (int)response.StatusCode;
                result.Body = reader.ReadToEnd();
                return result;
            }
        }
    }

    /// <summary>
    /// An HTTP answer: its status code and its body text.
    /// </summary>
    internal sealed class HttpResult
    {
        public int StatusCode;
        public string Body;
    }
}
