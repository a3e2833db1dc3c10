/*
 * Fixed codes for device orientation and reserved stream ids; the orientation values are explicit
 * and not in sequence.
 */
namespace SlingshotWPF
{
    public enum Orientation
    {
        Portrait = 0,
        LandscapeLeft = 7,
        LandscapeRight = 4,
        PortraitUpsideDown = 3
    }

    public enum StreamID
    {
        None = -1,
        Mirrored = 0x0000,
        Preview = 0x00ff,
        ScreenPreview = 0x0100
    }
}
