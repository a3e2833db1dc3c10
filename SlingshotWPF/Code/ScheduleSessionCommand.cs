/*
 * Asks the server to schedule a session and turns its JSON reply into a SessionInfo for the
 * caller. process builds a GET query from the constructor fields, the stored login cookie and the
 * machine's time zone. It sends the request through ProcessNetworkRequest, then reports the parsed
 * session or a parse failure to the callback.
 */
using Newtonsoft.Json;
using SlingshotWPF.Code.Utilities;
using System;
using System.Globalization;
using System.Net;
using System.Web;

namespace SlingshotWPF.Code
{
    sealed class ScheduleSessionCommand : BaseCommand, ICommand
    {
        private readonly DateTime StartDateTime;
        private readonly int DurationInSeconds;
        private readonly string Name;
        private readonly string Pw;
        /// <summary>
        /// Public and mutable, so it must be set before process runs; it is sent as the text of the
        /// bool.
        /// </summary>
        public bool IgnoreConflict;
        
        public ScheduleSessionCommand(DateTime startDateTime, int durationInSeconds, string name, string pw)
        {
            StartDateTime = startDateTime;
            DurationInSeconds = durationInSeconds;
            Name = name;
            Pw = pw;
        }

        public void process(ICommandCallback callback)
        {
            var baseUrl = CommandUtility.BaseURLString;

            var url = baseUrl + "/scheduleSession";
            url += "?login_token=" + HttpUtility.UrlEncode(CookieHolder.LoginCookie);
            // Sent as local wall-clock time in a fixed culture-free format, paired with the local
            // zone's IANA name on the next line.
            url += "&scheduled_start=" + StartDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            url += "&scheduled_start_timezone=" + HttpUtility.UrlEncode(TimeZoneConversion.WindowsToIana(TimeZoneInfo.Local));
            url += "&scheduled_duration=" + HttpUtility.UrlEncode(DurationInSeconds.ToString());
            // An empty or null name or password leaves its parameter out of the query entirely.
            if (!string.IsNullOrEmpty(Name))
            {
                url += "&session_name=" + HttpUtility.UrlEncode(Name);
            }
            if (!string.IsNullOrEmpty(Pw))
            {
                url += "&pw=" + HttpUtility.UrlEncode(Pw);
            }
            url += "&ignore_conflict=" + HttpUtility.UrlEncode(IgnoreConflict.ToString());

            // Logs only the endpoint, not the query string holding the token and password.
            SlingshotLog.WriteLine(baseUrl + "/scheduleSession", SlingshotLog.Level.Debug);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            string responseText;
            ProcessNetworkRequest(request, out responseText, this, callback, true);

            // A null response means there is no body to parse, so process returns without calling
            // the callback itself.
            if (responseText == null)
            {
                return;
            }

            var obj = JsonConvert.DeserializeObject<dynamic>(responseText);

            // A null reply, or one with no child values, ends without any callback.
            if (obj != null && ((Newtonsoft.Json.Linq.JToken)obj).HasValues)
            {
                // Success!
                try
                {
                    SessionInfo sessionInfo = new SessionInfo();
                    sessionInfo.IsUpcoming = true;
                    // Every field is read from the "message" object; a missing or unconvertible
                    // field throws into the catch below.
                    sessionInfo.Id = (string)obj["message"]["sessionID"];
                    sessionInfo.Description = Name;
                    sessionInfo.DateTime = (DateTime)obj["message"]["scheduled_start_local"];
                    sessionInfo.ServerHumanDateTimeString = (string)obj["message"]["scheduled_start_human"];
                    // The phone number is optional in the reply, so it is copied only when
                    // present.
                    if (obj["message"]["phone"] != null)
                    {
                        sessionInfo.PhoneNumber = (string)obj["message"]["phone"];
                    }
                    callback.CommandDidFinishSuccessfully(this, sessionInfo);
                }
                catch (Exception ex)
                {
                    SlingshotLog.WriteLine("Exception parsing schedule session response: " + ex.Message, SlingshotLog.Level.Error);
                    callback.CommandDidFailWithError(this, null, null, null);
                }
            }
        }
    }
}
