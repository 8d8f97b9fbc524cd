/*
 * Holds a guild name fixed at construction, along with a mutable, optional kiosk location ID and a
 * last-update timestamp.
 */
using System;

namespace ESOTradeDesktop
{
    class SelfGuildKioskInfo
    {
        public readonly String GuildName;

        /// <summary>
        /// Null when no location is set.
        /// </summary>
        public Nullable<Int32> KioskLocationID
        {
            get;
            set;
        }

        public Int32 LastUpdateTimeStamp
        {
            get;
            set;
        }

        public SelfGuildKioskInfo(String guildName)
        {
            this.GuildName = guildName;
        }
    }
}
