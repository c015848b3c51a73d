/*
 * Plain data holders with no logic. FinalResultModel gathers one meeting's report figures, its
 * participant lists and per-key answer lists. ReminderModel pairs a list of meetings with a minute
 * count. CustomKeyPairValue carries a key with two values whose types vary independently.
 */
using System.Collections.Generic;
using Models;

namespace Portals.Models
{
    /// <summary>
    /// The figures of one meeting's final report.
    /// </summary>
    public class FinalResultModel
    {
        public Meeting Meeting { get; set; }
        /// <summary>
        /// Counts of participants. Values such as MeetingCompletion are decimals set by whatever
        /// fills the model; nothing here ties them to these counts.
        /// </summary>
        public int SubmittedParticpant { get; set; }
        public int TotalParticipates { get; set; }
        public int ActualInMeetingParticpantCount { get; set; }
        public decimal MeetingCompletion { get; set; }
        public decimal overallGetTheyNeed { get; set; }
        public decimal overallMeetingStartOnTime { get; set; }
        /// <summary>
        /// Both flags default to false, unlike MeetingCanSendReport, which starts true.
        /// </summary>
        public bool IsAllSubmitted { get; set; }
        public bool HasMagicWand { get; set; }
        // Below 10 participants no rate is checked, so the report may go out.
        public bool MeetingCanSendReport { get; set; } = true;
        public string MagicWand { get; set; }
        public string FeelingRecuringMeeting { get; set; }
        public string MeetingTimeRecuring { get; set; }
        public string WhatTheyNeeded { get; set; }
        public string Energized { get; set; }
        public string Curious { get; set; }
        public string Productive { get; set; }
        public string Fine { get; set; }
        public string Overwhelmed { get; set; }
        public string Stuck { get; set; }
        public string Disengaged { get; set; }
        /// <summary>
        /// TotalParticpant holds Participate rows, while the two lists after it hold MeetingUser
        /// rows, which carry each participant's answers for this meeting.
        /// </summary>
        public List<Participate> TotalParticpant { get; set; }
        public List<MeetingUser> ScoresParticpant { get; set; }
        public List<MeetingUser> AllInMeetingParticpants { get; set; }
        public List<EMOJIAnswer> emojiAnswers { get; set; }
        /// <summary>
        /// Each int key maps to its own list of strings. A key that is absent has no entry rather
        /// than an empty list, unless the filler adds one.
        /// </summary>
        public Dictionary<int, List<string>> ParticpantThumbUp { get; set; }
        public Dictionary<int, List<string>> ParticpantEmoji { get; set; }
    }

    public class ReminderModel
    {
        public List<Meeting> Meetings { get; set; }
        /// <summary>
        /// An int count of minutes with no unit conversion here.
        /// </summary>
        public int MinuteToTimeOut { get; set; }
    }

    public class CustomKeyPairValue<TKey, TValue, TValue2>
    {
        /// <summary>
        /// Key, Value and Value2 take three separate type parameters, so the two values need not
        /// share a type.
        /// </summary>
        public TKey Key { get; set; }
        public TValue Value { get; set; }
        public TValue2 Value2 { get; set; }
    }
}
