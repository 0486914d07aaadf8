namespace PelsaRex.LibX.Core
{
    /// <summary>
    /// 定義系統用常數
    /// </summary>
    public static class Defines
    {
        /// <summary>
        /// Both sentinels equal -1, so their values cannot tell them apart.
        /// </summary>
        public const int NotDefineValue = -1;

        public const int NotFindIndex = -1;

        /// <summary>
        /// 中華民國元年(西元紀年)
        /// </summary>
        public const int ChinaYearAfterDC = 1911;

        /// <summary>
        /// 一年中最大月數
        /// </summary>
        public const int MaxMonthInYear = 12;

        /// <summary>
        /// 一個月中最大天數
        /// </summary>
        public const int MaxDayInMonth = 31;

        public const int MaxDayInWeek = 7;

        public const int DCYearBias = 2000;

    }
}
