/*
 * Vertical placement choices; None is zero, the default of an unset field.
 */
namespace SlingshotWPF.Code.Layout
{
    public enum RCLayoutVerticalPosition
    {
        None, Top, Middle, Bottom
    }
}
