/*
 * Asks the server to start a sharing session with a GET that carries the user, device, login token
 * and upper-cased session ID. It reshapes the JSON reply into a dictionary of string dictionaries
 * for the callback. When "results" equals "true" in any letter case, the result always holds
 * "Original", the serialized "message". When "message.mdns_records" is present, it also holds the
 * parsed mirroring and audio service records, the password and, for app sharing with a non-zero
 * handle, that handle. Any other "results" value reports failure with the raw response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SlingshotWPF.Code
{
    class StartSharingCommand : BaseCommand, ICommand
    {
        private readonly string user_id;
        private readonly string device_id;
        private readonly string login_token;
        private readonly string session_id;
        public readonly Sharing type;
        /// <summary>
        /// Zero means no handle, and a zero value is never put into the result.
        /// </summary>
        private readonly int HWND;

        public StartSharingCommand(string user_id, string device_id, string login_token, string session_id, Sharing type, int HWND)
        {
            this.user_id = user_id;
            this.device_id = device_id;
            this.login_token = login_token;
            this.session_id = session_id;
            this.type = type;
            this.HWND = HWND;
        }
        public int GetHWND()
        {
            return HWND;
        }

        /// <summary>
        /// Flattens one service record into string pairs. The "publish_name", "host", "port" and
        /// "host_name" keys are always added, and the TXT keys added depend on recordType. Keys
        /// missing from the JSON become null values, not exceptions. The record token itself is
        /// indexed directly, so it must be non-null.
        /// </summary>
        private Dictionary<string, string> parsemDNSRecord(JToken record, mDNSRecordType recordType)
        {
            Dictionary<string, string> records = new Dictionary<string, string>();
            records.Add("publish_name", (string)record["publish_name"]);
            records.Add("host", (string)record["host"]);

            // Without a "TXT" object, only the four common keys are added.
            if (recordType == mDNSRecordType.kmDNSRecordTypeMirroring)
            {
                var txt = record["TXT"];
                
                if (txt != null)
                {
                    // Each branch adds distinct keys, and the branches exclude each other, so Add
                    // never meets a duplicate, even though "pw" appears in both sets.
                    records.Add("pw", (string)txt["pw"]);
                    records.Add("srcvers", (string)txt["srcvers"]);
                    records.Add("deviceId", (string)txt["deviceId"]);
                    records.Add("rmodel", (string)txt["rmodel"]);
                    records.Add("model", (string)txt["model"]);
                    records.Add("features", (string)txt["features"]);
                }
            }
            else if (recordType == mDNSRecordType.kmDNSRecordTypeAudio)
            {
                var txt = record["TXT"];

                if (txt != null)
                {
                    records.Add("md", (string)txt["md"]);
                    records.Add("ch", (string)txt["ch"]);
                    records.Add("cn", (string)txt["cn"]);
                    records.Add("ss", (string)txt["ss"]);
                    records.Add("sr", (string)txt["sr"]);
                    records.Add("rmodel", (string)txt["rmodel"]);
                    records.Add("am", (string)txt["am"]);
                    records.Add("sv", (string)txt["sv"]);
                    records.Add("tp", (string)txt["tp"]);
                    records.Add("da", (string)txt["da"]);
                    records.Add("vs", (string)txt["vs"]);
                    records.Add("vn", (string)txt["vn"]);
                    records.Add("txtvers", (string)txt["txtvers"]);
                    records.Add("et", (string)txt["et"]);
                    records.Add("sf", (string)txt["sf"]);
                    records.Add("pw", (string)txt["pw"]);
                }
            }

            records.Add("port", (string)record["port"]);
            records.Add("host_name", (string)record["host_name"]);
            
            return records;
        }

        public void process(ICommandCallback callback)
        {
            var slingshotBaseURLString = CommandUtility.BaseURLString;
            var url = slingshotBaseURLString + "/startSharing";

            url += "?user_id=" + HttpUtility.UrlEncode(this.user_id);
            url += "&device_id=" + HttpUtility.UrlEncode(this.device_id);
            url += "&login_token=" + HttpUtility.UrlEncode(this.login_token);
            // The session ID is sent upper-cased, e.g. "ab12cd" becomes "AB12CD".
            url += "&sessionID=" + HttpUtility.UrlEncode(this.session_id.ToUpper());
            
            
            // Only the endpoint is logged, keeping the login token out of the log.
            SlingshotLog.WriteLine(slingshotBaseURLString + "/startSharing", SlingshotLog.Level.Debug);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";

            string responseString;
            ProcessNetworkRequest(request, out responseString, this, callback, true);

            if (responseString == null)
                return;

            var json = JObject.Parse(responseString);

            // A missing "results" gives null through the ?. operator, which fails the comparison
            // and falls to the error branch; "True" and "TRUE" both count as success.
            if ("true" == ((string)json["results"])?.ToLower())
            {
                // The capacity is only an initial size; up to five entries can be added.
                var dictResult = new Dictionary<string, Dictionary<string, string>>(3);
                
                var messageToken = json["message"];
                
                string serializedMessage = JsonConvert.SerializeObject(messageToken);
                var dictOrignalData = new Dictionary<string, string>();
                dictOrignalData.Add("Original", serializedMessage);

                // Without "mdns_records", the callback receives only the "Original" entry.
                var mdnsRecords = json["message"]["mdns_records"];

                if (mdnsRecords != null)
                {
                    var mirroringRecord = mdnsRecords["_airplay._tcp"];
                    var audioRecord = mdnsRecords["_raop._tcp"];

                    var password = (string)json["message"]["air_play_password"];

                    // Both "_airplay._tcp" and "_raop._tcp" records must be present here, since
                    // parsemDNSRecord indexes them directly.
                    Dictionary<string, string> mirroringData = parsemDNSRecord(mirroringRecord, mDNSRecordType.kmDNSRecordTypeMirroring);
                    Dictionary<string, string> audioData = parsemDNSRecord(audioRecord, mDNSRecordType.kmDNSRecordTypeAudio);

                    dictResult.Add("MirroringData", mirroringData);
                    dictResult.Add("AudioData", audioData);
                    Dictionary<string, string> passwordDict = new Dictionary<string, string>(1);
                    passwordDict.Add("password", password);
                    dictResult.Add("Password", passwordDict);
                    // The handle is added only for app sharing with a non-zero value, stored as a
                    // decimal string, e.g. 1312 becomes "1312".
                    if (type == Sharing.kSharingApp && HWND != 0)
                    {
                        Dictionary<string, string> hwndDict = new Dictionary<string, string>(1);
                        hwndDict.Add("HWND", HWND.ToString());
                        dictResult.Add("HWND", hwndDict);
                    }
                }
                dictResult.Add("Original", dictOrignalData);
                callback.CommandDidFinishSuccessfully(this, dictResult);
            }
            else
            {
                // Failure passes two nulls plus the raw response text.
                callback.CommandDidFailWithError(this, null, null, responseString);
            }
        }

        /// <summary>
        /// Selects which TXT key set parsemDNSRecord reads.
        /// </summary>
        private enum mDNSRecordType
        {
            kmDNSRecordTypeMirroring,
            kmDNSRecordTypeAudio
        }
    }
}
