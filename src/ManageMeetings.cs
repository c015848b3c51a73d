/*
 * Builds the data behind a meeting's final survey report and the tag maps that fill its templates.
 * GetFinalReportData loads the meeting by formId and counts its participant rows into completion,
 * magic wand, start-on-time and got-what-they-needed figures. For a typed meeting that is not
 * one-to-one, it adds two-month trends for the recurring series through QuickStats and
 * checkFeelingEmojiRecuring, which open their own database context. The GetTags overloads turn a
 * meeting or a finished FinalResultModel into placeholder-to-value maps. The rest are helpers for
 * survey timeouts, storing a sent message id and checking submission or report state through the
 * inherited unit-of-work members.
 */
using DAL;
using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using static Models.EnumModel;
using Task = System.Threading.Tasks.Task;

namespace Portals.Models
{
    public class ManageMeetings : BaseManageMeetings
    {
        #region Final Report
        /// <summary>
        /// Reads only, saving nothing. The counts all come from one list of participant rows for
        /// the meeting, so the figures agree with each other.
        /// </summary>
        public FinalResultModel GetFinalReportData(string formId)
        {
            FinalResultModel Result = new FinalResultModel();
            Result.Meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);

            var MeetingUsers = _unitOfWorkParticpantMeeting.DoWork.List(c => c.MeetingId == Result.Meeting.Id);
            var SubmittedParticipates = MeetingUsers.Count(c => c.SubmitDate.HasValue);
            var NotThereParticipates = MeetingUsers.Count(c => c.IsMeetingStartOnTimeAnswer == "I wasn't there");

            // Organizers and required participants count toward completion whether or not they
            // submitted. Optional participants count only once they submit.
            var OrganziserAndRequired = MeetingUsers.Count(c => c.ParticpantRole == "Organizer" || c.ParticpantRole == "Required");
            var OptionalSubmitted = MeetingUsers.Count(c => c.ParticpantRole == "Optional" && c.SubmitDate.HasValue);
            var AttendedParticipates = SubmittedParticipates - NotThereParticipates;

            Result.SubmittedParticpant = SubmittedParticipates;

            decimal MeetingCompletion = 0m;
            // Example: one organizer, three required and one of two optional participants
            // submitted, with three submissions in all, gives 3*100/(4+1) = 60.0. With nobody to
            // count, completion is reported as 100.
            if (OrganziserAndRequired + OptionalSubmitted == 0)
                MeetingCompletion = 100;
            else
                MeetingCompletion = Math.Round((decimal)(SubmittedParticipates * 100) /( OrganziserAndRequired + OptionalSubmitted), 1);

            Result.MeetingCompletion = MeetingCompletion;
            // True when every participant row has a SubmitDate, including the case of no rows at
            // all (0 == 0).
            Result.IsAllSubmitted = MeetingUsers.Count() == SubmittedParticipates;
            Result.TotalParticpant = MeetingUsers.Select(c => c.Participate).ToList();
            Result.TotalParticipates = MeetingUsers.Count();

            Result.emojiAnswers = _unitOfWorkEMOJIAnswer.DoWork.List(c => c.MeetingId == Result.Meeting.Id).ToList();

            // This is the share of submitters who wrote a non-blank magic wand answer, rounded to
            // a whole percent and kept as a string. For example, 2 of 5 gives "40". With no
            // submitter the divisor is 1, so the share is "0" rather than NaN.
            var magicWandPercentage = Math.Round(((MeetingUsers.Where(c => c.MissingMeetingAnswer != null && c.MissingMeetingAnswer.Trim().Length > 0).Count()) / (double)Math.Max(1, MeetingUsers.Where(c => c.SubmitDate.HasValue).Count())) * 100).ToString();

            // Unlike the percentage above, any non-null answer sets this, even one that is blank
            // after trimming.
            Result.HasMagicWand = MeetingUsers.Count(c => c.MissingMeetingAnswer != null) != 0;

            // Keyed by participant id, so each participant may appear only once per meeting;
            // ToDictionary throws on a repeated key. Votes are stored as one ';'-separated string,
            // and a null string gives an empty list.
            Result.ParticpantThumbUp = MeetingUsers.ToDictionary(c => c.ParticipateId.Value,
                c =>
                {
                    if (c.VoteRefId != null)
                        return c.VoteRefId.Split(';').ToList();
                    else
                        return new List<string>();
                });

