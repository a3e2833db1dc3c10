/*
 * Holds the details of one session: port, session ID and host are set once by the constructor and
 * only readable afterwards, while the phone number, phone-friendly session ID and password are
 * public fields that any code may set.
 */
namespace SlingshotWPF.Code.Bean {
    public class Session {
        public string PhoneNumber;

        private readonly string _ssp_port;
        public string ssp_port {
            get { return _ssp_port; }
        }

        public string SessionIdPhoneFriendly;

        private readonly string _sessionID;
        public string sessionID {
            get { return _sessionID; }
        }

        public string Password;

        private readonly string _ssp_host;
        public string ssp_host {
            get { return _ssp_host; }
        }

        /// <summary>
        /// Stores the three values as given, with no checks, so nulls pass through.
        /// </summary>
        public Session(string ssp_port, string sessionID, string ssp_host) {
            this._ssp_port = ssp_port;
            this._sessionID = sessionID;
            this._ssp_host = ssp_host;
        }
    }
}
