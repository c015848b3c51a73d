/*
 * Carries one participant's survey responses: the general meeting answers, the refs of the people
 * voted for, the answers asked in one-to-one meetings, the chosen feelings and the
 * self-reflection. It also holds details of the submitting request, such as token, network id and
 * agent. It is plain data with no behaviour.
 */
using System;
using System.Collections.Generic;

namespace Portals.Models
{
    public class ParticipateAnswer
    {
        public string IsMeetingStartOnTimeAnswer { get; set; }
        public string FormId { get; set; }
        public int Rating { get; set; }
        public string Email { get; set; }
        public decimal MeetingScore { get; set; }
        public DateTime SubmittedDate { get; set; }

        public string MissingAnswer { get; set; }
        public string MeetingStartAnswer { get; set; }
        public bool IsInMeeting { get; set; }
        public string EffectiveMeetingAnswer { get; set; }

        public List<string> VoteRefIds { get; set; }

        public string DoYouKnowMeetingKindAnswer1to1 { get; set; }
        public string MeetingKindAnswer1to1 { get; set; }
        public string OtherMeetingKindAnswer1to1 { get; set; }
        public string MeetingAdvanceAnswer1to1 { get; set; }
        public string QuestionsNotAnswerAnswer1to1 { get; set; }
        public List<string> MeetingFeelingAnswer { get; set; }
        public string OtherMeetingAdvanceAnswer1to1 { get; set; }

        public string TypeFormToken { get; set; }
        public string TypeFormNetworkId { get; set; }
        public string TypeFormAgent { get; set; }
        public string SelfReflection { get; set; }
    }
}
