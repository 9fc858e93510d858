/*
 * Checks whether a time falls between Monday and Saturday, from 08:00 up to but not including
 * 20:00; 19:59 passes and 20:00 does not.
 */
using System;
namespace FenreTia.Helpers.Extensions
{
    public static class DateTimeExtension
    {
        public static bool IsInWorkingDateTime(this DateTime dateTime)
        {
            return !dateTime.DayOfWeek.Equals(DayOfWeek.Sunday) && (dateTime.Hour >= 8 && dateTime.Hour < 20);
        }
    }
}
