/*
 * Declares process, which receives the ICommandCallback that a command reports its outcome to.
 */
using Newtonsoft.Json;

namespace SlingshotWPF.Code
{
    public interface ICommand
    {
        void process(ICommandCallback callback);
    }
}
