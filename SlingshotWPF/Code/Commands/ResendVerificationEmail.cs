/*
 * Asks the server to resend the signup confirmation for one user and device, and reports the
 * outcome to the supplied callback. The request is a GET whose user, device and login token go in
 * the query string. It is sent through the base class's ProcessNetworkRequest, and the body is
 * then checked only for being JSON.
 */
using System.Net;
using System.IO;
using System.Web;
using Newtonsoft.Json;

namespace SlingshotWPF.Code.Commands
{
    class ResendVerificationEmail : BaseCommand, ICommand
    {
        private readonly string userId;
        private readonly string deviceId;
        private readonly string loginToken;

        public ResendVerificationEmail(string userId, string deviceId, string loginToken)
        {
            this.userId = userId;
            this.deviceId = deviceId;
            this.loginToken = loginToken;
        }

        public void process(ICommandCallback callback)
        {
            string baseURLString = CommandUtility.BaseURLString;
            string login_URL = baseURLString + "/signupResendConfirmation";
            // Each value is URL-encoded so that a character such as & or = inside an id or token
            // cannot split or add a query parameter.
            login_URL += "?device_id=" + HttpUtility.UrlEncode(deviceId);
            login_URL += "&user_id=" + HttpUtility.UrlEncode(userId);
            login_URL += "&login_token=" + HttpUtility.UrlEncode(loginToken);

            SlingshotLog.WriteLine(login_URL, SlingshotLog.Level.Debug);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(login_URL);
            webRequest.Method = "GET";

            string responseContext;
            ProcessNetworkRequest(webRequest, out responseContext, this, callback, true);

            // When ProcessNetworkRequest leaves no response, this method returns without calling
            // the callback itself.
            if (responseContext == null)
            {
                return;
            }

            // The body only has to parse to a non-null value, and its fields are not inspected.
            // The literal JSON null reaches the failure branch, while malformed text throws out of
            // process.
            dynamic d = JsonConvert.DeserializeObject<object>(responseContext);
            if (d != null)
            {
                callback.CommandDidFinishSuccessfully(this, responseContext);
            }
            else
            {
                callback.CommandDidFailWithError(this, null, null, responseContext);
            }
        }
    }
}
