/*
 * Adds dias days to a date and moves a weekend result forward to the following Monday; only
 * Saturday and Sunday are shifted.
 */
using System;

namespace ElreTo.Utils.Extensions
{
    static class DateTimeExtensions
    {
        internal static DateTime GetWorkingDay(this DateTime data, int dias)
        {
            var novaData = data.AddDays(dias);
            // Example: Friday plus 1 lands on Saturday, and the extra 2 days give Monday.
            if (novaData.DayOfWeek == DayOfWeek.Saturday)
            {
                novaData = novaData.AddDays(2);
            }
            else
            {
                if (novaData.DayOfWeek == DayOfWeek.Sunday)
                {
                    novaData = novaData.AddDays(1);
                }
            }
            return novaData;
        }
    }
}
