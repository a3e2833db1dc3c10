using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Web;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// A command that gets all the users connected to a given connection.  It will retrieve  which user is the host of the 
    /// connection, as well as guest users of any "public services" running on this connection.
    /// </summary>
    class GetSessionUsersCommand : BaseCommand, ICommand
    {
        private readonly string user_id;
        private readonly string login_token;
        private readonly string session_id;

        public GetSessionUsersCommand(string user_id, string login_token, string session_id)
        {
            this.user_id = user_id;
            this.login_token = login_token;
            this.session_id = session_id;
        }
        public void process(ICommandCallback callback)
        {
            string url = CommandUtility.BaseURLString;

            // Create the full URL we are going to use
            var actionUrl = "/getSessionUsers";
            var getsessionUsersUrl = url + actionUrl;
            getsessionUsersUrl += "?login_token=" + HttpUtility.UrlEncode(login_token);
            // This endpoint takes session_id, not the sessionID name used by the invite and
            // end-session requests.
            getsessionUsersUrl += "&session_id=" + HttpUtility.UrlEncode(session_id);
            SlingshotLog.WriteLine(getsessionUsersUrl, SlingshotLog.Level.Debug);

            // Create and perform our request
            var request = (HttpWebRequest)WebRequest.Create(getsessionUsersUrl);
            // This is a get request
            request.Method = "GET";

            string data;
            ProcessNetworkRequest(request, out data, this, callback, true);
            if (data == null)
            {
                return;
            }

            dynamic decodedJson = JsonConvert.DeserializeObject<dynamic>(data);

            // Check that the request was successful
            if (decodedJson != null)
            {
                // Keyed by device pk, so one user connected from two devices appears twice, once
                // per device.
                Dictionary<string, RCUser> userList = new Dictionary<string, RCUser>();

                // Get the host user first
                RCUser hostUser = new RCUser();
                // The host object is only used to compare userID. It is never added to the list
                // itself.
                hostUser.LoadFromUserListDict((decodedJson["message"])["host_user"]);
                hostUser.isHost = true;

                // Iterate over all usersList in the session
                foreach (KeyValuePair<string, JToken> item in (JObject)(decodedJson["message"])["users"])
                {
                    // item.Key is the user's device pk
                    // item.Value is the user's info
                    string devicePk = item.Key;
                    JToken userJson = item.Value;
                    // For a repeated pk, the first entry wins and later ones are ignored.
                    if (!userList.ContainsKey(devicePk))
                    {
                        RCUser user = new RCUser();
                        user.LoadFromUserListDict(userJson);
                        user.devicePK = devicePk;
                        userList.Add(user.devicePK, user);

                        // Check if the current user is the host
                        if (user.userID == hostUser.userID)
                        {
                            // the current user is the host
                            user.isHost = true;
                        }
                        else
                        {
                            user.isHost = false;
                        }
                    }
                }

                // Iterate over any guest users of the session
                foreach (KeyValuePair<string, JToken> item in (JObject)decodedJson["message"]["guests"])
                {
                    // item.Key is the user's device pk
                    // item.Value is the guest users info
                    string devicePk = item.Key;
                    JToken userJson = item.Value;
                    // A guest whose device pk already appeared under "users" is skipped, so that
                    // entry stays a non-guest.
                    if (!userList.ContainsKey(devicePk))
                    {
                        RCUser user = new RCUser();
                        user.LoadFromUserListDict(userJson);
                        user.IsGuest = true;
                        user.devicePK = devicePk;
                        userList.Add(user.devicePK, user);
                    }
                }

                // Call the callback
                callback.CommandDidFinishSuccessfully(this, userList);
            }
        }
    }
}
