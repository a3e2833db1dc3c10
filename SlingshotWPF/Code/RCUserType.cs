/*
 * User kinds; Default is zero, so unset values read as Default.
 */
namespace SlingshotWPF.Code
{
    public enum RCUserType
    {
        RCUserTypeDefault,
        RCUserTypeNative,
        RCUserTypePhone
    }
}
