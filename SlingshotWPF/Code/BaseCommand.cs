using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// The base of the web API commands: sends a command's request and hands transport and server errors to its callback.
    /// A server error is a JSON body whose "results" is not true: {"results":false,"message":{"user_message","error_type"}}.
    /// </summary>
    internal abstract class BaseCommand
    {
        /// <summary>
        /// Gives the response, unread, or null once the callback has been told of the failure.
        /// </summary>
        protected void ProcessNetworkRequest(HttpWebRequest request, out HttpWebResponse response, ICommand command, ICommandCallback callback, bool isJson)
        {
            // Exactly one callback is made per failure. On success none is made, and the caller
            // reads the response.
            response = null;
            try
            {
                // Non-success HTTP statuses throw WebException as well, with the server's reply in
                // e.Response. Exceptions other than WebException propagate to the caller.
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                SlingshotLog.WriteLine("Request failed: " + e.Message, SlingshotLog.Level.Error);
                if (e.Status == WebExceptionStatus.Timeout)
                {
                    // A timeout reports only CommandDidTimeout, not CommandDidFailWithError.
                    callback.CommandDidTimeout(command);
                    return;
                }
                // Stays null when no reply arrived, as with a connection failure.
                // ReportServerError then parses an empty string, which fails.
                string body = null;
                if (e.Response != null)
                {
                    using (StreamReader reader = new StreamReader(e.Response.GetResponseStream()))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                // Non-JSON commands, and bodies that are not a server-error object, get the
                // exception message and the raw body as data.
                if (!isJson || !ReportServerError(body, command, callback))
                {
                    callback.CommandDidFailWithError(command, e.Message, null, body);
                }
            }
        }

        /// <summary>
        /// Gives the response body, or null once the callback has been told of the failure.
        /// </summary>
        protected void ProcessNetworkRequest(HttpWebRequest request, out string response, ICommand command, ICommandCallback callback, bool isJson)
        {
            response = null;
            HttpWebResponse webResponse;
            ProcessNetworkRequest(request, out webResponse, command, callback, isJson);
            if (webResponse == null) return;

            string body;
            using (webResponse)
            using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
            {
                body = reader.ReadToEnd();
            }
            // A success status whose body still has "results" not true is reported as a failure,
            // and response stays null.
            if (isJson && ReportServerError(body, command, callback)) return;
            response = body;
        }

        private static bool ReportServerError(string body, ICommand command, ICommandCallback callback)
        {
            JObject json;
            try
            {
                // Non-object JSON, such as an array or empty text, throws JsonReaderException and
                // is treated as not a server error.
                json = JObject.Parse(body ?? "");
            }
            catch (JsonReaderException)
            {
                return false;
            }
            JToken results = json["results"];
            // A missing "results" counts as success. The token is compared as text, so true,
            // "true" and "True" all pass.
            if (results == null || String.Equals(results.ToString(), "true", StringComparison.OrdinalIgnoreCase)) return false;

            // A missing or non-object "message" gives null for both the user message and the error
            // type.
            JObject message = json["message"] as JObject;
            callback.CommandDidFailWithError(command, (string)message?["user_message"], (string)message?["error_type"], body);
            return true;
        }

        /// <summary>
        /// The session that an AUTH.LIMIT error names as the user's active one, with the question that offers to join it.
        /// </summary>
        public static SessionInfo GetActiveSessionInfoFromJson(object data, out string suffix)
        {
            // data is the raw body that ProcessNetworkRequest passes to CommandDidFailWithError. A
            // non-string gives null.
            suffix = null;
            JObject activeSession;
            try
            {
                activeSession = JObject.Parse(data as string ?? "")["message"]?["active_session"] as JObject;
            }
            catch (JsonReaderException)
            {
                return null;
            }
            if (activeSession == null) return null;

            SessionInfo info = new SessionInfo();
            info.Id = (string)activeSession["session_id"];
            info.Description = (string)activeSession["name"];
            // Falls back to the id when the name is empty. Id "42" with no name gives " Would you
            // like to join 42?". The leading space lets it be appended straight to the error
            // message.
            suffix = " Would you like to join " + (String.IsNullOrEmpty(info.Description) ? info.Id : info.Description) + "?";
            return info;
        }
    }
}
