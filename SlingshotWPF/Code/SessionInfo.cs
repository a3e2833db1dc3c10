/*
 * Holds one session's id, description, phone number, server-supplied date text, a DateTime and a
 * flag for whether the session lies ahead. Date and Time split the DateTime into culture-formatted
 * short strings for display. A static list is shared by all instances for recent and upcoming
 * sessions, and nothing in this class fills it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization; // for CultureInfo
using System.Windows.Markup;
using Newtonsoft.Json.Linq; // for parsing json
using System.Web; // for HttpUtility for decoding session JSON
using System.Windows;

namespace SlingshotWPF.Code
{
    public class SessionInfo
    {
        //put all sessions from the past 24 hours and upcoming in here
        public static List<SessionInfo> RecentAndUpcomingSessions;
        private DateTime _DateTime;
        private string _Description;
        private string _Id;
        private bool _IsUpcoming;
        private string _PhoneNumber;
        private string _ServerHumanDateTimeString;

        public DateTime DateTime
        {
            get
            {
                return _DateTime;
            }
            set
            {
                _DateTime = value;
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        public string Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        public bool IsUpcoming
        {
            get
            {
                return _IsUpcoming;
            }
            set
            {
                _IsUpcoming = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                return _PhoneNumber;
            }
            set
            {
                _PhoneNumber = value;
            }
        }

        public string ServerHumanDateTimeString
        {
            get
            {
                return _ServerHumanDateTimeString;
            }
            set
            {
                _ServerHumanDateTimeString = value;
            }
        }

        //just a helper return date and time separately for wpf app

        public string Date
        {
            get
            {
                // ToShortDateString and ToShortTimeString use the current culture's short
                // patterns, so the same DateTime can render differently on differently configured
                // machines.
                return _DateTime.ToShortDateString();
            }
        }

        public string Time
        {
            get
            {
                return _DateTime.ToShortTimeString();
            }
        }

        /// <summary>
        /// Leaves every field at its default: null strings, false, and DateTime.MinValue, which
        /// Date and Time then format as that minimum value.
        /// </summary>
        public SessionInfo()
        {
        }

        /// <summary>
        /// Sets four of the six stored values through their properties; PhoneNumber and
        /// ServerHumanDateTimeString stay null until assigned separately.
        /// </summary>
        public SessionInfo(string id, string description, bool isUpcoming, DateTime dateTime)
        {
            Id = id;
            Description = description;
            IsUpcoming = isUpcoming;
            DateTime = dateTime;
        }
    }
}
