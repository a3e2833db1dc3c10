/*
 * Asks the server whether a session, identified by its ID, needs a password, and passes the
 * true/false answer to the callback. The URL-encoded ID goes out in a GET query.
 * ProcessNetworkRequest fills the response body, which is parsed as JSON.
 */
using System;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace SlingshotWPF.Code {
	class CheckSessionPasswordCommand : BaseCommand,  ICommand {
		private readonly String sessionID;
		
		public CheckSessionPasswordCommand(String sessionID) {
			this.sessionID = sessionID;
		}
		
		public void process(ICommandCallback callback) {
            String url = CommandUtility.BaseURLString + "/checkSessionPWRequired";
            url += "?sessionID="+HttpUtility.UrlEncode(this.sessionID);

            SlingshotLog.WriteLine(url, SlingshotLog.Level.Debug);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            String responseBody;

            this.ProcessNetworkRequest(request, out responseBody, this, callback, true);
            SlingshotLog.WriteLine("checkSessionPWRequired processed", SlingshotLog.Level.Debug);
            
            // A missing or empty body ends the command after a critical log entry, so the callback
            // never hears of success.
            if (String.IsNullOrEmpty(responseBody) ) {
                SlingshotLog.WriteLine("check session password response null", SlingshotLog.Level.Critical);
                return;
            }

			var message = JsonConvert.DeserializeObject<dynamic>(responseBody);

            if (message != null) {

                // The flag is nested, e.g. {"message":{"pw_required":true}} yields true.
                bool pwRequired = (bool)message["message"]["pw_required"];
                callback.CommandDidFinishSuccessfully(this, pwRequired);

            }
		}
    }
}
