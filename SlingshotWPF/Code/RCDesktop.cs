/*
 * Describes a desktop by name, index and rectangle. Setting StringRect also parses it with
 * Win32.RectFromString and overwrites DesktopRect, while setting DesktopRect directly leaves
 * StringRect unchanged.
 */
using SlingshotWPF.Code.Utilities;
using System.Windows;
using System.Windows.Interop;

namespace SlingshotWPF.Code
{
    public class RCDesktop
    {
        public string Name { get; set; }
        public int Index { get; set; }
        public Rect DesktopRect { get; set; }
        private string stringRect;
        public string StringRect
        {
            get { return this.stringRect; }
            set
            {
                this.stringRect = value;
                this.DesktopRect = Win32.RectFromString(this.StringRect);
            }
        }
    }
}
