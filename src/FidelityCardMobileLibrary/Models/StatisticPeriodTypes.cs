/*
 * Statistics periods: 0 is All, 1 to 9 are calendar or day ranges, and 10 is Interval.
 */
namespace FidelityCardMobileLibrary.Models
{
    public enum StatisticPeriodTypes
    {
        All = 0,
        ThisWeek = 1,
        ThisMonth = 2,
        ThisYear = 3,
        Last7Days = 4,
        Last30Days = 5,
        Last60Days = 6,
        Last90Days = 7,
        Last180Days = 8,
        Last365Days = 9,
        Interval = 10
    }
}
