/*
 * Builds a GET request to the server's joinSession endpoint and sends it through
 * ProcessNetworkRequest. The query carries the user, session and login token, an optional password
 * and name, the device ID, the OS bitness and the assembly file version. The JSON reply is parsed
 * dynamically and stored with the callback in fields. process then reports an UPDATE_ failure if
 * the server names a client update, or else calls Proceed. Proceed reads those fields, so it needs
 * process to have run first. It checks the echoed session ID and whether a password is needed,
 * then hands the session details to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using System.Web;
using SlingshotWPF.Code.Bean;
using Newtonsoft.Json;
using System.Diagnostics;

namespace SlingshotWPF.Code {
	class JoinSessionCommand: BaseCommand, ICommand {
		
		private readonly string user_id;
		private readonly string sessionID;
		private readonly string login_token;
		private readonly string pw;
		private readonly string name;

		/// <summary>
		/// When set true before process runs, adds ignore_time=true to the query; otherwise the
		/// parameter is left out.
		/// </summary>
		public Boolean IgnoreTime = false;

		public JoinSessionCommand(string user_id, string sessionID, string login_token, string pw, string name) {
			this.user_id = user_id;
			this.sessionID = sessionID;
			this.login_token = login_token;
			this.pw = pw;
			this.name = name;
		}

		/// <summary>
		/// Set by process and read by Proceed; while it is null, Proceed only logs a failure and
		/// makes no callback.
		/// </summary>
		private dynamic DeserializedResponse;
		private ICommandCallback Callback;

		public void process(ICommandCallback callback) {
			Assembly assembly = Assembly.GetExecutingAssembly();
			FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(assembly.Location);

			String baseURLString = CommandUtility.BaseURLString;

			String urlString = baseURLString + "/joinSession";
			urlString += "?user_id=" + HttpUtility.UrlEncode(this.user_id);
			urlString += "&sessionID=" + HttpUtility.UrlEncode(this.sessionID);
			urlString += "&login_token=" + HttpUtility.UrlEncode(this.login_token);
			// Password and name are sent only when non-empty, so null and an empty string are
			// treated alike.
			if (!String.IsNullOrEmpty(this.pw)) urlString += "&pw=" + HttpUtility.UrlEncode(this.pw);
			if (!String.IsNullOrEmpty(this.name)) urlString += "&name=" + HttpUtility.UrlEncode(this.name);

			urlString += "&device_id=" + HttpUtility.UrlEncode(CookieHolder.DeviceID);

			// The identifier follows the operating system's bitness, not the running process's.
			if (Environment.Is64BitOperatingSystem)
				urlString += "&client_software_identifier=Slingshot_Win64";
			else
				urlString += "&client_software_identifier=Slingshot_Win32";

			urlString += "&client_software_version=" + HttpUtility.UrlEncode(fvi.FileVersion);
			if(this.IgnoreTime) {
				urlString += "&ignore_time=true";
			}

			// Only the base URL is logged, so the query values, including the token and password,
			// are not written to the log.
			SlingshotLog.WriteLine(baseURLString + "/joinSession", SlingshotLog.Level.Debug);
			

			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(urlString);
			request.Method = "GET";
			String s;
			ProcessNetworkRequest(request, out s, this, callback, true);

			SlingshotLog.WriteLine("joinSession processed", SlingshotLog.Level.Debug);

			// A null or empty body ends the call here, and this method makes no callback in that
			// case.
			if (String.IsNullOrEmpty(s)) {
				SlingshotLog.WriteLine("join session response null", SlingshotLog.Level.Critical);
				return;
			}

			dynamic jsonResponse = JsonConvert.DeserializeObject(s);


			if (jsonResponse != null) {

					{
					SlingshotLog.WriteLine("deserialized joinSession json", SlingshotLog.Level.Debug);
					DeserializedResponse = jsonResponse;
					Callback = callback;

					// A non-empty client_software.update forces a failure; for example, "1.2b"
					// produces the message "UPDATE_1.2B". The URL is set on the main window
					// through BeginInvoke, which is asynchronous, so it may not yet be set when
					// the callback runs.
					string serverSoftwareVersion = jsonResponse["client_software"]["update"];
					{
						string updateUrl = jsonResponse["client_software"]["url"];
						if (!String.IsNullOrEmpty(serverSoftwareVersion)) {
							Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() => {
								((MainWindow)Application.Current.MainWindow).UpdateUrl = updateUrl;
							}));
							
							String message = "UPDATE_" + serverSoftwareVersion.ToUpper();
							callback.CommandDidFailWithError(this, message, null, null);

							return;
						}
					}
				}

				//no update required, so proceed.
				{   //code for processing good session
					Proceed();
				}
			}
		} //process()



		public void Proceed() {
			dynamic jsonResponse = DeserializedResponse;
			ICommandCallback callback = Callback;

			if (jsonResponse != null) {
				// The server's ID is lower-cased, but the stored one is not, so the ordinal
				// comparison only matches when the caller passed a lower-case ID.
				String responseSessionID = ((String) jsonResponse["message"]["sessionID"]).ToLower();
				if (this.sessionID != responseSessionID) {
					callback.CommandDidFailWithError(this, "Server error", null, null);
					return;
				}


				//if a password is required and none was given, ask for one
				if ("true" == ((String) jsonResponse["message"]["password_required"]).ToLowerInvariant() && String.IsNullOrEmpty(this.pw)) {
					SlingshotLog.WriteLine("NEEDS_PASSWORD", SlingshotLog.Level.Debug);
					callback.CommandDidFailWithError(this, "NEEDS_PASSWORD", null, null);
					return;
				}

				//now put all the properties into session object
				
				String sspPort = ((String)jsonResponse["message"]["ssp_port"]);
				String sspHost = ((String) jsonResponse["message"]["ssp_host"]);
				String phone = ((String) jsonResponse["message"]["phone"]);
				String sessionIDPhone = ((String) jsonResponse["message"]["session_id_phone"]);
				// The guest token is read from the top-level authtoken field, not from under
				// message.
				String guestAuthToken = ((String) jsonResponse["authtoken"]);

				// The session keeps the requested ID and the password given to this command, not
				// values taken from the reply.
				Session session = new Session(sspPort, this.sessionID, sspHost);
				session.PhoneNumber = phone;
				session.SessionIdPhoneFriendly = sessionIDPhone;
				session.Password = this.pw;

				String devicePk = ((String) jsonResponse["message"]["device_pk"]);

				// The keys session, guestAuthToken and devicePk are what the success callback
				// receives.
				IDictionary<String,Object> dict = new Dictionary<String, Object>();
				dict.Add(new KeyValuePair<string, object>("session", session));
				dict.Add(new KeyValuePair<string, object>("guestAuthToken", guestAuthToken));
				dict.Add(new KeyValuePair<string, object>("devicePk", devicePk));

			
				callback.CommandDidFinishSuccessfully(this, dict);
				return;
			}

			SlingshotLog.WriteLine("Failed to deserialize joinSession json", SlingshotLog.Level.Debug);
		}
	}
}
