using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using MimeKit;

namespace Portals.Models
{
    /// <summary>
    /// One invitation read from the service mailbox: the mail's details and its calendar event, in
    /// the form ManageData.SaveInvitation stores. Dates are wall times in the event's own zone,
    /// except EndDateUTC.
    /// </summary>
    public class Invitation
    {
        public Invitation(string sysMail)
        {
            ServiceMail = sysMail;
            Organizer = new List<MailAddress>();
            EmailReception = new List<MailAddress>();
            RecurrenceRule = new RecurrenceRule();
        }

        public string Provider { get; set; }
        public string FolderName { get; set; }
        public string SubjectText { get; set; }
        public string UniqueID { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public string Location { get; set; }
        public string TimeZone { get; set; }
        public string ServiceMail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime RecurrenceId { get; set; }
        public DateTime EndDateUTC { get; set; }
        public DateTime CanceledOccuranceStartDate { get; set; }
        public DateTime MailDate { get; set; }
        public DateTime TempStartDate { get; set; }
        public DateTime TempEndDate { get; set; }
        public int Duration { get; set; }
        public bool isFewParticpants { get; set; }
        public bool IsRecurring { get; set; }
        public bool IsOccuranceUpdated { get; set; }
        public bool IsOccuranceCanceled { get; set; }
        /// <summary>
        /// One entry, the event's organizer. EmailReception holds the other attendees, without the
        /// organizer and without the service mailbox, so the callers' sizes count people only.
        /// </summary>
        public List<MailAddress> Organizer { get; set; }
        public List<MailAddress> EmailReception { get; set; }
        public RecurrenceRule RecurrenceRule { get; set; }

        public void ExtractMailMessage(MimeMessage message)
        {
            MailDate = message.Date.LocalDateTime;
        }

        public void ExtractEvent(CalendarEvent ev)
        {
            Provider = ev.Calendar?.ProductId ?? "";
            UniqueID = ev.Uid;
            Subject = ev.Summary;
            Location = ev.Location;
            // A request without STATUS is a confirmed meeting (the callers read Status unchecked).
            Status = ev.Status ?? "CONFIRMED";
            // Floating times (no zone) are taken as UTC.
            TimeZone = ev.DtStart.TzId ?? "UTC";
            var end = ev.DtEnd ?? ev.DtStart.Add(ev.EffectiveDuration);
            TempStartDate = ev.DtStart.Value;
            TempEndDate = InZone(end);
            StartDate = TempStartDate;
            EndDateUTC = end.AsUtc;
            Duration = (int)(end.AsUtc - ev.DtStart.AsUtc).TotalMinutes;
            if (ev.RecurrenceIdentifier != null)
            {
                RecurrenceId = InZone(ev.RecurrenceIdentifier.StartTime);
            }
            IsRecurring = ev.RecurrenceRule != null;

            var organizer = new MailAddress { Address = Address(ev.Organizer?.Value), Name = ev.Organizer?.CommonName };
            Organizer.Add(organizer);
            foreach (var attendee in ev.Attendees)
            {
                var address = Address(attendee.Value);
                if (!string.Equals(address, ServiceMail, StringComparison.OrdinalIgnoreCase) && !string.Equals(address, organizer.Address, StringComparison.OrdinalIgnoreCase))
                {
                    // ROLE defaults to REQ-PARTICIPANT (RFC 5545); only OPT-PARTICIPANT is optional.
                    EmailReception.Add(new MailAddress { Address = address, Name = attendee.CommonName, Role = attendee.Role == "OPT-PARTICIPANT" ? "Optional" : "Required" });
                }
            }
        }

        /// <summary>
        /// What ExtractEvent reads is common to Google, Microsoft and other calendars (each names
        /// its zone in TZID: Google by IANA id, Outlook by Windows id, both taken by TimeZoneInfo).
        /// Google's mail subject names the event as well, and stands in when it has no SUMMARY.
        /// </summary>
        public void Integrate(CalendarEvent ev, IntegrationType type)
        {
            if (type == IntegrationType.Google && string.IsNullOrEmpty(Subject))
            {
                Subject = SubjectText;
            }
        }

        /// <summary>
        /// A cancelled occurrence of a series: its date (midnight) is what the callers compare with
        /// the stored occurrences' start dates.
        /// </summary>
        public void CancelOccurance(CalendarEvent ev)
        {
            IsOccuranceCanceled = true;
            CanceledOccuranceStartDate = InZone(ev.RecurrenceIdentifier.StartTime).Date;
        }

        /// <summary>
        /// Fills RecurrenceRule as ManageRecurringMeeting reads it: Frequancy "Daily", "Weekly",
        /// "Monthly" (or "Yearly", which sets up nothing), Days as ";"-separated DayOfWeek names
        /// (the start's weekday when the rule names none), UntilDate in the event's zone.
        /// </summary>
        public void ExtractRecurringMeeting(CalendarEvent ev)
        {
            var rule = ev.RecurrenceRule;
            RecurrenceRule.Frequancy = rule.Frequency.ToString();
            RecurrenceRule.Interval = rule.Interval;
            RecurrenceRule.Days = rule.ByDay.Any() ? string.Join(";", rule.ByDay.Select(c => c.DayOfWeek).Distinct()) : ev.DtStart.DayOfWeek.ToString();
            // An offset stays in front of its day, e.g. "2Tuesday" for the second Tuesday.
            RecurrenceRule.ByDay = rule.ByDay.Any() ? string.Join(";", rule.ByDay.Select(c => c.Offset + c.DayOfWeek.ToString())) : RecurrenceRule.Days;
            RecurrenceRule.Weeks = string.Join(";", rule.ByWeekNo);
            RecurrenceRule.Months = string.Join(";", rule.ByMonth);
            RecurrenceRule.ByMonthDay = string.Join(";", rule.ByMonthDay);
            if (rule.Until != null)
            {
                RecurrenceRule.UntilDate = InZone(rule.Until);
            }
        }

        // The wall time of a calendar date in the event's zone (UNTIL and RECURRENCE-ID may be in UTC).
        DateTime InZone(CalDateTime date)
        {
            return date.TzId == null || date.TzId == TimeZone || !date.HasTime ? date.Value : date.ToTimeZone(TimeZone).Value;
        }

        static string Address(Uri uri)
        {
            var text = uri?.OriginalString ?? "";
            return text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? text.Substring(7) : text;
        }
    }

    /// <summary>
    /// The event's RRULE. UntilDate with Ticks 0 means the rule has no end.
    /// </summary>
    public class RecurrenceRule
    {
        public string Frequancy { get; set; }
        public string ByDay { get; set; }
        public string Days { get; set; }
        public string Weeks { get; set; }
        public string Months { get; set; }
        public string ByMonthDay { get; set; }
        public int Interval { get; set; }
        public DateTime UntilDate { get; set; }
    }
}
