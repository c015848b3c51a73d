/*
 * Entity classes mapped by the Entity context. Each maps to a table named after its class, except
 * Setting, whose table is Settings. Links between tables are plain nullable int columns with no
 * navigation properties, so joins are written by hand in queries.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class MeetingType
    {
        /// <summary>
        /// A property named Id is the primary key by EF convention; the same holds for every class
        /// here.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class Streak
    {
        public int Id { get; set; }
        public int? ParticipateId { get; set; }
        public int? MeetingId { get; set; }
        public int? TypeId { get; set; }
        public int? Value { get; set; }
        /// <summary>
        /// Nullable bool, so a stored null is distinct from false.
        /// </summary>
        public bool? isActive { get; set; }
        public DateTime? StreakDate { get; set; }
        public string Description { get; set; }
    }

    public class EMOJIAnswer
    {
        public int Id { get; set; }
        public int? ParticpantId { get; set; }
        public int? MeetingId { get; set; }
        public string Emoji { get; set; }
    }

    public class Log
    {
        public int Id { get; set; }
        public DateTime? LogDate { get; set; }
        public string Text { get; set; }
    }

    public class CanceledMeetingOccurance
    {
        public int Id { get; set; }
        public int? MeetingId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? CanceledDate { get; set; }
        public bool? IsSeriesCanceled { get; set; }
        public string CanceledType { get; set; }
    }

    public class RecurringMeeting
    {
        public int Id { get; set; }
        public int? MeetingId { get; set; }
        /// <summary>
        /// The same fields as Invitation's RecurrenceRule, made nullable for storage.
        /// </summary>
        public string Frequancy { get; set; }
        public int? Interval { get; set; }
        public string Days { get; set; }
        public string ByDay { get; set; }
        public string Weeks { get; set; }
        public string Months { get; set; }
        public string ByMonthDay { get; set; }
        public DateTime? UntilDate { get; set; }
    }

    /// <summary>
    /// The attribute overrides the class-name table, naming it Settings. Name is the key that
    /// Configuration's indexer is documented to look up.
    /// </summary>
    [Table("Settings")]
    public class Setting
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public enum MeetingPortalEnums
    {
        /// <summary>
        /// The values start at 1, so the enum's default 0 matches no member.
        /// </summary>
        finalcamaginClosed = 1,
        started = 2
    }
}
