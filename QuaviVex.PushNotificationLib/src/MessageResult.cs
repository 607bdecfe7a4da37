/*
 * Holds one received push message and renders it as multi-line text: the fixed fields always
 * appear, one per line, while Notification and Data are appended only when present.
 */
using System;
using System.Collections.Generic;

namespace QuaviVex.PushNotificationLib
{
    public class MessageResult
    {
        public String CollapseKey { get; set; }
        public String MessageId { get; set; }
        public String MessageType { get; set; }
        public String From { get; set; }
        public String To { get; set; }
        public long SentTime { get; set; }
        public int Priority { get; set; }
        public object Notification { get; set; }
        public IDictionary<String, String> Data { get; set; }

        public MessageResult() { }

        public override string ToString()
        {
            string message = "CollapseKey: " + CollapseKey + "\nMessageId: " + MessageId + "\nMessageType: " + MessageType + "\nFrom: "
                + From + "\nTo: " + To + "\nSentTime: " + SentTime + "\nPriority: " + Priority;
            if (Notification != null)
            {
                message += "\nNotification: " + Notification;
            }
            // Data pairs print as KeyValuePair text, so {a:1, b:2} gives "Data: [[a, 1], [b, 2]]"
            // followed by a newline; an empty dictionary is left out entirely.
            if (Data != null && Data.Count > 0)
            {
                message += "\nData: [" + string.Join(", ", Data) + "]\n";
            }
            return message;
        }

    }
}
