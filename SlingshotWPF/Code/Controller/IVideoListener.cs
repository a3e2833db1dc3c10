/*
 * Declares video window callbacks keyed by stream id; opening and updating both pass a native
 * window handle, a float size, a device key and an int orientation.
 */
using System;

namespace SlingshotWPF.Code.Controller
{
    public interface IVideoListener
    {
        void DidCloseVideoWindow(SlingshotWPF.Code.Bean.Session session, int streamID);
        void DidReceiveVideoWindow(SlingshotWPF.Code.Bean.Session session, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation);
        void DidUpdateVideoWindow(SlingshotWPF.Code.Bean.Session session, IntPtr hWnd, int streamID, float width, float height, string devicePK, int orientation);
    }
}