            Result.ParticpantEmoji = MeetingUsers.ToDictionary(c => c.ParticipateId.Value,
               c =>
               {
                   if (c.MeetingFeelingAnswer != null)
                       return c.MeetingFeelingAnswer.Split(';').ToList();
                   else
                       return new List<string>();
               });

            // Math.Round on a double gives "0" for zero, so this string test picks the "no
            // reflections" text for both no answers and no submitters.
            if (magicWandPercentage == "0")
                Result.MagicWand = Templates.TdTemplateGenerator("myMagic", true, "There were no magic wand reflections.");
            else
                Result.MagicWand = Templates.TdTemplateGenerator("myMagic", true, $"{magicWandPercentage}% added Magic Wand reflections.");

            // A null MeetingtypeId also passes the first test, because null != OneToOne is true,
            // so the inner check is what keeps untyped meetings out of the recurring lookups.
            if (Result.Meeting.MeetingtypeId != (int)MeetingTypeEnum.OneToOne)
            {
                if (Result.Meeting.MeetingtypeId != null)
                {
                    // Both helpers match on the string MeetingID across occurrences rather than on
                    // the row key Id.
                    var QuickStat = QuickStats(Result.Meeting.MeetingID);
                    Result.FeelingRecuringMeeting = checkFeelingEmojiRecuring(Result.Meeting.MeetingID);
                    Result.MeetingTimeRecuring = QuickStat.Item1;
                    Result.WhatTheyNeeded = QuickStat.Item2;
                }
            }

            Result.ScoresParticpant = MeetingUsers.Where(c => c.IsInMeeting.Value).ToList();
            Result.AllInMeetingParticpants = MeetingUsers.ToList();
            Result.ActualInMeetingParticpantCount = MeetingUsers.Where(c => c.IsInMeeting.Value && c.SubmitDate.HasValue).Count();

            // Clamped to at least 1 so the value can serve as a divisor without a zero.
            Result.ActualInMeetingParticpantCount = Result.ActualInMeetingParticpantCount == 0 ? 1 : Result.ActualInMeetingParticpantCount;

            // Example: 4 "Yes" answers from submitters and 5 attended give 4*100/5 = 80.0. With no
            // attendee the divisor becomes 1, so the share is the raw count times 100.
            var gotWhatTheyNeedCount = MeetingUsers.Count(c => c.EffectiveMeetingAnswer == "Yes" && c.SubmitDate.HasValue);
            int attendedDivisor = AttendedParticipates;
            if (attendedDivisor <= 0)
                attendedDivisor = 1;

            Result.overallGetTheyNeed = (Math.Round(gotWhatTheyNeedCount * 100m / attendedDivisor, 1));


            // overallMeetingStartOnTime
            if (MeetingUsers.Count(c => !string.IsNullOrEmpty(c.IsMeetingStartOnTimeAnswer) && c.IsMeetingStartOnTimeAnswer != "I wasn't there") < 2)
            {
                // participants not enough
                Result.overallMeetingStartOnTime = -1;
            }
            else
            {
                // Only "Yes" answers from participants marked as in the meeting count, while the
                // divisor is the attended total from above.
                var startedOnTimeCount = MeetingUsers.Count(c => c.IsMeetingStartOnTimeAnswer == "Yes" && c.IsInMeeting.Value);
                Result.overallMeetingStartOnTime = (Math.Round(startedOnTimeCount * 100m / AttendedParticipates, 1));
            }


            // Who may receive the report depends on meeting size. Example: 12 participants with 3
            // submissions give 25.0%, which is allowed, but 2 give 16.7%, which is not. Meetings
            // under 10 participants leave MeetingCanSendReport as the model set it.
            if(Result.TotalParticipates >= 25)
            {
                Result.MeetingCanSendReport =  Result.SubmittedParticpant >= 5 ? true : false;

            }
            else if(Result.TotalParticipates >= 10 && Result.TotalParticipates < 25)
            {
                 var percentage = Math.Round(((decimal)Result.SubmittedParticpant / Result.TotalParticipates) * 100, 1);
                Result.MeetingCanSendReport = percentage >= 20 ? true : false;
                 
            }

