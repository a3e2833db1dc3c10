/*
 * Plain data holder pairing a device's display name and link with a selection flag.
 */
namespace SlingshotWPF.Code
{
    public class RCVideoDevice
    {
        public string DeviceName
        {
            get;
            set;
        }

        public string DeviceLink
        {
            get;
            set;
        }

        public bool isSelected
        {
            get;
            set;
        }
    }
}
