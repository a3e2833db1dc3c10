/*
 * Command that calls CookieHolder.EnsureLoggedOut, destroys the given session if one was supplied,
 * and then reports success with no result.
 */
using SlingshotWPF.Code.Bean;
using SlingshotWPF.Code.Controller;

namespace SlingshotWPF.Code
{
    class LogoutCommand : ICommand
    {
        private readonly Session sessionToKill;

        public LogoutCommand()
        {
        }

        public LogoutCommand(Session sessionToKill)
        {
            this.sessionToKill = sessionToKill;
        }

        public void process(ICommandCallback callback)
        {
            CookieHolder.EnsureLoggedOut();


            // The parameterless constructor leaves sessionToKill null, so only the cookie logout
            // runs.
            if (sessionToKill != null)
            {
                SessionController.Destroy(sessionToKill);
            }

            callback.CommandDidFinishSuccessfully(this, null);
        }
    }
}