            return Result;

        }

        /// <summary>
        /// Returns the most common feeling sentence for a recurring series over the last two
        /// months, or an empty string when there are no occurrences or the top emoji matches no
        /// keyword.
        /// </summary>
        protected string checkFeelingEmojiRecuring(string meetingid)
        {
            var startDay = DateTime.Today.AddMonths(-2);

            var emojiKeyWordstring = "";
            var emojiKeyWord = "";
            // The context is disposed at the end of the using block. Emoji answers are still read
            // through _unitOfWorkEMOJIAnswer inside the loop, giving one query per
            // meeting-participant pair.
            using (var context = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                // Only non-cancelled occurrences that have a survey form and share this MeetingID
                // are joined with their participant rows.
                var queryResult = from meeting in context.Meetings
                         join meetingUser in context.MeetingUsers
                         on meeting.Id equals meetingUser.MeetingId
                         where meeting.StartDate >= startDay &&
                         meeting.MeetingID == meetingid && meeting.RecurringMeeting.Value && !meeting.Status.Equals("CANCELLED") &&
                         meeting.formId != null
                         select new { meeting, meetingUser };

                var getMeetingids = queryResult.Select(c => new { 
                    
                    id = c.meeting.Id , 
                    particpantid = c.meetingUser.ParticipateId 
                                                                }).ToList();

                if (getMeetingids !=null &&  getMeetingids.Count > 0)
                {
                    foreach (var item in getMeetingids)
                    {

                        var allEmoji = _unitOfWorkEMOJIAnswer.DoWork.List(c => c.MeetingId == item.id && c.ParticpantId == item.particpantid).Select(c => c.Emoji).ToList();
                        foreach (var emojiItem in allEmoji)
                        {
                            // Each emoji is appended after "; ", so the string starts with a
                            // separator and every piece after splitting keeps a leading space.
                            emojiKeyWordstring = emojiKeyWordstring + "; " + emojiItem;

                        }
                       
                    }

                    // Collects every keyword list from the emoji lookup into one flat list,
                    // skipping entries whose Should list is null.
                    var getresult = EnumExtentions.GetEnumEmojiLookup().Select(c => new { c.Value });
                    List<string> emojiemotions = new List<string>();
                    foreach (var item in getresult)
                    {
                        if(item != null && item.Value.Should != null)
                        emojiemotions.AddRange(item.Value.Should);
                    }


                    // Skip(1) drops the empty piece in front of the first separator. GroupBy keeps
                    // first-seen order and OrderByDescending is stable, so tied emojis stay in the
                    // order they were first recorded.
                    var CurrentWinAllEmojis = emojiKeyWordstring.Split(';').Skip(1).GroupBy(c => c).Select(c =>
                     new
                     {
                         Key = c.Key,
                         count = c.Count(),
                     }).OrderByDescending(c => c.count);

                    var currentWinning = CurrentWinAllEmojis.FirstOrDefault();

                    //emojiemotions contains any keyword of emojiKeyWordstring
                    if ((CurrentWinAllEmojis != null && CurrentWinAllEmojis.Count() > 0) && (emojiemotions != null && emojiemotions.Count() > 0))
                    {

                        // Only the top emoji is tested against the keywords; if none contains it,
                        // emojiKeyWord stays empty.
                        string match = emojiemotions.FirstOrDefault(stringToCheck => stringToCheck.Contains(CurrentWinAllEmojis.FirstOrDefault().Key));

                        if (!string.IsNullOrEmpty(match))
                        {

                            string winningString = "";
                            int winningEmojiCount = 0;

                            // Every emoji whose count equals the top count is a winner, so ties
                            // produce a list.
                            foreach (var item in CurrentWinAllEmojis)
                            {
                               
                                if (currentWinning.count == item.count)
                                {
                                    winningEmojiCount++;
                                    winningString = winningString + " , " + item.Key;
                                }

                            }
                            string winningStringReturn = "";
                            
                            // Removing every space turns " ,  happy ,  calm" into ",happy,calm",
                            // and Remove(0, 1) below then drops the leading comma to give
                            // "happy,calm". Spaces inside an emoji name are removed as well.
                            winningString = System.Text.RegularExpressions.Regex.Replace(winningString, " ", string.Empty).Trim();

                            if(winningEmojiCount == 0)
                            {
                                winningStringReturn = "there is no sentiment ";
                            }
                            else
                            {
                                winningStringReturn = winningString.Remove(0, 1);
                            }
                            

                            // The verb is plural when more than one emoji tied for first.
                            emojiKeyWord =  (winningEmojiCount > 1) ? ($"For the past 3 months, the most common feeling about these meetings have been " + winningStringReturn) : ($"For the past 3 months, the most common feeling about these meetings has been " + winningStringReturn);



                        }
                    }



                }
            }
            return emojiKeyWord;
        }

