/*
 * Requests a password reset for an email address, sending along the device ID held by
 * CookieHolder. The server's user-facing reply message goes to the callback.
 */
using System;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace SlingshotWPF.Code.Commands {
	class ForgotPasswordCommand : BaseCommand,  ICommand {
		private readonly String Email;
		
		public ForgotPasswordCommand(String email) {
			Email = email;
		}
		
		public void process(ICommandCallback callback) {
            String url = CommandUtility.BaseURLString + "/passwordResetRequest";
            url += "?user_name="+HttpUtility.UrlEncode(Email);
            url += "&device_id=" + HttpUtility.UrlEncode(CookieHolder.DeviceID);
            SlingshotLog.WriteLine(url, SlingshotLog.Level.Debug);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            String responseBody;

            this.ProcessNetworkRequest(request, out responseBody, this, callback, true);
            // Only a null body stops here, and nothing is reported to the callback in that case.
            if (responseBody == null) return;
			var message = JsonConvert.DeserializeObject<dynamic>(responseBody);

            if (message != null) {
                // The text for the user comes from the reply's nested message.user_message field.
                String messageString = (String)message["message"]["user_message"];
                callback.CommandDidFinishSuccessfully(this, messageString);
            }
		}
    }
}
