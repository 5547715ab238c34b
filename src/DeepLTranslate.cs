/*
 * Sends text to the DeepL translate endpoint as a form-encoded POST with Korean as the target
 * language, then reads the reply. The endpoint URL and auth key come from the DEEPL_API_URL and
 * DEEPL_AUTH_KEY environment variables, with built-in fallbacks. GetLanguageType keeps only the
 * detected source language from the reply and reports failures as the strings "Limited" or
 * "Error". Translate returns the raw JSON body and reports the outcome through its err argument.
 * Both methods build an identical request, so a change to the body, headers or timeout has to be
 * made in each.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ArteryGearTranslator
{
    class DeepLTranslate
    {
        /// <summary>
        /// Returns the detected_source_language value from the reply, "Limited" for a 400 or 500
        /// status, or "Error" for any other web failure.
        /// </summary>
        public static string GetLanguageType(string SrcText)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("DEEPL_API_URL") ?? "https://api-free.deepl.com/v2/translate");
            if (request.RequestUri.Scheme == Uri.UriSchemeHttps)
            {
                // ServicePointManager settings are process-wide. Once an HTTPS URL is used, these
                // protocol and Expect100Continue choices also govern every later request in the
                // process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            string authKey = Environment.GetEnvironmentVariable("DEEPL_AUTH_KEY") ?? "YOUR_DEEPL_AUTH_KEY";
            request.Headers.Add("Authorization", "DeepL-Auth-Key " + authKey);
            request.Method = "POST";
            // The text is percent-escaped so that & and = inside it cannot break the form body;
            // for example "a&b" is sent as "text=a%26b&target_lang=ko".
            byte[] data = Encoding.UTF8.GetBytes("text=" + Uri.EscapeDataString(SrcText) + "&target_lang=ko");
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must be the byte count of the UTF-8 body, not the character count, so
            // multi-byte text gives a larger value than its string length.
            request.ContentLength = data.Length;
            // Timeout is in milliseconds, so each request waits up to 30 seconds before failing
            // with a WebException.
            request.Timeout = 30000;
            try
            {
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.BadRequest ||
                response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    return "Limited";
                }
                Stream responseStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream, Encoding.UTF8);
                string resultText = responseReader.ReadToEnd();
                responseStream.Close();
                response.Close();
                responseReader.Close();
                var result = resultText.Trim();
                var detectedLanguageMarker = "detected_source_language\":\"";
                // The reply is cut at the marker and again at the next quote. For a body
                // containing "detected_source_language":"JA","text":..., the first split leaves
                // JA","text":... and the second yields JA.
                return result.Split(detectedLanguageMarker)[1].Split('"')[0];
            }
            catch (WebException ex)
            {
                // An error status arrives here, with its response on the exception.
                HttpWebResponse res = (HttpWebResponse)ex.Response;
                if (res != null && (res.StatusCode == HttpStatusCode.BadRequest ||
                res.StatusCode == HttpStatusCode.InternalServerError))
                {
                    return "Limited";
                }
                return "Error";
            }

        }
        /// <summary>
        /// Sets err to 0 on success, 1 when the service answers 429 Too Many Requests, and 2 for
        /// any other failure. The returned string is the raw JSON reply only when err is 0;
        /// otherwise it is "Error" or "Exception".
        /// </summary>
        public static string Translate(string SrcText, ref int err)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Environment.GetEnvironmentVariable("DEEPL_API_URL") ?? "https://api-free.deepl.com/v2/translate");
            if (request.RequestUri.Scheme == Uri.UriSchemeHttps)
            {
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            string authKey = Environment.GetEnvironmentVariable("DEEPL_AUTH_KEY") ?? "YOUR_DEEPL_AUTH_KEY";
            request.Headers.Add("Authorization", "DeepL-Auth-Key " + authKey);
            request.Method = "POST";
            byte[] data = Encoding.UTF8.GetBytes("text=" + Uri.EscapeDataString(SrcText) + "&target_lang=ko");
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            request.Timeout = 30000;
            try
            {
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.StatusCode == HttpStatusCode.BadRequest ||
                response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    response.Close();
                    err = 2;
                    return "Error";
                }
                Stream responseStream = response.GetResponseStream();
                StreamReader responseReader = new StreamReader(responseStream, Encoding.UTF8);
                string resultText = responseReader.ReadToEnd();
                responseStream.Close();
                response.Close();
                responseReader.Close();
                err = 0;
                return resultText;
            }
            catch (WebException ex)
            {
                // ex.Response is null when no HTTP reply arrived, as with a timeout or a name
                // lookup failure, and that case falls through to err = 2.
                HttpWebResponse res = (HttpWebResponse)ex.Response;
                if (res != null &&
                res.StatusCode == HttpStatusCode.TooManyRequests)
                {
                    err = 1;
                }
                else
                {
                    err = 2;
                }
                return "Exception";
            }
        }
    }
}
