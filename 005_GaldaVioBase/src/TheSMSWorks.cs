/*
 * Sends single SMS messages through a JSON REST gateway and reports the outcome as a
 * MessageSentStatus instead of throwing. SendMessage normalises the phone number and reads the
 * sender ID from the ConnectionString held by the instance. It then builds a request through
 * CreateWebRequest, which adds the token from the same ConnectionString, and writes the payload as
 * JSON. The HTTP status and the gateway's numeric error code are mapped to retry and attention
 * flags. The nested data-contract classes fix the JSON shapes written and read.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Data.SqlTypes;
using System.Web;

namespace GaldaVio.Base
{
    /// <summary>
    /// The http://www.thesmsworks.co.uk SMS API.
    /// Their docs are at http://thesmsworks.co.uk/docs/.
    /// </summary>
    public class TheSMSWorks
    {
        /// <summary>
        /// Key looked up in the connection string for the sender ID shown on the recipient's phone.
        /// </summary>
        public const string SenderConnectionStringKey = "sender";
        /// <summary>
        /// Key looked up in the connection string for the value sent as the Authorization header.
        /// </summary>
        public const string TokenConnectionStringKey = "token";
        private const string URLBase = "https://api.thesmsworks.co.uk/v1";
        /// <summary>
        /// Thirty seconds, applied by HttpWebRequest to both GetRequestStream and GetResponse.
        /// </summary>
        private const int TimeoutMilliseconds = 30000;

        private ConnectionString connectionString;
        
        /// <summary>
        /// Strips spaces only, then rewrites the prefix to international digits without a plus
        /// sign. Examples: "+44 7700 900123" becomes "447700900123", "0044..." becomes "44...", and
        /// "07700 900123" becomes "447700900123". Tabs, dashes and brackets are kept, and a null
        /// input throws at Replace.
        /// </summary>
        public static string ConvertNumberToStandardFormat(string mobileNumber)
        {
            // replace white space
            string withoutWhitespace = mobileNumber.Replace(" ", "");

            // convert to international format
            if (withoutWhitespace.StartsWith("+"))
                return withoutWhitespace.Substring(1);
            
            // Must be tested before the single "0" case, or "0044..." would become "44044...".
            if (withoutWhitespace.StartsWith("00"))
                return withoutWhitespace.Substring(2);
            
            // A leading single zero is treated as a domestic UK number and given country code 44.
            if (withoutWhitespace.StartsWith("0"))
                return "44" + withoutWhitespace.Substring(1);
            
            // No recognised prefix, so the digits are assumed to be international already and pass
            // through unchanged.
            return withoutWhitespace;
        }
        
        /// <summary>
        /// Only stores the reference; nothing is read from it until a message is sent.
        /// </summary>
        public TheSMSWorks (ConnectionString connectionString)
        {
            this.connectionString = connectionString;
        }
        
        /// <summary>
        /// Send a single SMS message.
        /// </summary>
        public MessageSentStatus SendMessage(string mobileNumber, string message)
        {
            // Everything is inside the try, so a missing token, network failure, timeout or
            // unreadable JSON all end as Fail(e), which asks for a retry and attention.
            try
            {
                // Determine which sender ID to use.
                string sender = connectionString.GetValue(SenderConnectionStringKey);
                // A null or empty configured value falls back to the fixed default sender.
                if (String.IsNullOrEmpty(sender))
                {
                    // default to GaldaVio
                    sender = "GaldaVio";
                }
                
                // Create a new web request
                SendMessagePayload payloadObj = new SendMessagePayload();
                // Only these three fields are set; the optional ones stay null and are left out of
                // the JSON because of EmitDefaultValue=false.
                payloadObj.sender = sender;
                payloadObj.destination = ConvertNumberToStandardFormat(mobileNumber);
                payloadObj.content = message;
                // Method, content type, timeout and Authorization must all be set here, before
                // GetRequestStream opens the connection.
                HttpWebRequest webRequest = CreateWebRequest("/message/send", "POST");
                // The body has to be fully written and the stream disposed before the response is
                // requested.
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    DataContractJsonSerializer serialiser = new DataContractJsonSerializer(typeof(SendMessagePayload));
                    // DataContractJsonSerializer writes UTF-8, which matches the charset in the
                    // content type.
                    serialiser.WriteObject(requestStream, payloadObj);
                    requestStream.Flush();
                }
                
                // Whatever status this returns is dispatched below; if it throws instead, the
                // catch turns that into Fail(e).
                using (var webResponse = CommonFunctions.GetWebResponse(webRequest))
                {
                    using (Stream responseStream = webResponse.GetResponseStream())
                    {
                        switch (webResponse.StatusCode)
                        {
                            // Only 201 Created counts as sent; any other status, even 200, is read
                            // as an error body. The success body is still parsed, so a malformed
                            // reply fails through the catch.
                            case HttpStatusCode.Created:
                                // Succesful
                                SendMessageSuccessResponse response = DeserialiseResponse<SendMessageSuccessResponse>(responseStream);
                                return MessageSentStatus.Success();
                            
                            // The body is expected in the error shape. If it is not JSON,
                            // ReadObject throws and the catch handles it; if errorCode is absent
                            // it stays 0 and reaches the default case.
                            default:
                                // assume error from request
                                DefaultErrorResponse error = DeserialiseResponse<DefaultErrorResponse>(responseStream);

                                bool needRetry;
                                bool flagAttention;

                                // Maps the gateway code to the two flags. For example, code 4011
                                // gives Fail("4011 - <message>", true, true), while 5002 gives
                                // Fail(..., false, false).
                                switch (error.errorCode)
                                {
                                    // client errors

                                    case 4001:  // amount too high
                                    // Codes 4001 and 4002 share this branch and are not retried,
                                    // because the same request would give the same answer.
                                    case 4002:  // amount too low
                                        needRetry = false;
                                        flagAttention = true;
                                        break;
                                    case 4003:  // system use only
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    case 4004:  // incorrect login details
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    case 4005:  // system use only (concurrent request, try again)
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    // Codes 4006 and 4007 share this branch, which flags for
                                    // attention but does not retry.
                                    case 4006:  // system use only (invalid message status)
                                    case 4007:  // system use only (invalid message status)
                                        needRetry = false;
                                        flagAttention = true;
                                        break;
                                    // Codes 4008 and 4009 share this branch, which both retries
                                    // and flags.
                                    case 4008:  // system use only (unable to allocate SMS number)
                                    case 4009:  // system use only (group elgibility error)
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    case 4011:  // insufficient credits
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    case 4021:  // system use only (template validation failed)
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    case 4031:  // unable to send to number
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                    // Codes 4032 to 4034 fall through to one branch with both
                                    // flags set.
                                    case 4032:  // unable to send destination
                                    case 4033:  // unable to send destination
                                    case 4034:  // unable to send destination
                                        needRetry = true;
                                        flagAttention = true;
                                        break;

                                    // server errors

                                    case 5001:  // system use only (route failed)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5002:  // system error
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5004:  // system use only (smpp failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5006:  // system use only (config failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5008:  // system use only (sms source number failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5009:  // system use only (sender id failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5010:  // system use only (sender id failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5011:  // system use only (temp diverts failure)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5013:  // system use only (error after submission)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5015:  // system use only (group error)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5020:  // system use only (http error)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    case 5034:  // system use only (error routing)
                                        needRetry = false;
                                        flagAttention = false;
                                        break;
                                    // Any unlisted code, including 0 from a body without
                                    // errorCode, is treated as possibly temporary and worth
                                    // checking.
                                    default:
                                        needRetry = true;
                                        flagAttention = true;
                                        break;
                                }
                                
                                // The text combines the code and the gateway's message, so it can
                                // be logged without the raw response.
                                return MessageSentStatus.Fail(StandardErrorMessage(error), needRetry, flagAttention);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Network and parsing failures are reported through the exception overload, which
                // forces needRetry and flagAttention to true.
                return MessageSentStatus.Fail(e);
            }
        }
        
        /// <summary>
        /// Builds a request to the base URL plus the path; each call yields a new request object,
        /// so nothing is shared between sends.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string path, string method)
        {
            HttpWebRequest webRequest = (HttpWebRequest) HttpWebRequest.Create(URLBase + path);

            // Turning off keep-alive means each send opens its own connection and none is reused
            // by a later call.
            webRequest.KeepAlive = false;
            webRequest.Timeout = TimeoutMilliseconds;

            // The token value is sent as it stands, with no scheme prefix added here.
            webRequest.Headers.Add("Authorization", connectionString.GetValue(TokenConnectionStringKey));
            
            webRequest.Method = method;
            // The content type is declared on every request, although only a POST with a body uses
            // it.
            webRequest.ContentType = "application/json;charset=UTF-8";
            return webRequest;
        }
        
        /// <summary>
        /// A fresh serializer is made for each type on each call. Members absent from the JSON keep
        /// their defaults, and malformed JSON throws SerializationException.
        /// </summary>
        private T DeserialiseResponse<T>(Stream responseStream)
        {
            
            DataContractJsonSerializer serialiser = new DataContractJsonSerializer(typeof(T));
            return (T) serialiser.ReadObject(responseStream);
        }
        
        #region JSON objects
        
        /// <summary>
        /// Property names are lower-case because DataMember without a Name uses the member name as
        /// the JSON key. Renaming a property changes the key the gateway receives.
        /// </summary>
        [DataContract]
        private class SendMessagePayload
        {
            [DataMember]
            public string sender { get; set; }

            [DataMember]
            public string destination { get; set; }

            [DataMember]
            public string content { get; set; }

            // ignore if null
            [DataMember(EmitDefaultValue=false)]
            public string schedule { get; set; }

            // ignore if null
            [DataMember(EmitDefaultValue=false)]
            public string tag { get; set; }

            // ignore if null
            [DataMember(EmitDefaultValue=false)]
            public int? ttl { get; set; }

            // ignore if null
            [DataMember(EmitDefaultValue=false)]
            public string[] responseemail { get; set; }

            // ignore if null
            [DataMember(EmitDefaultValue=false)]
            public object[] metadata { get; set; }
        }

        /// <summary>
        /// Shape of the 201 reply; credit values are read as float, and keys missing from the reply
        /// leave the fields at their defaults.
        /// </summary>
        [DataContract]
        private class SendMessageSuccessResponse
        {
            [DataMember]
            public string messageid { get; set; }

            [DataMember]
            public string status { get; set; }
            
            [DataMember]
            public float credits { get; set; }

            [DataMember]
            public float creditsUsed { get; set; }
        }

        /// <summary>
        /// Shape of an error reply; only errorCode and message feed into the returned status.
        /// </summary>
        [DataContract]
        private class DefaultErrorResponse
        {
            [DataMember]
            public string message { get; set; }

            [DataMember]
            public int errorCode { get; set; }

            [DataMember]
            public string status { get; set; }
            
            [DataMember]
            public bool permanent { get; set; }
        }
        
        #endregion

        
        /// <summary>
        /// Formats as code, space-dash-space, then message. For example, errorCode 4031 with
        /// message "x" gives "4031 - x", and a null message gives "4031 - " because concatenation
        /// treats null as empty.
        /// </summary>
        private string StandardErrorMessage(DefaultErrorResponse error)
        {
            return error.errorCode.ToString() + " - " + error.message;
        }
    }
}
