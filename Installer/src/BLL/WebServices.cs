/*
 * Asks a file service for a download URL. The file id, license key and UTC timestamp are joined
 * with '|', RSA-encrypted with a built-in public key, Base64- and URL-encoded, and sent as a GET
 * query value. The host comes from the machine-level QCSHOSTNAME variable or a built-in default. A
 * reply whose XML root is 'string' yields the URL; other outcomes return false with readable error
 * text in place of the URL.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Web; // reference System.Web and System.Security
using System.Xml;
using System.Globalization;

namespace Installer.BLL
{
    class WebServices
    {
        public string Host { get; set; }

        /// <summary>
        /// requesturl is set before the request is sent, so callers get it on success and on
        /// handled failures alike.
        /// </summary>
        public bool GetUrlForFileId(string licensekey, string fileid, out string requesturl, out string downloadurl)
        {
            // The invariant culture keeps the timestamp format the same whatever the machine's
            // locale.
            string timestamp = System.DateTime.UtcNow.ToString(CultureInfo.InvariantCulture);
            string plainmsg = string.Join("|", new string[] { fileid, licensekey, timestamp });
            string encmsg = Encrypt(plainmsg);
            string url = GetHostname() + String.Format(PhoneHomeURL, encmsg);
            requesturl = url;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            WebResponse response = null;
            try
            {
                response = request.GetResponse();
                string xmlResult = GetReponseString(response);
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the parser from fetching any external DTD or entity named
                // in the reply.
                doc.XmlResolver = null;
                doc.LoadXml(xmlResult);
                // The reply must have a root element named "string"; any other root holds no URL.
                downloadurl = (doc["string"] ?? throw new XmlException("The reply holds no download URL.")).InnerText;
                response.Dispose();
                return true;
            }
            catch (XmlException xe)
            {
                // response is never null here, because XML errors can only come after GetResponse
                // has returned.
                response.Dispose();
                downloadurl = "Web Service error: " + xe.Message;
                return false;
            }
            catch (WebException we)
            {
                // An HTTP error status with a body is read as an ErrorData/Reason XML document; any
                // other body (an HTML error page, say) gives the exception's message instead.
                if (we.Response != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    try
                    {
                        doc.LoadXml(GetReponseString(we.Response));
                    }
                    catch (XmlException)
                    {
                    }
                    we.Response.Dispose();
                    downloadurl = "Web Service error: " + (doc["ErrorData"]?["Reason"]?.InnerText ?? we.Message);
                }
                else
                {
                    // A WebException with no response means no HTTP reply arrived at all, as with
                    // a name lookup or connection failure.
                    downloadurl = "HTTP Error: Unable to reach file service.";
                }
                return false;
            }
        }
        /// <summary>
        /// Decodes the whole body as UTF-8, whatever charset the response declares.
        /// </summary>
        private static string GetReponseString(WebResponse response)
        {
            Stream receiveStream = response.GetResponseStream();
            StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8);
            string xmlResult = readStream.ReadToEnd();
            return xmlResult;
        }

        /// <summary>
        /// True only when the machine-level QCSHOSTNAME equals the staging host, ignoring case;
        /// unset or empty gives false.
        /// </summary>
        public bool StagingEnvironment
        {
            get
            {
                string envhostname = Environment.GetEnvironmentVariable("QCSHOSTNAME", EnvironmentVariableTarget.Machine);
                if (!String.IsNullOrEmpty(envhostname))
                {
                    return String.Compare(envhostname, "stage-files.service.example", true) == 0;
                }
                return false;
            }
        }

        private string GetHostname()
        {
            string hostname = Environment.GetEnvironmentVariable("QCSHOSTNAME", EnvironmentVariableTarget.Machine);
            if (String.IsNullOrEmpty(hostname)) hostname = QCS_HOST_NAME;
            // The test is case-sensitive: "stage-files.service.example" contains the default name
            // and gets https, while "localhost:8080" gets http.
            if (hostname.Contains("files.service.example")) hostname = "https://" + hostname;
            else hostname = "http://" + hostname;
            return hostname;
        }

        private string Encrypt(string rawvalue)
        {
            string publickey = "<RSAKeyValue><Modulus>olBFqfC/AdPCbGeUhAcjGC341BqQxn+xTSvvi5ZUsqmcL5oNLlRqMOiBYiAl8fO7dFuI+coUgGAngt1pA1mW/i1ZG2HlR6MOYi1P/i3UEd4nlE8iIyCOTuut7wgt/BXBCHKtyRS9BHTy5ab2/PXaWo3anwxuuiCnyZhz7NOkOj0=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(publickey);
            // ASCII turns any non-ASCII character into '?'.
            byte[] dataToEncrypt = Encoding.ASCII.GetBytes(rawvalue);
            // With PKCS#1 v1.5 padding, the message must be at most the key's byte size minus 11,
            // so a long id or key makes this throw.
            byte[] encryptedData = RSA.Encrypt(dataToEncrypt, false);
            RSA.Dispose();
            // Base64 can contain '+', '/' and '=', which would be misread in a query string unless
            // URL-encoded.
            return System.Web.HttpUtility.UrlEncode(Convert.ToBase64String(encryptedData));
        }

        private string QCS_HOST_NAME = "files.service.example";
        /// <summary>
        /// {0} receives the encrypted, encoded message; GetUrlForFileId appends this path to the
        /// scheme and host.
        /// </summary>
        private string PhoneHomeURL = "/QCSService.svc/phonehomeurl?value={0}";
    }
}
