using System.Collections.Generic;
using SlingshotWPF.Code;

namespace SlingshotWPF
{
    /// <summary>
    /// Requests a user's avatar through a RequestAvatarCommand and hands it on
    /// to the caller together with the user id and the chat message.
    /// </summary>
    sealed class PrepareChatCellCommand : BaseCommand, ICommand, ICommandCallback
    {
        private readonly string userId;
        private readonly string url;
        private readonly string message;
        private ICommandCallback savedCallback;

        /// <param name="userId">User's id, passed on to the avatar request</param>
        /// <param name="url">URL from where to request avatar thumbnail.</param>
        /// <param name="message">Message to be included in cell.</param>
        public PrepareChatCellCommand(string userId, string url, string message)
        {
            this.userId = userId;
            this.url = url;
            this.message = message;
        }

        /// <summary>
        /// Called from Command Processor
        /// </summary>
        public void process(ICommandCallback callback)
        {
            var commandRequestAvatar = new RequestAvatarCommand(userId, url);
            // Store the callback before starting the request, so it is already set if the avatar
            // request reports back before process returns.
            this.savedCallback = callback;
            commandRequestAvatar.process(this);
            return;
        }

        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            // A missing "AvatarStream" entry leaves avatar null, and null is passed on; a response
            // context that is not a Dictionary<string, object> throws InvalidCastException.
            object avatar;
            ((Dictionary<string, object>)responseContext).TryGetValue("AvatarStream", out avatar);
            var outerResult = new Dictionary<string, object>(3);
            outerResult.Add("avatar", avatar);
            outerResult.Add("userId", userId);
            outerResult.Add("message", message);
            // Reports this command rather than the avatar request to the caller.
            this.savedCallback.CommandDidFinishSuccessfully(this, outerResult);
        }

        /// <summary>
        /// Errors and timeouts are forwarded unchanged, with this command in place of the avatar
        /// request.
        /// </summary>
        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data)
        {
            this.savedCallback.CommandDidFailWithError(this, errorMessage, errorType, data);
        }

        public void CommandDidTimeout(ICommand command)
        {
            this.savedCallback.CommandDidTimeout(this);
        }
    }
}
