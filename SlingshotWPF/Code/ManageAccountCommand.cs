/*
 * Command that opens the account management web page through the system shell and reports success
 * at once, without waiting for the page.
 */
using Newtonsoft.Json.Linq;
using SlingshotWPF.Code.Controller;
using System.Diagnostics;

namespace SlingshotWPF.Code {
    class ManageAccountCommand : ICommand {
        public void process(ICommandCallback callback) {
            Process.Start("http://accounts.example");
            callback.CommandDidFinishSuccessfully(this, null);          
        }
    }
}
