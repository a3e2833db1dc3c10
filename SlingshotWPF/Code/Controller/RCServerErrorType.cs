/*
 * Numbers server error kinds from 1, so zero matches no member.
 */
namespace SlingshotWPF.Code.Controller
{
    public enum RCServerErrorType
    {
        ExceedMaxVideoStreams = 1,
        ExceedMaxSessionUsers = 2,
        WarningNetworkSpeed = 3
    }
}
