/*
 * Stream kinds numbered 0 to 3: Video, Desktop, App and iOS.
 */
namespace SlingshotWPF.Code
{
    public enum StreamType
    {
        Video, Desktop, App, iOS
    }
}
