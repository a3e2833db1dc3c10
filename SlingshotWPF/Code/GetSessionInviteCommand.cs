/*
 * Builds a GET request to the getSessionInvite endpoint with the login token and session id, sends
 * it through the base class's ProcessNetworkRequest, and reports the outcome to the callback. A
 * null body means the base class has already told the callback of a timeout, transport error or
 * server error, so the command stops there. Otherwise a true "results" gives message.mailto, or
 * null, as the success value. A "results" that can't be read as a bool gives NO_RESULTS, and an
 * empty body gives UNABLE_TO_PARSE.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using SlingshotCLI;
using SlingshotWPF.Code;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// A command that gets a session invite.
    /// </summary>
    internal sealed class GetSessionInviteCommand : BaseCommand, ICommand
    {
        private string SessionId;

        /// <summary>
        /// The default constructor. Requires the sessionId to be set.
        /// </summary>
        public GetSessionInviteCommand(string sessionId)
        {
            SessionId = sessionId;
        }
        
        /// <summary>
        /// Gets a session invite for a particular session
        /// </summary>
        public void process(ICommandCallback callback)
        {
            String baseURLString = CommandUtility.BaseURLString;
            String urlString = baseURLString + "/getSessionInvite";
            urlString += "?login_token=" + HttpUtility.UrlEncode(CookieHolder.LoginCookie);
            urlString += "&sessionID=" + HttpUtility.UrlEncode(SessionId);

            SlingshotLog.WriteLine(urlString, SlingshotLog.Level.Debug);

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(urlString);
            httpWebRequest.Method = "GET";

            String responseString;
            // Passing true makes the base class report any JSON body whose "results" is not true
            // as a server error, so only true or missing "results" get past this call.
            ProcessNetworkRequest(httpWebRequest, out responseString, this, callback, true);
            if (responseString == null) return;

            dynamic data = JsonConvert.DeserializeObject<object>(responseString);

            if (data != null && ((JToken)data).HasValues)
            {
                bool hasResults = false;
                String retval = null;

                try
                {
                    // A missing "results" gives a null token, whose cast to bool throws and ends
                    // in NO_RESULTS.
                    hasResults = (bool)data["results"];
                }
                catch (Exception ex)
                {
                    SlingshotLog.WriteLine("Exception while checking for results of get session invite command: " + ex.Message, SlingshotLog.Level.Error);
                    callback.CommandDidFailWithError(this, null, "NO_RESULTS", responseString);
                    return;
                }

                if (hasResults)
                {
                    // A missing message or mailto still counts as success, with null as the
                    // result.
                    if (data["message"] != null && ((JToken)data["message"]).HasValues && data["message"]["mailto"] != null)
                    {
                        retval = (String)data["message"]["mailto"];
                    }
                }

                callback.CommandDidFinishSuccessfully(this, retval);
                return;
            }

            callback.CommandDidFailWithError(this, null, "UNABLE_TO_PARSE", responseString);
        }
    }
}
