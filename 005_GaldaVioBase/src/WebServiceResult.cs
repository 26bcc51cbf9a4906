using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace GaldaVio.Base
{
    /// <summary>
    /// The outcome of a call to one of GaldaVio's own web services (admin, results loader,
    /// replication, backup). The parameters go in the query string; a request body, when given, is
    /// posted with the content type its writer returns. An HTTP success hands the response body to
    /// the reader; an HTTP error fails the call, with the lines of its body as the messages.
    /// </summary>
    public class WebServiceResult
    {
        /// <summary>
        /// Writes the request body and returns its content type.
        /// </summary>
        public delegate string RequestStreamWriteDelegate(Stream requestStream);

        public delegate void ResponseStreamReadDelegate(StreamReader responseStream);

        private WebServiceResult(bool success, string[] messages)
        {
            Success = success;
            Messages = messages;
        }

        public bool Success { get; private set; }
        public string[] Messages { get; private set; }

        /// <param name="timeoutMinutes">How long to wait for the service, in minutes.</param>
        public static WebServiceResult CallGaldaVioWebService(string url, int timeoutMinutes, NameValueCollection parameters, ICredentials credentials,
            RequestStreamWriteDelegate requestStreamWrite = null, ResponseStreamReadDelegate responseStreamRead = null)
        {
            StringBuilder fullUrl = new StringBuilder(url);
            if (parameters != null)
            {
                foreach (string key in parameters.AllKeys)
                {
                    fullUrl.Append(fullUrl.ToString().Contains("?") ? "&" : "?");
                    fullUrl.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(parameters[key]));
                }
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUrl.ToString());
            request.Timeout = timeoutMinutes * 60000;
            request.ReadWriteTimeout = request.Timeout;
            request.Credentials = credentials;
            if (requestStreamWrite != null)
            {
                request.Method = "POST";
                // The body is gathered first: its content type is known only once it is written.
                // The writers close the stream; ToArray still reads a closed MemoryStream.
                MemoryStream body = new MemoryStream();
                request.ContentType = requestStreamWrite(body);
                byte[] bodyBytes = body.ToArray();
                request.ContentLength = bodyBytes.Length;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(bodyBytes, 0, bodyBytes.Length);
                }
            }
            else
            {
                request.Method = "GET";
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (HttpWebResponse errorResponse = (HttpWebResponse)e.Response)
                using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream()))
                {
                    string body = reader.ReadToEnd().Trim();
                    string[] messages = body.Length > 0
                        ? body.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                        : new string[] { (int)errorResponse.StatusCode + " " + errorResponse.StatusDescription };
                    return new WebServiceResult(false, messages);
                }
            }

            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                if (responseStreamRead != null) { responseStreamRead(reader); }
            }
            return new WebServiceResult(true, new string[0]);
        }
    }
}
