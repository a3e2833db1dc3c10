/*
 * Declares three command outcomes: success with a response object, failure with a message, type
 * and extra data, or a timeout.
 */
using System;

namespace SlingshotWPF.Code
{
    public interface ICommandCallback
    {
        void CommandDidFinishSuccessfully(ICommand command, Object responseContext);
        void CommandDidFailWithError(ICommand command, string errorMessage, string errorType, Object data);
        void CommandDidTimeout(ICommand command);
    }

}
