/*
 * Horizontal placement choices; None is the zero value and so the default.
 */
namespace SlingshotWPF.Code.Layout
{
    public enum RCLayoutHorizontalPosition
    {
        None, Left, Center, Right
    }
}
