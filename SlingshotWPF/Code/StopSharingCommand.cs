/*
 * Tells the server that sharing has stopped with a GET to "/sharingStateChanged" with isSharing
 * set to 0. It reports success with no data when "results" is "true" in any letter case, and
 * otherwise reports failure with the raw response. A null response string ends processing with no
 * callback.
 */
using System;
using System.Web;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code
{
    class StopSharingCommand : BaseCommand, ICommand
    {
        private readonly string user_id;
        private readonly string login_token;
        private readonly string session_id;
        public readonly Sharing type;

        public StopSharingCommand(string user_id, string login_token, string session_id, Sharing type)
        {
            this.user_id = user_id;
            this.login_token = login_token;
            this.session_id = session_id;
            this.type = type;
        }

        public void process(ICommandCallback callback)
        {
            var slingshotBaseURLString = CommandUtility.BaseURLString;

            var url = slingshotBaseURLString + "/sharingStateChanged";

            url += "?user_id=" + HttpUtility.UrlEncode(user_id);
            url += "&login_token=" + HttpUtility.UrlEncode(login_token);
            url += "&sessionID=" + HttpUtility.UrlEncode(session_id.ToUpper());
            // The constant 0 is concatenated as the text "0" and needs no encoding.
            url += "&isSharing=" + 0;
            // The user ID is sent a second time, as the sharing ID.
            url += "&user_sharing_id=" + HttpUtility.UrlEncode(user_id);

            SlingshotLog.WriteLine(slingshotBaseURLString + "/sharingStateChanged", SlingshotLog.Level.Debug);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            string responseString;
            ProcessNetworkRequest(request, out responseString, this, callback, true);

            if (responseString == null)
                return;

            var json = JObject.Parse(responseString);

            if ("true" == ((string)json["results"])?.ToLower())
            {
                callback.CommandDidFinishSuccessfully(this, null);
            }
            else
            {
                callback.CommandDidFailWithError(this, null, null, responseString);
            }
        }
    }
}
