using System;
using System.Collections.Generic;
using System.Globalization;

public static class ExtensionMethods
{
    const string Format12h = "MM/dd/yyyy hh:mm tt";

    /// <summary>
    /// Replaces every tag (the key, such as "[NAME]") with its value.
    /// </summary>
    public static string ParseTags(this string content, Dictionary<string, string> tags)
    {
        foreach (var tag in tags)
        {
            content = content.Replace(tag.Key, tag.Value);
        }
        return content;
    }

    /// <summary>
    /// Removes the markers themselves and keeps what stands between them.
    /// </summary>
    public static string Remove(this string content, params string[] markers)
    {
        foreach (var marker in markers)
        {
            content = content.Replace(marker, "");
        }
        return content;
    }

    /// <summary>
    /// Cuts every section from start to end, both markers included.
    /// </summary>
    public static string RemoveRange(this string content, string start, string end)
    {
        int from;
        while ((from = content.IndexOf(start, StringComparison.Ordinal)) >= 0)
        {
            int to = content.IndexOf(end, from, StringComparison.Ordinal);
            if (to < 0)
            {
                break;
            }
            content = content.Remove(from, to + end.Length - from);
        }
        return content;
    }

    public static bool IsNotNull(this object value)
    {
        return value != null;
    }

    /// <summary>
    /// The date as it reads on a 12-hour clock, to the minute.
    /// </summary>
    public static DateTime To12Datetime(this DateTime date)
    {
        return DateTime.ParseExact(date.ToFormat12h(), Format12h, CultureInfo.InvariantCulture);
    }

    public static string ToFormat12h(this DateTime date)
    {
        return date.ToString(Format12h, CultureInfo.InvariantCulture);
    }
}
