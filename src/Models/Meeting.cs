/*
 * The stored meeting: the calendar event's identifier, times and zone, plus survey, campaign,
 * report and recurrence fields. It has two navigation properties, Participate through the
 * Organizer column and MeetingType through MeetingtypeId. Both are virtual, so EF may load them
 * lazily on first access.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class Meeting
    {
        public int Id { get; set; }
        /// <summary>
        /// MeetingID is a text column apart from Id, the integer key by convention.
        /// </summary>
        public string MeetingID { get; set; }
        public string Subject { get; set; }
        public string Status { get; set; }
        public string Location { get; set; }
        public string timeZone { get; set; }
        public string ServiceEmail { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// A separate column from EndDate, so both an end time and a UTC end time can be stored.
        /// </summary>
        public DateTime? EnddateUTC { get; set; }
        public DateTime? RecurrenceId { get; set; }
        public DateTime? MailDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? Duration { get; set; }
        public int? MeetingtypeId { get; set; }
        /// <summary>
        /// Holds a Participate Id. The ForeignKey attribute below ties it to the Participate
        /// navigation.
        /// </summary>
        public int? Organizer { get; set; }
        public bool? isFewParticpants { get; set; }
        public string formId { get; set; }
        public string SurvayLink { get; set; }
        public int? camaginId { get; set; }
        public int? finalcamaginId { get; set; }
        public string SGMessageID { get; set; }
        public string TemplateSent { get; set; }
        public int? MeetingOverAllRating { get; set; }
        public decimal? MeetingOverAllScore { get; set; }
        /// <summary>
        /// RecurringMeeting is a nullable bool on the row itself, apart from the RecurringMeetings
        /// table's rows.
        /// </summary>
        public bool? RecurringMeeting { get; set; }
        public string RecurringDay { get; set; }
        public string RecurringFrequancy { get; set; }
        public int? RecurringInterval { get; set; }
        public DateTime? RecurringUntilDate { get; set; }

        /// <summary>
        /// Without this attribute EF would not pair the navigation with Organizer and would expect
        /// a key column of its own naming.
        /// </summary>
        [ForeignKey("Organizer")]
        public virtual Participate Participate { get; set; }
        [ForeignKey("MeetingtypeId")]
        public virtual MeetingType MeetingType { get; set; }
    }
}
