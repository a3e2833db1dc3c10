/*
 * Data for one chat message: sender, text, timestamp and whether the local user sent it.
 */
using System;

namespace SlingshotWPF.Code
{
    public class RCChatMessage
    {
        public RCUser User { get; set; }
        public string Message { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsFromLocalUser { get; set; }
    }
}
