using System;
using System.Web;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using SlingshotCLI;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// Implementation that calls the API to end a session.
    /// </summary>
    class EndSessionCommand : BaseCommand, ICommand
    {
        private readonly string userId;
        private readonly string sessionId;

        public EndSessionCommand(string userId, string sessionId)
        {
            this.userId = userId;
            this.sessionId = sessionId;
        }
        /// <summary>
        /// Success needs a "results" field whose text is "true" in any letter case. A missing field
        /// or any other value is reported as "failed".
        /// </summary>
        public void process(ICommandCallback callback)
        {
            string url = CommandUtility.BaseURLString;

            // Create the full URL we are going to use
            var actionUrl = "/endSession";
            var endSessionUrl = url + actionUrl;
            // Both values are URL-encoded so characters such as '&' or '=' inside an id cannot
            // split the query string.
            endSessionUrl += "?user_id=" + HttpUtility.UrlEncode(userId);
            endSessionUrl += "&sessionID=" + HttpUtility.UrlEncode(sessionId);

            SlingshotLog.WriteLine(endSessionUrl, SlingshotLog.Level.Debug);

            // Create and perform our request
            var request = (HttpWebRequest)WebRequest.Create(endSessionUrl);
            // This is a get request
            request.Method = "GET";

            // Read the response
            string jsonText;
            ProcessNetworkRequest(request, out jsonText, this, callback, true);
            
            if (jsonText == null)
            {
                // We've already called the necessary callbacks
                return;
            }

            dynamic data = JsonConvert.DeserializeObject<dynamic>(jsonText);

            // Check if the request was successful
            if ("true" == ((string) data["results"])?.ToLower())
            {
                callback.CommandDidFinishSuccessfully(this, null);
            }
            else
            {
                callback.CommandDidFailWithError(this, "failed", null, null);
            }
        }
    }
}
