/*
 * Sends a GET request to the server's startSession endpoint with the user's credentials, an
 * optional session name and password, the device id and the client's platform and version, then
 * parses the JSON reply. If the reply asks for a client software update, the update URL is passed
 * to the main window and the callback gets a failure. Otherwise Proceed turns the reply's message
 * fields into a Session and reports success. Process stores the parsed reply and callback in
 * fields, and Proceed does nothing until they are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace SlingshotWPF.Code
{
    sealed class CreateSessionCommand : BaseCommand, ICommand
    {
        private readonly String user_id;
        private readonly String login_token;
        private readonly String name;
        private readonly bool pw_required;
        private readonly String pw;
        private readonly List<String> services;

        public CreateSessionCommand(String user_id, String login_token,  String name, bool pw_required, String pw, List<String> services)
        {
            this.user_id = user_id;
            this.login_token = login_token;
            this.name = name;
            this.pw_required = pw_required;
            this.pw = pw;
            this.services = services;
        }

        public void process(ICommandCallback callback)
        {
            // The executable's file version is sent below as client_software_version.
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(thisExe.Location);

            String server = CommandUtility.BaseURLString;

            String uri = server + "/startSession";

            uri = uri + "?user_id=" + HttpUtility.UrlEncode(this.user_id);
            uri = uri + "&login_token=" + HttpUtility.UrlEncode(this.login_token);
            
            if (!String.IsNullOrEmpty(this.name))
            {
                uri = uri + "&name=" + HttpUtility.UrlEncode(this.name);
            }
            if (!String.IsNullOrEmpty(this.pw))
            {
                // pw_required=true is sent only together with a non-empty password.
                uri = uri + "&pw_required=true&pw=" + HttpUtility.UrlEncode(this.pw);
            }					
            uri = uri + "&device_id=" + HttpUtility.UrlEncode(CookieHolder.DeviceID);

            // The identifier depends on whether the operating system is 64-bit, not on the bitness
            // of the running process.
            if (System.Environment.Is64BitOperatingSystem) 
            {
                uri = uri + "&client_software_identifier=Slingshot_Win64";
            }
            else
            {
                uri = uri + "&client_software_identifier=Slingshot_Win32";
            }
            uri = uri + "&client_software_version=" + HttpUtility.UrlEncode(fileVersionInfo.FileVersion);

            // Only the endpoint is logged, not the query string with the token and password.
            SlingshotLog.WriteLine(server + "/startSession", SlingshotLog.Level.Debug);    

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";

            String responseString;
            // The base class fills responseString. If it comes back null or empty, this method
            // logs and returns without calling the callback itself.
            this.ProcessNetworkRequest(request, out responseString, this, callback, true);
            if (String.IsNullOrEmpty(responseString))
            {
                SlingshotLog.WriteLine("Create session response null", SlingshotLog.Level.Critical);
                return;
            }
            dynamic deserializedResponse = JsonConvert.DeserializeObject<object>(responseString);

            if (deserializedResponse != null)
            {
                // These are stored before the update check so that Proceed can run later from the
                // update path.
                this.DeserializedResponse = deserializedResponse;
                this.Callback = callback;

                String client_software_update_request = (String)deserializedResponse["client_software"]["update"];

                if (!String.IsNullOrEmpty(client_software_update_request))
                {
                    String updateUrl = (String)deserializedResponse["client_software"]["url"];
                    // BeginInvoke queues the property change on the UI thread, and the cast
                    // requires the main window to be a MainWindow.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => ((MainWindow)System.Windows.Application.Current.MainWindow).UpdateUrl = updateUrl));
                    // The failure code is "UPDATE_" plus the upper-cased server value, so an
                    // update value of "optional" gives "UPDATE_OPTIONAL".
                    callback.CommandDidFailWithError(this, "UPDATE_" + client_software_update_request.ToUpper(), null, null);
                }												
				else 
				{
					Proceed ();
				}												
            }
        }

		/// <summary>
		/// Both are null until process parses a non-null reply.
		/// </summary>
		private dynamic DeserializedResponse;
		private ICommandCallback Callback;

		public void Proceed(){
			
			if (this.DeserializedResponse != null) 
			{
				var ssp_port = (String)DeserializedResponse ["message"] ["ssp_port"];
				var session_id = (String)DeserializedResponse ["message"] ["sessionID"];			
				var ssp_host = (String)DeserializedResponse ["message"] ["ssp_host"];
				var phone = (String)DeserializedResponse ["message"] ["phone"];
				var session_id_phone = (String)DeserializedResponse ["message"] ["session_id_phone"];
				// Only port, session id and host are required, so a null phone or phone-friendly
				// id still gives a session.
				if (String.IsNullOrEmpty (ssp_port) || String.IsNullOrEmpty (session_id) || String.IsNullOrEmpty (ssp_host)) {
					SlingshotLog.WriteLine ("something missing from response", SlingshotLog.Level.Debug);
					Callback.CommandDidFailWithError (this, "Server error", null, null);
				} else {															
					// add phoneNumber to session, which was returned in the JSON response (which triggered this callback)
					SlingshotWPF.Code.Bean.Session session = new SlingshotWPF.Code.Bean.Session (ssp_port, session_id, ssp_host);
					session.PhoneNumber = phone;
					session.SessionIdPhoneFriendly = session_id_phone;
					// The session keeps the same password that was sent in the request.
					session.Password = this.pw;
					Callback.CommandDidFinishSuccessfully (this, session);
				}
			}
		}
    }
}
