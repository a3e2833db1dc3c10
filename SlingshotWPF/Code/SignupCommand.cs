/*
 * Registers an account by sending the signup fields as URL-encoded query parameters in a GET
 * request. On a reply that parses, it stores the returned auth token, the full name, the email and
 * the password in CookieHolder and persists them before reporting success. Country is sent only
 * when it is non-empty, and the device ID comes from CookieHolder. A null response string ends
 * processing with no callback from this method.
 */
using System.Web;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace SlingshotWPF.Code
{
    class SignupCommand : BaseCommand, ICommand
    {
        private readonly string firstName;
        private readonly string lastName;
        private readonly string email;
        private readonly string password;
        private readonly string passwordConfirm;
        private readonly string country;

        public SignupCommand(string firstName, string lastName, string email, string password, string passwordConfirm, string country)
        {
            this.firstName = firstName;
            this.lastName = lastName;
            this.email = email;
            this.password = password;
            this.passwordConfirm = passwordConfirm;
            this.country = country;
        }

        public void process(ICommandCallback callback)
        {
            var slingshotBaseURLString = CommandUtility.BaseURLString;
            var url = slingshotBaseURLString + "/signup";

            url += "?first_name=" + HttpUtility.UrlEncode(firstName);
            url += "&last_name=" + HttpUtility.UrlEncode(lastName);
            url += "&email=" + HttpUtility.UrlEncode(email);
            url += "&password=" + HttpUtility.UrlEncode(password);
            url += "&password_confirm=" + HttpUtility.UrlEncode(passwordConfirm);
            if (!string.IsNullOrEmpty(country))
                url += "&country=" + HttpUtility.UrlEncode(country);
            url += "&device_id=" + HttpUtility.UrlEncode(CookieHolder.DeviceID);

            // Only the endpoint is logged; the query string, which carries the password, is left
            // out of the log.
            SlingshotLog.WriteLine(slingshotBaseURLString + "/signup", SlingshotLog.Level.Debug);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            string responseString;
            ProcessNetworkRequest(request, out responseString, this, callback, true);

            if (responseString == null)
                return;

            dynamic responseJSON = JsonConvert.DeserializeObject(responseString);
            // A reply that deserializes to null, such as an empty body, stores nothing and
            // triggers no callback.
            if (responseJSON != null)
            {
                // A reply without an "authtoken" key yields null, and that null is stored as the
                // login cookie.
                string authToken = (string)responseJSON["authtoken"];

                CookieHolder.LoginCookie = authToken;
                // The name is joined with one space, e.g. "Ann" and "Lee" become "Ann Lee".
                CookieHolder.Name = firstName + " " + lastName;
                CookieHolder.Email = email;
                CookieHolder.Password = password;

                // Saving comes after all four fields are set, so the persisted state holds them
                // together.
                CookieHolder.SaveToStorage();

                // The callback gets the raw response text, not the parsed object.
                callback.CommandDidFinishSuccessfully(this, responseString);
            }
        }
    }
}
