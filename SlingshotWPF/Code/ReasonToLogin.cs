/*
 * Reasons for a login; None is -1, so an unset field holds 0, JoiningSession.
 */
namespace SlingshotWPF.Code
{
    public enum ReasonToLogin
    {
        None = -1,
        JoiningSession,
        GettingRecentAndUpcomingSessions,
        CreatingSession,
        SchedulingSession
    }
}
