/*
 * Fetches an avatar with a GET to the base URL plus "/" plus the relative url. It passes the open
 * response stream to the callback along with the userId and url it was built with, so the receiver
 * can tell which request the stream answers. A null response ends processing without a success
 * callback.
 */
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace SlingshotWPF.Code
{
    sealed class RequestAvatarCommand : BaseCommand, ICommand
    {
        private readonly string userId;
        private readonly string url;

        public RequestAvatarCommand(string userId, string url)
        {
            this.userId = userId;
            this.url = url;
        }

        public void process(ICommandCallback callback)
        {
            var slingshotBaseURLString = CommandUtility.BaseURLString;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(slingshotBaseURLString + "/" + url);
            request.Method = "GET";

            HttpWebResponse response;
            ProcessNetworkRequest(request, out response, this, callback, false);

            if (response == null)
                return;

            // The stream is passed on unread and is not disposed here, so reading and closing it
            // is left to the callback's receiver.
            var stream = response.GetResponseStream();

            var result = new Dictionary<string, object>(3);
            result.Add("AvatarStream", stream);
            result.Add("userId",userId);
            result.Add("url",url);

            callback.CommandDidFinishSuccessfully(this, result);
        }
    }
}