        /// <summary>
        /// Returns the on-time and got-what-they-needed percentages, as whole-number strings,
        /// across submitted answers for the series over the last two months.
        /// </summary>
        protected (string, string) QuickStats(string meetingid)
        {
            var startDay = DateTime.Today.AddMonths(-2);
            int MeetingTimeTotalScore = 0;
            int EffectiveMeetingTotalScore = 0;
            int TotalParticpantAnswers = 0;
            int TotalParticpantNotThere = 0;
            using (var context = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var queryResult = from meeting in context.Meetings
                                  join meetingUser in context.MeetingUsers
                                  on meeting.Id equals meetingUser.MeetingId
                                  where meeting.StartDate >= startDay &&
                                  meeting.MeetingID == meetingid && meeting.RecurringMeeting.Value && !meeting.Status.Equals("CANCELLED") &&
                                  meetingUser.SubmitDate!=null &&
                                  meeting.formId != null
                                  select new { meeting, meetingUser };

           // The join already limits rows to submitted answers, so every count below is over
           // submitters only.
           var submittedAnswers = queryResult.Select(c => new {meetingUser = c.meetingUser }).ToList();

                TotalParticpantAnswers = submittedAnswers.Count();

                MeetingTimeTotalScore = submittedAnswers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == "Yes" ? 1 : 0);

                TotalParticpantNotThere = submittedAnswers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == null ? 0 : c.meetingUser.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0);

