/*
 * Billing states; Unpaid is zero, so an unset value reads as unpaid, not None.
 */
namespace SlingshotWPF.Code
{
    public enum RCBillingInfoStatus
    {
        RCBillingInfoStatusUnpaid,
	    RCBillingInfoStatusPaid,
	    RCBillingInfoStatusExpired,
	    RCBillingInfoStatusNone
    }
}
