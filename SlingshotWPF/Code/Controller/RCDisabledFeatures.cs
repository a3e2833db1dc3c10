/*
 * Bit flags marking which features are turned off; each member is a distinct power of two, so
 * values combine with bitwise OR.
 */
using System;

namespace SlingshotWPF.Code.Controller
{
    [Flags]
    public enum RCDisabledFeatures
    {
        /// <summary>
        /// Default has no bits set.
        /// </summary>
        Default = 0,
        ShareVideoCam = 0x0001,
        ShareiOS = 0x0002,
        ScreenSharing = 0x0004,
        ChatView = 0x0008,
        ChatParticipate = 0x0010,
        ShareAudio = 0x0020,
        UploadFiles = 0x0040,
        DownloadFiles = 0x0080,
        MeetingMinutesView = 0x0100,
        MeetingMinutesParticipate = 0x0200,
        AllowSessionInvite = 0x0400,
        AllowJoinByPhone = 0x0800,
        ShowLobbyParticipants = 0x1000
    }
}
