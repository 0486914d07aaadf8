using System;

namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// 服務時脈
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// 現在時間
        /// </summary>
        DateTime GetNow();

        /// <summary>
        /// 取得現在時間
        /// </summary>
        public static DateTime GetNow(IClock? clock)
        {
            // With no clock, local time (DateTime.Now) is used, not UTC.
            if (clock == null) return DateTime.Now;

            return clock.GetNow();
        }
    }
}
