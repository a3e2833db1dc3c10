/*
 * Holds one user's account and call-session state, filled by LoadFromDictionary from an account
 * response, by LoadFromUserListDict from a user-list entry, by LoadFromClientList from a call
 * client-list entry, or by Json.NET through the short JsonProperty keys. Most call-state setters
 * store a value only when it changes and then queue a UserListener callback on the WPF dispatcher.
 * Those callbacks run on the UI thread after the setter returns and read the backing field at that
 * later time. Avatar and IsGuest raise property-change notices for bindings instead. Equality goes
 * by device key, and two account helpers build a settings link and decide whether to offer a plan
 * choice.
 */
using System;

using Newtonsoft.Json;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading;


namespace SlingshotWPF.Code
{
    public class RCUser : RCObjectBase
    {
        /// <summary>
        /// Receives the queued change callbacks and may be null, in which case each queued callback
        /// does nothing. It must be set before a change for that change to be reported.
        /// </summary>
        public IRCUserListener UserListener { get; set; }

        public string authtoken { get; set; }
        /// <summary>
        /// These short JSON keys are the same ones LoadFromClientList reads by hand, so both paths
        /// fill the same properties.
        /// </summary>
        [JsonProperty("uid")]
        public string userID { get; set; }
        [JsonProperty("did")]
        public string deviceID { get; set; }
        [JsonProperty("dpk")]
        public string devicePK { get; set; }
        [JsonProperty("un")]
        public string fullName { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        /// <summary>
        /// LoadFromDictionary resets this to None before reading billing_info, and
        /// ShouldShowChoosePlan decides on it.
        /// </summary>
        public RCBillingInfoStatus billingStatus { get; set; }
        public int subscriptionPlanID { get; set; }

        public string billingPlanName { get; set; }

        public bool isVerified { get; set; }

        private bool _isMutedBySessionUser = false;
        public bool isMutedBySessionUser
        {
            get { return _isMutedBySessionUser; }

            set
            {
                    // Unlike the other notifying setters, this one has no change check, so every
                    // assignment queues a callback even when the value is unchanged.
                    _isMutedBySessionUser = value;
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (UserListener != null)
                        {
                            SlingshotLog.WriteLine("UserListener.RCUserDidMute", SlingshotLog.Level.Debug);
                            UserListener.RCUserDidMute(this, _isMuted);
                        }
                    }));
            }
        }

        private string _AvatarUrl;
        [JsonProperty("avatar")]
        public string AvatarUrl { get { return _AvatarUrl; } set {
            // Comparing first means assigning the same URL again neither raises a notice nor
            // starts another image load.
            if (_AvatarUrl!=value) { 
                _AvatarUrl = value;
                NotifyPropertyChanged("AvatarUrl");
                // The image load runs later on the UI thread and reads _AvatarUrl when it runs, so
                // after two quick changes both queued loads use the newest URL.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    Avatar = AvatarCache.GetImageFromUrl(_AvatarUrl);
                }));
            }
        } }

        private BitmapImage _Avatar;
        public BitmapImage Avatar { get { return _Avatar; } set { if(_Avatar != value) {
                _Avatar = value;
                NotifyPropertyChanged("Avatar");
            }
        } }
        
        public bool isAccountAdmin { get; set; }

        public RCUserType UserType { get; set; }

        public string Location { get; set; }

        private string _DisplayName;
        /// <summary>
        /// The explicit value wins over fullName. For example, with _DisplayName null and fullName
        /// "Ann Lee" the result is "Ann Lee", and it is null when both are null.
        /// </summary>
        public string DisplayName { get { 
                string retVal = null;
                if (_DisplayName != null) {
                    retVal = _DisplayName;

                } else if (fullName != null)
                {
                    retVal = fullName;
                }    
                return retVal;
            }

            set { _DisplayName = value; }
        }
        
        public bool isHost { get; set; }

        private bool _IsGuest;
        public bool IsGuest { get { return _IsGuest; } set { if (_IsGuest!=value) {
                    _IsGuest = value;
                    NotifyPropertyChanged("IsGuest");
                }} }
        public string sharingDeviceName { get; set; }

        public int audioStreamID { get; set; }

        public int averageAmplitude { get; set; }

        private int _voiceRating;
        public int voiceRating
        {
            get { return _voiceRating; }
            set
            {
                if (_voiceRating != value)
                {
                    _voiceRating = value;
                    // Without a WPF Application the new rating is still stored, but no listener is
                    // told.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            if (this.UserListener != null)
                            {
                                UserListener.RCUserDidChangeVoiceRating(this, _voiceRating);
                            }
                        }));
                    }
                }
            }
        }

        public int _videoStreamID;
        [JsonProperty("vid")]
        public int videoStreamID
        {
            get { return _videoStreamID; }
            set
            {
                if (_videoStreamID != value)
                {
                    _videoStreamID = value;
                    Application.Current.Dispatcher.BeginInvoke(
                    new ThreadStart(() =>
                        {
                            if (this.UserListener != null)
                            {
                                // The flag is true when a stream id other than StreamID.None is
                                // set, so setting the id back to None reports the camera as
                                // disconnected.
                                this.UserListener.RCUserDidConnectCamera(this, _videoStreamID != (int)StreamID.None);
                            }
                        }
                    ));
                }
            }
        }

        private bool _isHeld;
        [JsonProperty("h")]
        public bool isHeld
        {
            get { return _isHeld; }
            set
            {
                if (_isHeld != value)
                {
                    _isHeld = value;
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (this.UserListener != null)
                        {
                            this.UserListener.RCUserDidHold(this, _isHeld);
                        }
                    }
                    ));
                }
            }
        }

        private bool _isMuted;
        [JsonProperty("m")]
        public bool isMuted
        {
            get { return _isMuted; }
            set
            {
                if (_isMuted != value)
                {
                    _isMuted = value;
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (this.UserListener != null)
                        {
                            SlingshotLog.WriteLine("UserListener.RCUserDidMute", SlingshotLog.Level.Debug);
                            this.UserListener.RCUserDidMute(this, _isMuted);
                        }
                    }
                    ));
                }
            }
        }

        private bool _isAudioConnected;
        [JsonProperty("ac")]
        public bool isAudioConnected
        {
            get { return _isAudioConnected; }
            set
            {
                if (_isAudioConnected != value)
                {
                    _isAudioConnected = value;
                    // This change is only logged, and no listener callback is queued.
                    SlingshotLog.WriteLine("UserListener.isAudioConnected: " + this.isAudioConnected, SlingshotLog.Level.Debug);
                }
            }
        }

        private bool _isVideoConnected;
        [JsonProperty("vc")]
        public bool isVideoConnected
        {
            get { return _isVideoConnected; }
            set
            {
                // The value is only stored, with no listener callback or property-change notice.
                if(_isVideoConnected!=value) { 
                    _isVideoConnected = value;
                }
            }
        }

        private bool _isVideoSharing;
        [JsonProperty("vs")]
        public bool isVideoSharing
        {
            get { return _isVideoSharing; }
            set
            {
                if (_isVideoSharing != value)
                {
                    _isVideoSharing = value;
                    Application.Current.Dispatcher.BeginInvoke(new ThreadStart(() =>
                    {
                        if (this.UserListener != null)
                        {
                            this.UserListener.RCUserDidBeginSharing(this, _isVideoSharing);
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Both stream ids go through their properties. The videoStreamID setter therefore queues a
        /// dispatcher callback here only if StreamID.None differs from the field's default of zero.
        /// </summary>
        public RCUser()
        {
            audioStreamID = (int)StreamID.None;
            videoStreamID = (int)StreamID.None;
            UserType = RCUserType.RCUserTypeDefault;
        }

        /// <summary>
        /// Returns 1 after reading a non-null response and 0 for null, in which case nothing
        /// changes. Fields come from the nested message.account_info object, with authtoken at the
        /// top level.
        /// </summary>
        public Int32 LoadFromDictionary(dynamic dict)
        {
            Int32 retVal = 0;
            if(dict != null)
            {
                // Resetting first keeps a status from an earlier load from surviving a response
                // that has no usable billing_info.
                billingStatus = RCBillingInfoStatus.RCBillingInfoStatusNone;

                authtoken = (String)dict["authtoken"];
                userID = (String)dict["message"]["id"];
                state = (String)dict["message"]["account_info"]["state"];
                city = (String)dict["message"]["account_info"]["city"];
                email = (String)dict["message"]["account_info"]["email"];
                firstName = (String)dict["message"]["account_info"]["first_name"];
                lastName = (String)dict["message"]["account_info"]["last_name"];
                fullName = (String)dict["message"]["account_info"]["full_name"];
                AvatarUrl = (String)dict["message"]["account_info"]["avatar"];
                isVerified = (Boolean)dict["message"]["account_info"]["verified"];
                isAccountAdmin = (Boolean)dict["message"]["account_info"]["account_admin"];

                var billingInfo = dict["message"]["account_info"]["billing_info"];

                // The cast expects Json.NET tokens. An empty billing_info object has no values, so
                // the status stays None.
                if (billingInfo != null && ((Newtonsoft.Json.Linq.JToken)billingInfo).HasValues)
                {
                    // A status that cannot be read as a string lands in the catch, and a text
                    // other than paid, expired or unpaid leaves the None set above.
                    try
                    {
                        string status = (string)billingInfo["status"];
                        if (status != null)
                        {
                            if (String.Equals(status, "paid", StringComparison.Ordinal))
                            {
                                billingStatus = RCBillingInfoStatus.RCBillingInfoStatusPaid;
                            }
                            else if (String.Equals(status, "expired", StringComparison.Ordinal))
                            {
                                billingStatus = RCBillingInfoStatus.RCBillingInfoStatusExpired;
                            }
                            else if (String.Equals(status, "unpaid", StringComparison.Ordinal))
                            {
                                billingStatus = RCBillingInfoStatus.RCBillingInfoStatusUnpaid;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        billingStatus = RCBillingInfoStatus.RCBillingInfoStatusNone;
                    }
                }

                retVal = 1;
            }
            return retVal;
        }

        /// <summary>
        /// Reads flat keys from one user-list entry and returns 1, or returns 0 for null without
        /// changing anything.
        /// </summary>
        public Int32 LoadFromUserListDict(dynamic dict)
        {
            Int32 retVal = 0;
            if (dict != null)
            {
                userID = (string)dict["id"];
                state = (string)dict["state"];
                city = (string)dict["city"];
                email = (string)dict["email"];
                firstName = (string)dict["first_name"];
                lastName = (string)dict["last_name"];
                fullName = (string)dict["full_name"];
                AvatarUrl = (string)dict["avatar"];
                // An entry without full_name falls back to its name key, so fullName and
                // DisplayName still have a value.
                if (fullName == null)
                {
                    fullName = (string)dict["name"];
                }
                retVal = 1;
            }
            return retVal;
        }

        /// <summary>
        /// The flags arrive as integers, and Convert.ToBoolean treats any nonzero value as true, so
        /// 0 gives false and 1 or 2 give true. Because the setters compare first, reloading an
        /// existing user with a listener reports only the flags that changed.
        /// </summary>
        public void LoadFromClientList(dynamic dict)
        {
            if (dict != null)
            {
                userID = (string)dict["uid"];
                // Setting DisplayName here makes it take precedence over fullName from then on.
                DisplayName = (string)dict["un"];
                devicePK = (string)dict["dpk"];

                audioStreamID = (int)dict["aid"];
                videoStreamID = (int)dict["vid"];

                isHeld = Convert.ToBoolean((int)dict["h"]);
                isMuted = Convert.ToBoolean((int)dict["m"]);
                isVideoConnected = Convert.ToBoolean((int)dict["vc"]);
                isAudioConnected = Convert.ToBoolean((int)dict["ac"]);
                isVideoSharing = Convert.ToBoolean((int)dict["vs"]);

                IsGuest = Convert.ToBoolean((int)dict["isGuest"]);
                isHost = Convert.ToBoolean((int)dict["isHost"]);
                Location = (string)dict["location"];
                AvatarUrl = (string)dict["avatar"];
                // A failure reading dn leaves sharingDeviceName null instead of aborting the load.
                try
                {
                    sharingDeviceName = (string)dict["dn"];
                }
                catch (Exception)
                {
                    sharingDeviceName = null;
                }
                try
                {
                    // A guest_type other than phone or native, or a missing one, leaves UserType
                    // as it was. A fresh object therefore keeps the default set by the
                    // constructor.
                    string guestType = (string)dict["guest_type"];

                    if (String.Equals(guestType, "phone", StringComparison.Ordinal))
                    {
                        UserType = RCUserType.RCUserTypePhone;
                    }
                    else if (String.Equals(guestType, "native", StringComparison.Ordinal))
                    {
                        UserType = RCUserType.RCUserTypeNative;
                    }
                }
                catch (Exception)
                {
                    UserType = RCUserType.RCUserTypeDefault;
                }
            }
        }

        /// <summary>
        /// Two users match when their device keys are equal in a case-sensitive ordinal compare,
        /// and two null keys count as equal. user must not be null, and this overload does not
        /// replace object.Equals.
        /// </summary>
        public bool Equals(RCUser user)
        {
            if (string.Equals(this.devicePK, user.devicePK, StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }

        public bool Equals(String devicePK)
        {
            if (string.Equals(this.devicePK, devicePK, StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }

        public string MyAccountURL()
        {
            String encodedUrlString = null;
            // Only an exact ordinal match of the base URL selects the first settings address, and
            // any other base URL uses the second.
            if (String.Equals(CommandUtility.BaseURLString, "https://api-dev.service.example", StringComparison.Ordinal))
            {
                encodedUrlString = @"https://account-dev.service.example/settings?id=";
            }
            else
            {
                encodedUrlString = @"https://account.service.example/settings?id=";
            }

            // The query holds the auth token and user id and is appended to the address only in
            // encoded form.
            string stringToEncode = @"tkn=";
            stringToEncode += this.authtoken;
            stringToEncode = stringToEncode + @"&uid=" + this.userID + @"&pw=1";

            // Copying the char array gives two bytes per character in the machine's byte order,
            // which is UTF-16 on Windows. For example, "tkn=" has 4 chars, which become 8 bytes
            // and then 12 Base64 characters.
            byte[] bytes = new byte[stringToEncode.Length * sizeof(char)];
            System.Buffer.BlockCopy(stringToEncode.ToCharArray(), 0, bytes, 0, bytes.Length);
            string base64Str = Convert.ToBase64String(bytes);
            string urlStr = encodedUrlString + base64Str;
            SlingshotLog.WriteLine("My Account url: " + encodedUrlString, SlingshotLog.Level.Debug);
            return urlStr;
        }

        /// <summary>
        /// This is true only for a verified, non-guest account admin whose billing status is None,
        /// zero or Expired. For example, a verified admin with an Expired status gets true, while
        /// the same user with a Paid status gets false.
        /// </summary>
        public bool ShouldShowChoosePlan()
        {
            if (((billingStatus == RCBillingInfoStatus.RCBillingInfoStatusNone) && isVerified) ||
                (billingStatus == 0 && isVerified) ||
                (billingStatus == RCBillingInfoStatus.RCBillingInfoStatusExpired && isVerified))
            {
                if (!this.IsGuest && isAccountAdmin)
                {
                    return true;                           
                }
            }            
            return false;
        } 
    }
}
