/*
 * Extension helpers, chiefly for truncating a DateTime to midnight on the first day of its month.
 */
using Portals.Models;
using System;

namespace ManagmentLibrary.Repository.Helper
{
    public static class Extensions
    {
        public static DateTime CurrentMonth(this DateTime value)
        {
            // The time of day is dropped and Kind becomes Unspecified, so day 17 at 14:30 becomes
            // day 1 at 00:00.
            return new DateTime(value.Year, value.Month,1);
        }
        public static int Duration(this int time, FinalResultModel finalResult)
        {
            return   0;
        }
    }
}
