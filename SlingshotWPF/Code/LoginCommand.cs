using System;
using System.Net;
using System.Web;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code
{
    /// <summary>
    /// Logs a user in with email and password; hands on the logged-in RCUser and keeps the login in CookieHolder.
    /// </summary>
    internal sealed class LoginCommand : BaseCommand, ICommand
    {
        private readonly String Email;
        private readonly String Password;

        public LoginCommand(String email, String password)
        {
            Email = email;
            Password = password;
        }

        public void process(ICommandCallback callback)
        {
            // The base URL is logged before the query string is added, so the email, password and
            // device id never reach the debug log.
            String urlString = CommandUtility.BaseURLString + "/login";
            SlingshotLog.WriteLine(urlString, SlingshotLog.Level.Debug);
            urlString += "?user_name=" + HttpUtility.UrlEncode(Email);
            urlString += "&password=" + HttpUtility.UrlEncode(Password);
            urlString += "&device_id=" + HttpUtility.UrlEncode(CookieHolder.DeviceID);

            var request = (HttpWebRequest)WebRequest.Create(urlString);
            request.Method = "GET";

            String responseString;
            // A null response means the request did not produce a body, and nothing below runs.
            ProcessNetworkRequest(request, out responseString, this, callback, true);
            if (responseString == null) return;

            JObject response = JObject.Parse(responseString);
            RCUser user = new RCUser();
            user.LoadFromDictionary(response);
            user.deviceID = CookieHolder.DeviceID;
            // The device key comes from the same login response, under the message object.
            user.devicePK = (String)response["message"]["device_pk"];

            // The stored login token is what later commands send as their login_token.
            CookieHolder.LoginCookie = user.authtoken;
            CookieHolder.UserId = user.userID;
            CookieHolder.Email = Email;
            CookieHolder.Password = Password;
            // A successful login always turns RememberMe on, and the values are saved to storage
            // before anyone is told of success.
            CookieHolder.RememberMe = true;
            CookieHolder.SaveToStorage();

            // The caller receives the fully loaded user only after CookieHolder is saved.
            callback.CommandDidFinishSuccessfully(this, user);
        }
    }
}
