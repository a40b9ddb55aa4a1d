/*
 * Sends AES-encrypted text to a fixed URL as a POST body and returns the decrypted response.
 * Expect100Continue is a process-wide setting, so Send turns it off for the request and the
 * finally block turns it back on only if it had been on. Errors are caught and returned as text
 * rather than thrown.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace ValneVio.DRM
{
    public class Server
    {
        private string _url = string.Empty;
        private bool _isConnected = true;
        public Server(string url)
        {
            _url = url;
            _isConnected = true;
        }

        static byte[] key = { 0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00,
                              0x00, 0x00, 0x00, 0x00, };

        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

        /// <summary>
        /// Returns the decrypted reply, or an empty string on failure, with the error text in
        /// exception.
        /// </summary>
        public string Send(out string exception, string postData)
        {
            string result = string.Empty;
            Send(out result, out exception, postData);
            return result;
        }

        /// <summary>
        /// Returns false on any failure, with result left empty and exception holding "Exception: "
        /// plus at most 1000 characters of the exception text.
        /// </summary>
        public bool Send(out string result, out string exception, string postData)
        {
            bool expectOlder = ServicePointManager.Expect100Continue;
            if (expectOlder) ServicePointManager.Expect100Continue = false;

            exception = string.Empty;
            result = string.Empty;
            try
            {
                WebRequest request = WebRequest.Create(_url);
                request.Method = "POST";
                // The encrypted text is sent as UTF-8 bytes, and ContentLength must match the byte
                // count, not the character count.
                byte[] byteArray = Encoding.UTF8.GetBytes(AES.Encrypt(postData, key));
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                request.Method = "POST";
                Stream s = request.GetRequestStream();
                s.Write(byteArray, 0, byteArray.Length);
                s.Close();
                WebResponse response = request.GetResponse();
                Stream stream1 = response.GetResponseStream();
                StreamReader sr = new StreamReader(stream1);
                string res = sr.ReadToEnd();
                sr.Close();
                stream1.Close();
                response.Close();
                result = AES.Decrypt(res, key);
                return true;
            }
            catch (Exception e)
            {
                string Message = e.ToString();
                if (Message.Length <= 1000)
                    exception = "Exception: " + e.ToString();
                else
                    exception = "Exception: " + e.ToString().Substring(0, 1000);
                return false;
            }
            finally
            {
                if (expectOlder)
                    ServicePointManager.Expect100Continue = true;
            }
        }
    }
}
