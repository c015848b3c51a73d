using System;
using static Portals.Models.ManageData;

/// <summary>
/// Time zone conversions for a meeting's zone, computed locally with TimeZoneInfo. The zone may be
/// named by Windows id ("Eastern Standard Time", Outlook) or IANA id ("America/New_York", Google),
/// whichever of the two the system lists.
/// </summary>
public static class MailHelper
{
    public static DateTime GetUtcTime(DateTime local, string timeZone)
    {
        return GetTimeZoneDBObject(local, timeZone).UniversalTime;
    }

    public static DateTimeWithZone GetTimeZoneDBObject(DateTime time, string timeZone)
    {
        TimeZoneInfo zone;
        string otherId;
        if (!TimeZoneInfo.TryFindSystemTimeZoneById(timeZone, out zone)
            && !((TimeZoneInfo.TryConvertIanaIdToWindowsId(timeZone, out otherId) || TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZone, out otherId))
                 && TimeZoneInfo.TryFindSystemTimeZoneById(otherId, out zone)))
        {
            throw new TimeZoneNotFoundException("Unknown time zone: " + timeZone);
        }
        return new DateTimeWithZone(time, zone);
    }

    /// <summary>
    /// The id under which the system knows the zone, to be stored as the meeting's zone.
    /// </summary>
    public static string GetCurrentTimeZoneByRegion(DateTimeWithZone time)
    {
        return time.TimeZone.Id;
    }
}