                EffectiveMeetingTotalScore = submittedAnswers.Sum(c => c.meetingUser.EffectiveMeetingAnswer == null ? 0 : c.meetingUser.EffectiveMeetingAnswer.Equals("Yes") ? 1 : 0);
                

            }

            var onTimeScore = Math.Round(((double)MeetingTimeTotalScore / (TotalParticpantAnswers - TotalParticpantNotThere)) * 100);
            var whatTheyNeededScore = Math.Round(((double)EffectiveMeetingTotalScore / (TotalParticpantAnswers - TotalParticpantNotThere)) * 100);
        
            var onTime = onTimeScore.ToString() != "NaN" ? onTimeScore.ToString() : "0";

            var whatTheyNeeded = whatTheyNeededScore.ToString() != "NaN" ? whatTheyNeededScore.ToString() : "0";

            return (onTime,whatTheyNeeded);

        }



        /// <summary>
        /// Collects HTML snippets of the magic wand answers from participants whose emoji answer
        /// contains the given emoji text. It uses a substring match and counts each participant
        /// once.
        /// </summary>
        protected string GetMagicWands(string emoji,int meetingid)
        {
            var MagicWand = _unitOfWorkEMOJIAnswer.DoWork.List(c => c.MeetingId == meetingid).Where(c => c.Emoji.Contains(emoji)).Select(c=>c.ParticpantId).Distinct();

            string MagicWandComments = "";
            foreach (var particpntid in MagicWand)
            {
                var Particpant = _unitOfWorkParticpantMeeting.DoWork.FirstOrDefault(c => c.ParticipateId == particpntid && c.MeetingId == meetingid);
                // Blank or null answers are skipped. Each kept answer is HTML-encoded before it
                // goes into the markup, and an empty string comes back when nothing qualifies.
                if (!string.IsNullOrEmpty((Particpant.MissingMeetingAnswer != null) ? Particpant.MissingMeetingAnswer.Trim() : Particpant.MissingMeetingAnswer))
                    MagicWandComments += "<div class='dot-comment'><span style='font-size:8px; position: relative;top: -4px;'>&#11044;</span>  \"" + WebUtility.HtmlEncode(Particpant.MissingMeetingAnswer) + "\"</div>";
            }

            return MagicWandComments;
        }

        /// <summary>
        /// The closing time is EndDate plus the survey timeout for the meeting type. Unlisted or
        /// null types add 0 minutes. Example: an end time of 14:00 with a 30-minute setting shows
        /// "02:30PM" followed by the time zone.
        /// </summary>
        protected Dictionary<string, string> GetTags(Meeting meetingObject, int particpantcount)
        {
            int TimeOut = 0;
            if (meetingObject.MeetingtypeId != null)
                switch (meetingObject.MeetingtypeId)
                {
                    case (int)MeetingTypeEnum.OneToOne:
                        // The setting must be numeric text, otherwise int.Parse throws and no tags
                        // are built.
                        TimeOut = int.Parse(Configuration.Instance["ONE_TO_ONE_SURVEY_TIMEOUT"]);
                        break;
                    case (int)MeetingTypeEnum.GroupMeeting:
                        TimeOut = int.Parse(Configuration.Instance["SURVEY_TIMEOUT"]);
                        break;
                    case (int)MeetingTypeEnum.BigMeeting:
                        TimeOut = int.Parse(Configuration.Instance["BIG_MEETING_SURVEY_TIMEOUT"]);
                        break;
                }

            // Only the subject is HTML-encoded; the organizer name and other values go in as they
            // are.
            var TemplateTags = new Dictionary<string, string>()
            {
                { "[MEETINGNAME]", WebUtility.HtmlEncode(meetingObject.Subject)},
                { "[MEETINGORGANIZER]", meetingObject.Participate.Name},
                { "[MEETINCLOSING]",meetingObject.EndDate.Value.AddMinutes(TimeOut).ToString("hh:mmtt") +"  "+meetingObject.timeZone},
                { "[FORMID]", meetingObject.formId},
                { "[MEETINGEFFECTIVE]", meetingObject.MeetingOverAllScore.ToString()},
                { "[MEETINGRATING]", meetingObject.MeetingOverAllRating.ToString()},
                { "[RECURRING]", meetingObject.RecurringMeeting == null || meetingObject.RecurringMeeting.Value == false ? "N" : "Y" },
                { "[MEETINGDATE]",meetingObject.StartDate.Value.ToString("MMMM dd, yyyy")},
                { "[MEETINGTIME]", meetingObject.StartDate.Value.ToString("hh:mmtt") + " " + meetingObject.timeZone},
                { "[PARTICIPANTNUMBERS]", particpantcount.ToString()}
            };

            return TemplateTags;
        }

        /// <summary>
        /// Same timeout rule as the overload above, but the time format has a space ("02:30 PM").
        /// It adds the report figures, so it expects a FinalResultModel from GetFinalReportData.
        /// </summary>
        protected Dictionary<string, string> GetTags(FinalResultModel FinalReportObject)
        {
            int TimeOut = 0;
            var meetingObject = FinalReportObject.Meeting;
            if (FinalReportObject.Meeting.MeetingtypeId != null)
                switch (FinalReportObject.Meeting.MeetingtypeId)
                {
                    case (int)MeetingTypeEnum.OneToOne:
                        TimeOut = int.Parse(Configuration.Instance["ONE_TO_ONE_SURVEY_TIMEOUT"]);
                        break;
                    case (int)MeetingTypeEnum.GroupMeeting:
                        TimeOut = int.Parse(Configuration.Instance["SURVEY_TIMEOUT"]);
                        break;
                    case (int)MeetingTypeEnum.BigMeeting:
                        TimeOut = int.Parse(Configuration.Instance["BIG_MEETING_SURVEY_TIMEOUT"]);
                        break;
                }

            var TemplateTags = new Dictionary<string, string>()
            {
                { "[MEETINGNAME]", WebUtility.HtmlEncode(meetingObject.Subject)},
                { "[MEETINGORGANIZER]", meetingObject.Participate.Name},
                { "[MEETINCLOSING]",meetingObject.EndDate.Value.AddMinutes(TimeOut).ToString("hh:mm tt") +"  "+meetingObject.timeZone},
                { "[FORMID]", meetingObject.formId},
                { "[MEETINGEFFECTIVE]", meetingObject.MeetingOverAllScore.ToString()},
                { "[MEETINGRATING]", meetingObject.MeetingOverAllRating.ToString()},
                { "[RECURRING]", meetingObject.RecurringMeeting == null || meetingObject.RecurringMeeting.Value == false ? "N" : "Y" },
                {"[MAGICWANDREFLECTIONS]", FinalReportObject.MagicWand },
                {"[MEETINGCOMPLETION]", FinalReportObject.MeetingCompletion.ToString() },
                {"[MEETINGSTARTONTIMETemplate]", FinalReportObject.overallMeetingStartOnTime == -1 ? "Not Enough Response" :  string.Format("<strong>{0}%</strong> thought meeting <br>started on time" ,FinalReportObject.overallMeetingStartOnTime) }
            };

            // The numeric start-on-time tag is present only when enough answers existed, so
            // templates using it get no value otherwise.
            if (FinalReportObject.overallMeetingStartOnTime != -1)
                TemplateTags.Add("[MEETINGSTARTONTIME]", FinalReportObject.overallMeetingStartOnTime.ToString());

            TemplateTags.Add("[MEETINGGETTHEYNEED]", FinalReportObject.overallGetTheyNeed.ToString());
            TemplateTags.Add("[MEETINGDATE]", FinalReportObject.Meeting.StartDate.Value.ToFormat12h() + "  " + meetingObject.timeZone);
            // Reports the number of submitters, not all invited participants.
            TemplateTags.Add("[PARTICIPANTNUMBERS]", FinalReportObject.SubmittedParticpant.ToString());
            return TemplateTags;
        }
        #endregion

        #region Common MeetingStuff
        /// <summary>
        /// Gives the survey timeout in minutes from configuration for one of the three meeting
        /// types. Any other type gives 0.
        /// </summary>
        public static int MeetingTimeOut(MeetingTypeEnum type)
        {
            int TimeOut = 0;
            switch (type)
            {
                case MeetingTypeEnum.OneToOne:
                    TimeOut = int.Parse(Configuration.Instance["ONE_TO_ONE_SURVEY_TIMEOUT"]);
                    break;
                case MeetingTypeEnum.GroupMeeting:
                    TimeOut = int.Parse(Configuration.Instance["SURVEY_TIMEOUT"]);
                    break;
                case MeetingTypeEnum.BigMeeting:
                    TimeOut = int.Parse(Configuration.Instance["BIG_MEETING_SURVEY_TIMEOUT"]);
                    break;
            }
            return TimeOut;
        }

        /// <summary>
        /// Loads the participant row for this meeting, stores the message id, and persists it. Edit
        /// alone does not write; SaveResult commits the change.
        /// </summary>
        public void UpdateSGFinalReportMessageIdToUser(int particpantId, int MeetingId, string MessageId)
        {
            var MeetingUser = _unitOfWorkParticpantMeeting.DoWork.FirstOrDefault(c => c.ParticipateId == particpantId && c.MeetingId == MeetingId);
            MeetingUser.SGFinalReportMessageID = MessageId;

            _unitOfWorkParticpantMeeting.DoWork.Edit(MeetingUser);
            _unitOfWorkParticpantMeeting.SaveResult();
        }
        /// <summary>
        /// Uses the same rule as IsAllSubmitted: true when every participant row has a SubmitDate,
        /// including a meeting with no participant rows.
        /// </summary>
        public bool IsAllParticpantSubmitted(string formId)
        {

            var Meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);

            var MeetingUsers = _unitOfWorkParticpantMeeting.DoWork.List(c => c.MeetingId == Meeting.Id);

            var SubmittedParticipates = MeetingUsers.Count(c => c.SubmitDate.HasValue);

            return MeetingUsers.Count() == SubmittedParticipates;

        }
        /// <summary>
        /// True while finalcamaginId is still null on the meeting found by formId.
        /// </summary>
        public bool IsFinalReportNotSent(string formId)
        {
            var Meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            return Meeting.finalcamaginId == null;
        }
        #endregion
    }
}
