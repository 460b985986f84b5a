using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;
using Melvezo;

namespace WaterToss
{
    /// <summary>
    /// A server-defined event window, keyed by Id in ServerInfo.events.
    /// </summary>
    public class ServerEventInfo
    {
        public string Id;
        public DateTime BeginTime;
        public DateTime EndTime;
        public string Msg;

        public static ServerEventInfo From(ParseObject parseObject)
        {
            return new ServerEventInfo
            {
                Id = parseObject.GetOrDefault<string>("Id"),
                BeginTime = parseObject.GetOrDefault<DateTime>("BeginTime"),
                EndTime = parseObject.GetOrDefault<DateTime>("EndTime"),
                Msg = parseObject.GetOrDefault<string>("Message"),
            };
        }
    }

    /// <summary>
    /// Server-tuned settings plus throttle timestamps. Periods are in seconds unless the name says
    /// minutes.
    /// </summary>
    public class ServerInfo
    {
        public const string TOOLTIP_SHOP = "ShopButtonTooltip";
        public const string TOOLTIP_REVIEW = "Review";
        public DateTime RecentQueryPermitTime;
        public DateTime RecentRefreshStatusTime;
        public string AppVersion;
        public string RecentAppVersion;
        public int NotificationPeriodMinute = 1440;    // one day
        public int HeartSendLimitMinutes = 1440;       // before the same friend can get another heart
        public float RefreshStatusMinimumPeriod = 10.0f;
        public float QueryPermitMinimumPeriod = 10.0f;
        public float RefreshStatusPeriod = 900.0f;
        public int MaxWaterAmount = 100;
        public string NoticeMessage = string.Empty;
        public Dictionary<string, ServerEventInfo> events = new Dictionary<string, ServerEventInfo>();

        public void UpdateQueryPermitTime()
        {
            RecentQueryPermitTime = DateTime.UtcNow;
        }

        public void UpdateRefreshStatusTime()
        {
            RecentRefreshStatusTime = DateTime.UtcNow;
        }

        /// <summary>
        /// The timestamps start at DateTime.MinValue, so the first check always passes.
        /// </summary>
        public bool CanQueryPermit()
        {
            return DateTime.UtcNow.Subtract(RecentQueryPermitTime).TotalSeconds > QueryPermitMinimumPeriod;
        }

        public bool CanRefreshStatus()
        {
            // Automatic refresh waits RefreshStatusPeriod (900 s by default). A manual refresh
            // only needs RefreshStatusMinimumPeriod (10 s).
            return DateTime.UtcNow.Subtract(RecentRefreshStatusTime).TotalSeconds > RefreshStatusPeriod;
        }

        public bool CanRefreshStatusManually()
        {
            return DateTime.UtcNow.Subtract(RecentRefreshStatusTime).TotalSeconds > RefreshStatusMinimumPeriod;
        }

        /// <summary>
        /// Replaces all events. A null list leaves the set empty, and a duplicate Id keeps the last
        /// one.
        /// </summary>
        public void SetEventsFromParse(List<ParseObject> parseObjectList)
        {
            events.Clear();

            if (null == parseObjectList)
            {
                return;
            }

            for (int i = 0; i < parseObjectList.Count; i++)
            {
                ServerEventInfo eventInfo = ServerEventInfo.From(parseObjectList[i]);

                events.AddOrUpdate(eventInfo.Id, eventInfo);
            }
        }

        public ServerEventInfo FindEvent(string eventId)
        {
            return events.GetOrDefault(eventId);
        }
    }

}
