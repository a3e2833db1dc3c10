/*
 * Declares callbacks for session connect and disconnect, a time difference in precise and
 * imprecise forms, and video state transitions.
 */
namespace SlingshotWPF.Code.Controller
{
    public interface ISessionListener
    {
        void DidReceiveSessionConnect(SlingshotWPF.Code.Bean.Session session);
        void DidReceiveSessionDisconnect(SlingshotWPF.Code.Bean.Session session);
        void DidReceiveTimeDiff(long preciseSeconds, long preciseMicroSeconds, double impreciseSeconds);
        void DidReceiveVideoStateChange(uint oldVideoState, uint newVideoState);
    }
}
