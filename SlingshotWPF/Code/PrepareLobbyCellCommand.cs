/*
 * Builds the data for one lobby cell by fetching a user's avatar through RequestAvatarCommand and
 * bundling it with the user's ID and name. The command acts as the inner command's callback and
 * keeps the caller's callback in savedCallback, so process must run before any callback method
 * fires. Failures and timeouts are passed on with this command as the sender.
 */
using System.Collections.Generic;
using SlingshotWPF.Code.Controller;


namespace SlingshotWPF.Code {
    sealed class PrepareLobbyCellCommand : BaseCommand, ICommand, ICommandCallback
    {
        private readonly string userId;
        private readonly string url;
        private readonly string userName;
        private ICommandCallback savedCallback;
        private readonly RCUser user;

        public PrepareLobbyCellCommand(string userId, string url, string userName)
        {
            this.userId = userId;
            this.url = url;
            this.userName = userName;
        }

        public PrepareLobbyCellCommand(RCUser user) : this(user.userID, user.AvatarUrl, user.DisplayName) {
            this.user = user;
        }

        public void process(ICommandCallback callback)
        {
            var command = new RequestAvatarCommand(userId, url);
            // Saved before the inner command starts, in case it calls back straight away.
            this.savedCallback = callback;
            command.process(this);
        }

        public void CommandDidFinishSuccessfully(ICommand command, object responseContext)
        {
            // If the response has no AvatarStream key, avatar stays null and the map is still
            // sent. A responseContext that is not a Dictionary<string, object> makes the cast
            // throw.
            object avatar;
            ((Dictionary<string, object>)responseContext).TryGetValue("AvatarStream", out avatar);
            
            var map = new Dictionary<string, object>(3);
            map.Add("avatar", avatar);
            map.Add("userId", userId);
            map.Add("userName", userName);

            savedCallback.CommandDidFinishSuccessfully(this, map);
        }

        public void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, object data) {
            savedCallback.CommandDidFailWithError(this, errorMessage, errorType, data);
        }

        public void CommandDidTimeout(ICommand command) {
            savedCallback.CommandDidTimeout(this);
        }
    }
}
