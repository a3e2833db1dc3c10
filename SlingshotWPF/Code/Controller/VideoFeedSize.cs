/*
 * A value type pairing the float width and height of a video feed.
 */
namespace SlingshotWPF.Code.Controller
{
    public struct VideoFeedSize
    {
        public float width;
        public float height;
    }
}
