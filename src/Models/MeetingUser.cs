/*
 * Links one participant to one meeting and stores what that participant gave for it. That covers
 * role, vote, rating, score, reflection, survey answers with the 1to1 set among them, survey
 * tokens and mail message ids.
 */
using System;

namespace Models
{
    public class MeetingUser
    {
        public int Id { get; set; }
        /// <summary>
        /// MeetingId has no navigation property, so loading the meeting takes a separate query.
        /// </summary>
        public int? MeetingId { get; set; }
        public int? ParticipateId { get; set; }
        /// <summary>
        /// IsOrganizer is non-nullable and defaults to false. IsInMeeting is nullable, so null
        /// means not set.
        /// </summary>
        public bool IsOrganizer { get; set; }
        public bool? IsInMeeting { get; set; }
        public string ParticpantRole { get; set; }
        public int? VoteResult { get; set; }
        public string VoteRefId { get; set; }
        public int? MeetingRating { get; set; }
        public decimal? MeetingScore { get; set; }
        public string SelfReflection { get; set; }
        public DateTime? SubmitDate { get; set; }
        public string IsMeetingStartOnTimeAnswer { get; set; }
        public string EffectiveMeetingAnswer { get; set; }
        public string MissingMeetingAnswer { get; set; }
        public string MeetingFeelingAnswer { get; set; }
        public string MeetingAdvanceAnswer1to1 { get; set; }
        public string OtherMeetingAdvanceAnswer1to1 { get; set; }
        public string DoYouKnowMeetingKindAnswer1to1 { get; set; }
        public string MeetingKindAnswer1to1 { get; set; }
        public string OtherMeetingKindAnswer1to1 { get; set; }
        public string QuestionsNotAnswerAnswer1to1 { get; set; }
        public string TypeFormToken { get; set; }
        public string TypeFormNetworkId { get; set; }
        public string TypeFormAgent { get; set; }
        public string SGMessageID { get; set; }
        public string SGFinalReportMessageID { get; set; }

        /// <summary>
        /// No ForeignKey attribute is needed here. EF's convention pairs navigation Participate
        /// with ParticipateId, the navigation name plus Participate's key name.
        /// </summary>
        public virtual Participate Participate { get; set; }
    }
}
