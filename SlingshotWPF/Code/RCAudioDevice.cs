/*
 * Holds one audio device entry: its display name, ID, a selected flag and a bus number, each
 * freely settable.
 */
namespace SlingshotWPF.Code
{
    public class RCAudioDevice
    {
        public string DeviceName
        {
            get;
            set;
        }

        public string DeviceID
        {
            get;
            set;
        }

        public bool isSelected
        {
            get;
            set;
        }

        public int bus
        {
            get;
            set;
        }
    }
    
}
