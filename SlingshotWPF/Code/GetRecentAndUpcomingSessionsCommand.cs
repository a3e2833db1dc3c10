/*
 * Fetches the current user's recent and upcoming sessions from the server and hands them to a
 * callback as one list of SessionInfo. process builds a GET URL carrying the login cookie as a
 * token, runs it through the base class's network helper, then parses the JSON reply. A missing or
 * non-boolean "results" flag reports NO_RESULTS, and an empty or unparseable reply reports
 * UNABLE_TO_PARSE. Otherwise entries under message.recent and message.soon become SessionInfo
 * objects, and any entry that fails to convert is logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.IO;
using NodaTime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code {
    internal sealed class GetRecentAndUpcomingSessionsCommand : BaseCommand, ICommand {
        public GetRecentAndUpcomingSessionsCommand() {
            return;
        }

        public void process(ICommandCallback callback) {
            string base_url = CommandUtility.BaseURLString;
            string url = base_url + @"/getRecentUpcomingSessions";
            // The token is URL-encoded so that characters such as '&' or '=' in the cookie cannot
            // break the query string.
            url += "?login_token=" + HttpUtility.UrlEncode(CookieHolder.LoginCookie);

            SlingshotLog.WriteLine(url, SlingshotLog.Level.Debug);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            string data = null;
            // If data is still null afterwards, this method makes no callback of its own.
            this.ProcessNetworkRequest(request, out data, this, callback, true);
            if (data != null) {

                dynamic obj = JsonConvert.DeserializeObject<object>(data);
                // An empty JSON object or array has no values, so a reply like {} ends in
                // UNABLE_TO_PARSE rather than a success.
                if ((obj != null) && ((JToken)obj).HasValues) {
                    bool has_results = false;
                    List<SessionInfo> SessionInfos = null;
                    try {
                        // The cast throws when "results" is absent or not a boolean, which leads
                        // to NO_RESULTS below.
                        has_results = (bool)obj["results"];

                    } catch(Exception) {
                        callback.CommandDidFailWithError(this, @"NO_RESULTS",
                                null, null);
                        return;
                    }
                    // When results is false, SessionInfos stays null and success is reported with
                    // a null list rather than an empty one.
                    if (has_results) {
                        SessionInfos = new List<SessionInfo>();

                        var recent = obj["message"]["recent"];
                        if ((recent != null) && recent.HasValues) {
                            var sessions = (JArray)recent;
                            for (int i = 0; i < sessions.Count; i++) {
                                // Each entry has its own try, so one bad entry is dropped while
                                // the rest are still added.
                                try {
                                    var session = sessions[i];
                                    SessionInfo session_info = new SessionInfo();
                                    session_info.Id = session.Value<string>(@"session_id");
                                    session_info.Description = session.Value<string>(@"name");
                                    session_info.DateTime = session.Value<DateTime>(@"session_start");

                                    SessionInfos.Add(session_info);
                                } catch (Exception e) {
                                    SlingshotLog.WriteLine(@"Exception while parsing recent sessions: " + e.Message,
                                        SlingshotLog.Level.Error);
                                }
                            }
                        }

                        var upcoming = obj["message"]["soon"];
                        if ((upcoming != null) && upcoming.HasValues) {
                            var sessions = (JArray)upcoming;
                            for (int i = 0; i < sessions.Count; i++) {
                                try {
                                    var session = sessions[i];
                                    SessionInfo session_info = new SessionInfo();
                                    session_info.Id = session.Value<string>(@"session_id");
                                    session_info.Description = session.Value<string>(@"name");
                                    // Upcoming entries take their time from scheduled_start_local,
                                    // while recent ones use session_start.
                                    session_info.DateTime = session.Value<DateTime>(@"scheduled_start_local");
                                    session_info.IsUpcoming = true;
                                    SessionInfos.Add(session_info);
                                } catch (Exception e) {
                                    SlingshotLog.WriteLine(@"Exception while parsing upcoming sessions: " + e.Message,
                                        SlingshotLog.Level.Error);
                                }
                            }
                        }
                    }
                    // The list holds recent sessions first, then upcoming ones, each group in
                    // reply order.
                    callback.CommandDidFinishSuccessfully(this, SessionInfos);
                } else {
                    callback.CommandDidFailWithError(this, @"UNABLE_TO_PARSE",
                            null, null);
                }

            }         
        }
    }
}
