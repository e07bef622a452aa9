/*
 * Plain data for in-game notification messages, each with optional start and end times, text ids
 * and parameters, per-language raw text, links and a badge flag. Start and end times are parsed
 * from strings on first request and cached.
 */
using System.Collections.Generic;

public class NotificationData
{
    public class Message
    {
        public class LocalizedString
        {
            public string language;
            public string text;
        }

        // data
        public string uuid;
        public string start_time;
        public string end_time;
        public string icon_id;
        public string string_id;
        public string[] string_params;
        public Dictionary<string, string> raw_string;  // a map of LocalizedString
        public string detail_string_id;
        public string[] detail_string_params;
        public string forum_url;
        public string deep_link;
        public bool badge;

        // derived properties
        private long m_startTimeMS = -1;
        /// <summary>
        /// A value of -1 in the backing field means not parsed yet, so parsing happens only on the
        /// first call. An empty or null string caches 0, so it is not looked at again.
        /// </summary>
        public long GetStartTimeMS()
        {
            if (m_startTimeMS < 0)
            {
                if (string.IsNullOrEmpty(start_time))
                    m_startTimeMS = 0;
                else
                    m_startTimeMS = DkUtil.ParseTimeToSyncMS(start_time);
            }
            return m_startTimeMS;
        }

        private long m_endTimeMS = -1;
        /// <summary>
        /// Same caching as GetStartTimeMS, applied to the end time.
        /// </summary>
        public long GetEndTimeMS()
        {
            if (m_endTimeMS < 0)
            {
                if (string.IsNullOrEmpty(end_time))
                    m_endTimeMS = 0;
                else
                    m_endTimeMS = DkUtil.ParseTimeToSyncMS(end_time);
            }
            return m_endTimeMS;
        }

        public string GetLocalizedRawString()
        {
            string str = null;
            // Tries the current language code first and falls back to "en". Returns null when
            // neither key exists.
            if (raw_string.TryGetValue(StringTables.LanguageCode, out str))
                return str;

            raw_string.TryGetValue("en", out str);
            return str;
        }
    }

    // data
    public Message[] messages;
}
