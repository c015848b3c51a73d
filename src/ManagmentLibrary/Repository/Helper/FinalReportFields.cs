/*
 * Fills placeholders in an HTML report template for one participant, using figures drawn from
 * their meeting wrap-ups. The instance holds the template text in _content. Each public method
 * that edits it replaces its own markers, stores the result back and returns the whole text, so
 * calls on one instance build on each other's edits. Data comes either from the in-memory
 * _resultModel for the current meeting or from queries that join Meetings with MeetingUsers,
 * mostly limited to submitted rows of meetings with a form. Both
 * GetTeamEffectivenessByScoreParticipant and GetTeamEffectivenessParticipant replace the same
 * leader and invitee markers, so whichever is called first fills them and the other finds nothing
 * left to replace.
 */
using DAL;
using Models;
using Portals.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace ManagmentLibrary.Repository.Helper
{
    public class FinalReportFields
    {
        /// <summary>
        /// The seven feeling names reported by the word cloud, in output order. Matching against
        /// answers is exact and case-sensitive once emoji characters and spaces have been stripped.
        /// </summary>
        private static readonly string[] EmojiList = new string[]
        {
            "Stuck",
            "Overwhelmed",
            "Disengaged",
            "Fine",
            "Productive",
            "Curious",
            "Energized"
        };

        /// <summary>
        /// Reads MeetingUser rows outside the per-method Entity contexts. Used for feeling answers,
        /// for per-meeting answer totals and for looking up the participant's name.
        /// </summary>
        protected IUnitOfWork<MeetingUser> _unitOfWorkParticipantMeeting;
        protected IUnitOfWork<Meeting> _unitOfWorkMeeting;

        /// <summary>
        /// Current meeting and its participants' answers. Only set by the two-argument constructor,
        /// and the methods that read it need that constructor.
        /// </summary>
        private FinalResultModel _resultModel;
        /// <summary>
        /// Working copy of the template. Every replacement is written back here, so it accumulates
        /// all edits made so far.
        /// </summary>
        private string _content;

        /// <summary>
        /// Each unit of work gets its own Entity context built from the "Entity" connection string.
        /// With this constructor alone, _content is null, so any method that calls Replace on it
        /// throws.
        /// </summary>
        public FinalReportFields()
        {
            _unitOfWorkParticipantMeeting = new UnitOfWork<MeetingUser>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _unitOfWorkMeeting = new UnitOfWork<Meeting>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the units of work exist before the
        /// template and result model are stored.
        /// </summary>
        public FinalReportFields(string Content, FinalResultModel resultModel) : this()
        {
            _resultModel = resultModel;
            _content = Content;
        }


        /// <summary>
        /// Sums Duration, counting null as 0, and counts the joined rows of meetings that start on
        /// or after the date from Extensions.CurrentMonth and that have a submitted wrap-up and a
        /// form. For durations 30, null and 45 the result is [MINUTS] 75 and [NUMBEROFMEETINGS] 3.
        /// [MONUTH] gets the full month name in the current culture.
        /// </summary>
        public string GetDurationForParticipant(int ParticipantId)
        {
            DateTime firstDayOfMonth = Extensions.CurrentMonth(DateTime.Now);

            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => h.meeting.StartDate >= firstDayOfMonth && h.meetingUser.ParticipateId == ParticipantId && h.meetingUser.SubmitDate != null && h.meeting.formId!=null)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                // ToList has already materialised the rows, so the sum and the count run in memory
                // on the same list.
                var totalDurationInMinutes = meetingTime.Sum(c => c.meeting.Duration ?? 0);
                var numberOfMeetings = meetingTime.Count();

                _content = _content.Replace("[MINUTS]", totalDurationInMinutes.ToString());

                _content = _content.Replace("[NUMBEROFMEETINGS]", numberOfMeetings.ToString());

                _content = _content.Replace("[MONUTH]", DateTime.Now.ToString("MMMM"));

                return _content;
            }
        }

        /// <summary>
        /// Takes the first matching row for this participant in the current meeting. A null
        /// reflection selects the centred fallback message. An empty string is not null, so it
        /// produces an empty box.
        /// </summary>
        public string GetSelfReflectionForParticipant(int _ParticipantId)
        {
            var selfReflection = _resultModel.AllInMeetingParticpants.Where(c => c.ParticipateId == _ParticipantId && c.MeetingId == _resultModel.Meeting.Id)
              .Select(c => c.SelfReflection).FirstOrDefault();

            var isCenter = selfReflection == null ? true : false;        
          
            var wrongMessage = "I did not add a self-reflection.";

            // The reflection is HTML-encoded here because TdTemplateGenerator inserts its content
            // unescaped.
            var TdTemplateReplacment = TdTemplateGenerator(WebUtility.HtmlEncode(selfReflection), isCenter, wrongMessage);

            _content = _content.Replace("[SELFREFLECTIONS]", TdTemplateReplacment);

            return _content;
        }

        /// <summary>
        /// Builds one table cell. When isCenter is true it holds only wrongMessage, and content is
        /// ignored. Otherwise content goes into a bordered box with a bullet cell. Neither string
        /// is encoded here.
        /// </summary>
        public static string TdTemplateGenerator(string content, bool isCenter, string wrongMessage)
        {
            if (isCenter)
            {
                return "<td align='center'><div class='box box-rad mb-45'>" + wrongMessage + "</div></td>";
            }
            else
            {
                return "<td>"
                                + "<table class='full-width box box-rad' style='border-collapse: collapse; margin-bottom: 45px;  margin-top: 10px;'>"
                                    + "<tbody>"
                                        + "<tr>"
                                            + "<td style='font-size: 8px; padding-left: 30px; width: 8px; padding-right: 10px; padding-top: 23px; vertical-align: top;'>&#11044;</td>"
                                            + "<td style='padding-top: 15px; padding-bottom: 15px; padding-right: 30px;'>" + content + "</td>"
                                        + "</tr>"
                                    + "</tbody>"
                                + "</table>"
                            + "</td>";
            }
        }

        /// <summary>
        /// The cutoff is two calendar months before today, and only submitted, non-empty feeling
        /// answers count. If several feelings tie for the highest count, all of them are listed.
        /// </summary>
        public string GetMostUseEmojiParticipant(int _ParticipantId)
        {
            var earlierDateCondition = DateTime.Today.AddMonths(-2);

            var meetingFeelingSelected = _unitOfWorkParticipantMeeting
                   .DoWork
                   .List(c => c.ParticipateId == _ParticipantId && !string.IsNullOrEmpty(c.MeetingFeelingAnswer) && c.SubmitDate.HasValue && c.SubmitDate >= earlierDateCondition).Select(c =>c.MeetingFeelingAnswer)
                   .ToList();

            // Joining on ';' and splitting again flattens multi-choice answers. "Fine;Curious" and
            // "Fine" give Fine, Curious, Fine, which groups to Fine 2 and Curious 1.
            var joinedEmoji = string.Join(";", meetingFeelingSelected).Split(';');

            var orderByEmoji = joinedEmoji.GroupBy(c => c).Select(c => new { Key = c.Key, count = c.Count() }).OrderByDescending(c => c.count);

            var firstOrDefault = orderByEmoji.FirstOrDefault();

            string feelings = "";
            int count = 0;
            foreach (var item in orderByEmoji)
            {

                // Keeps only the entries whose count equals the top count. Because of the
                // descending sort, that is the first group plus any ties.
                if (firstOrDefault.count != item.count) {
                    continue;
                }
           
                count += 1;

                // Each entry adds ' , "Name"'. For two ties feelings becomes ' , "Fine" , "Curious"'.
                feelings+= " , \"" + WebUtility.HtmlEncode(item.Key) + "\"";
            }
            // With ties, the last comma becomes "and ". Three names go from , "A" , "B" , "C" to ,
            // "A" , "B" and  "C".
            if (count>1)
            {
                int place = feelings.LastIndexOf(",");
                feelings = feelings.Remove(place, 1).Insert(place, "and ");
            }
            
            // Remove(1, 2) drops the comma and space after the leading space, leaving "A" , "B"
            // and  "C". A single feeling uses the singular wording.
            var feelingText = count > 1 ? "Over the past three months, the feelings I have reported the most in my Stretch Wrap-Ups have been " + feelings.Remove(1, 2) : "Over the past three months, the feeling I have reported the most in my Stretch Wrap-Ups has been " + feelings.Remove(1, 2); 

            // The fallback is chosen by the count of raw answers. With none, the split above
            // yields one empty entry and produces a text that is then discarded.
            _content = _content.Replace("[FEELINGEMOJI]", meetingFeelingSelected.Count == 0? "Over the past three months, the feeling I have reported the most in my Stretch Wrap-Ups has been 'There is no sentiment'"  : feelingText);

            return _content;
        }

        /// <summary>
        /// Works like the self-reflection method but reads MissingMeetingAnswer. Its fallback
        /// message begins with a space.
        /// </summary>
        public string GetMagicWandForParticipant(int _ParticipantId)
        {
            var magicWandeParticipant = _resultModel.AllInMeetingParticpants.Where(c => c.ParticipateId == _ParticipantId && c.MeetingId == _resultModel.Meeting.Id)
                .Select(c => c.MissingMeetingAnswer).FirstOrDefault();

            var isCenter = magicWandeParticipant == null ? true : false;

            var wrongMessage = " I had no magic wand suggestions.";

            var TdTemplateReplacment = TdTemplateGenerator(WebUtility.HtmlEncode(magicWandeParticipant), isCenter, wrongMessage);

            _content = _content.Replace("[MYMAGICWAND]", TdTemplateReplacment);

            return _content;
        }
        /// <summary>
        /// First swaps in Like(true) for every "[name + THUMBUPSVOTE]" marker whose name this
        /// participant gave a thumb up. Then it swaps in Like(false) for every participant's
        /// marker. The order matters: the markers already replaced are gone, so the second pass
        /// only reaches the names not liked. Swapping the two loops would show every name as not
        /// liked.
        /// </summary>
        public string PutMyLike(int _ParticipantId)
        {
            var allMeetingParticipant = _resultModel.AllInMeetingParticpants;

            var lookForMyTumbs = _resultModel.ParticpantThumbUp.Where(c => c.Key == _ParticipantId).Select(c => c.Value).ToList();

            foreach (var item in lookForMyTumbs)
            {
                foreach (var aItem in item)
                {
                    _content = _content.Replace("[" + aItem + "THUMBUPSVOTE]", Templates.Like(true));
                }
            }

            foreach (var item in allMeetingParticipant)
            {

                _content = _content.Replace("[" + item.Participate.Name + "THUMBUPSVOTE]", Templates.Like(false));

            }          

            return _content;
        }

    
        /// <summary>
        /// Covers the last two months, skipping meetings flagged isFewParticpants. A meeting counts
        /// as effective when its score is above 6. For example, scores 8, 5, 7 and 9 as organiser
        /// give 3 of 4, so [LEADERPERCENTAGE] becomes 75.
        /// </summary>
        public string GetTeamEffectivenessByScoreParticipant(int _ParticipantId)
        {
            var earlierDate = DateTime.Today.AddMonths(-2);

            int leadEffective = 0, leadNotEffective = 0, inviteeEffective = 0, inviteeNotEffective = 0, leadCounter = 0, inviteeCounter = 0;
            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => h.meeting.StartDate >= earlierDate && h.meetingUser.ParticipateId == _ParticipantId && h.meetingUser.SubmitDate != null && h.meeting.isFewParticpants!=true && h.meeting.formId != null)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                var meetingUsers = meetingTime.Select(c => new
                {
                    meetingUser = c.meetingUser

                }).ToList();

                foreach (var row in meetingUsers)
                {

                    if (row.meetingUser != null)
                    {
                        if (row.meetingUser.IsOrganizer)
                        {
                            leadCounter += 1;

                            // A score strictly between 6 and 7, such as 6.5, satisfies both
                            // comparisons. Only the effective tally feeds the percentage.
                            leadEffective = leadEffective + (row.meetingUser.MeetingScore> 6.0M  ? 1 : 0);
                            leadNotEffective = leadNotEffective + (row.meetingUser.MeetingScore <7.0M ? 1 : 0);
                        }
                        else
                        {
                            inviteeCounter += 1;

                            inviteeEffective = inviteeEffective + (row.meetingUser.MeetingScore > 6.0M  ? 1 : 0);
                            inviteeNotEffective = inviteeNotEffective + (row.meetingUser.MeetingScore < 7.0M  ? 1 : 0);

                        }
                    }
                }
            }

            // The cast makes the division fractional, since integer division would give 0 for 3/4.
            // Math.Round rounds midpoints to even, so 62.5 becomes 62.
            var lead = Math.Round((leadEffective / (double)leadCounter) * 100);
            var invitee = Math.Round((inviteeEffective / (double)inviteeCounter) * 100);

            // With no rows in a role the division is 0/0, which gives NaN. The string check turns
            // that into "0".
            var leadString = lead.ToString() != "NaN" ? lead.ToString() : "0";
            var inviteeString = invitee.ToString() != "NaN" ? invitee.ToString() : "0";

            _content = _content.Replace("[LEADERPERCENTAGE]", leadString);

            _content = _content.Replace("[INVITEEPERCENTAGE]", inviteeString);

            return _content;
        }

        public string GetTeamEffectivenessParticipant(int _ParticipantId)
        {
            var earlierDate = DateTime.Today.AddMonths(-2);

            int leadNotThere = 0;
            int leadGotWhatTheyNeed = 0;
            int inviteeNotThere = 0;
            int inviteeGotWhatTheyNeed = 0;
            int leadCounter = 0;
            int inviteeCounter = 0;
            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => h.meeting.StartDate >= earlierDate && h.meetingUser.ParticipateId == _ParticipantId && h.meetingUser.SubmitDate != null && h.meeting.isFewParticpants!=true && h.meeting.formId != null)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                var meetingsListLeaded = meetingTime.Where(c => c.meetingUser.IsOrganizer).ToList();
                var meetingsListInvited = meetingTime.Where(c => !c.meetingUser.IsOrganizer).ToList();

                foreach (var item in meetingsListLeaded)
                {
                    // Loads all MeetingUser rows of that meeting, not just this participant's.
                    // This issues one query per meeting through the separate unit of work.
                    var totalThatMeeting = _unitOfWorkParticipantMeeting.DoWork.List(c => c.MeetingId == item.meeting.Id).ToList();

                    leadNotThere += totalThatMeeting.Select(c => c.IsMeetingStartOnTimeAnswer != null && c.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0).Sum();

                    leadGotWhatTheyNeed += totalThatMeeting.Select(c => c.EffectiveMeetingAnswer != null && c.EffectiveMeetingAnswer.Equals("Yes") ? 1 : 0).Sum();

                    leadCounter += totalThatMeeting.Select(c => c.SubmitDate.HasValue ? 1 : 0).Sum();                 
                }
               
                foreach (var item in meetingsListInvited)
                {
                    var totalThatMeeting = _unitOfWorkParticipantMeeting.DoWork.List(c => c.MeetingId == item.meeting.Id).ToList();

                    inviteeNotThere += totalThatMeeting.Select(c => c.IsMeetingStartOnTimeAnswer != null && c.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0).Sum();

                    inviteeGotWhatTheyNeed += totalThatMeeting.Select(c => c.EffectiveMeetingAnswer != null && c.EffectiveMeetingAnswer.Equals("Yes") ? 1 : 0).Sum();

                    inviteeCounter += totalThatMeeting.Select(c => c.SubmitDate.HasValue ? 1 : 0).Sum();

                }

                // Example: 10 submitted, 2 not there and 6 answering Yes gives 6 / (10 − 2) × 100
                // = 75. When both counts are zero the result is NaN, which becomes "0" below.
                var lead = (leadGotWhatTheyNeed / (double)(leadCounter - leadNotThere)) * 100;
                var invitee = (inviteeGotWhatTheyNeed / (double)(inviteeCounter - inviteeNotThere)) * 100;

                var leadString =Math.Round(lead).ToString() != "NaN" ? Math.Round(lead).ToString() : "0";
                var inviteeString = Math.Round(invitee).ToString() != "NaN" ? Math.Round(invitee).ToString() : "0";


                _content = _content.Replace("[LEADERPERCENTAGE]", leadString);

                _content = _content.Replace("[INVITEEPERCENTAGE]", inviteeString);

            }
            return _content;
        }

        /// <summary>
        /// Replaces the whole block from [WORDCLOUDIMAGESTART] through [WORDCLOUDIMAGEEND], both
        /// markers included, with an img tag. The tag's query string carries the emoji counts.
        /// </summary>
        public string AppendWordcloudImage(int _participantId)
        {
            var wordCloud = GetWordCloudParameter(_participantId);

            var TemplateStringToReplace = "<img src='https://wordcloud.example/api/WordCloudapi?values=" + wordCloud + "'/>";


            var valueToSearch = GetInnerHtmlTemplate(_content, "[WORDCLOUDIMAGESTART]", "[WORDCLOUDIMAGEEND]");


            _content = _content.Replace(valueToSearch, TemplateStringToReplace);

            return _content;

     
        }

        /// <summary>
        /// Returns the text from the start of Start to the end of End. For "ab" + start marker (21
        /// chars) + "x" + end marker (19 chars), startIndex is 2, End sits at 24, and the length is
        /// 22 + 19 = 41.
        /// </summary>
        private string GetInnerHtmlTemplate(string content,string Start,string End)
        {
            var startIndex = content.IndexOf(Start);

            var endIndex = content.IndexOf(End) - startIndex;

            return content.Substring(startIndex, endIndex + End.Length);

        }

        /// <summary>
        /// Builds "Name-Count-IsMine" for each of the seven EmojiList names, joined by ';'. It
        /// returns "" when no emoji data exists at all.
        /// </summary>
        private string GetWordCloudParameter(int particpantId)
        {
            if (_resultModel.ParticpantEmoji == null)
            {
                return ""; 
            }

            // When the participant has no entry, the list is empty.
            var ParticpantEmojiVal = _resultModel.ParticpantEmoji.FirstOrDefault(c => c.Key == particpantId).Value ?? new List<string>();

            // All other participants' lists are flattened below into one ';'-separated string.
            var othersEmoji = _resultModel.ParticpantEmoji.Where(c => c.Key != particpantId).Select(c => c.Value).ToList();
            var mine = "";
            var others = "";

            mine = string.Join(";", ParticpantEmojiVal);
            foreach (var item in othersEmoji)
            {
                foreach (var aitem in item)
                {
                    // The leading ';' makes the first split entry empty. No feeling name is empty,
                    // so that entry never matches.
                    others += ";" + aitem;
                }
            }


            var listOfEmojiAndCountVote = new List<CustomKeyPairValue<string, int,bool>>();

            // \p{Cs} matches UTF-16 surrogate code units, so emoji outside the basic plane are
            // removed. Spaces are removed next, turning an answer like "<emoji> Fine" into "Fine"
            // for exact matching.
            mine = Regex.Replace(mine, @"\p{Cs}", "").Trim();
            mine=Regex.Replace(mine, " ", "").Trim();

            others = Regex.Replace(others, @"\p{Cs}", "").Trim();
            others=Regex.Replace(others," ", "").Trim();

            var splitMine = mine.Split(';');
            var splitOthers = others.Split(';');

            // Every name gets an entry, even with zero votes, so the output always has seven items
            // in EmojiList order.
            foreach (var item in EmojiList)
            {
                // isMine checks the participant's raw, unstripped answers by substring. The totals
                // use exact matches on the stripped, split values.
                var isMine = ParticpantEmojiVal.Any(c => c.Contains(item));

                if (isMine)
                {
                    // The total adds this participant's and everyone else's exact matches. The
                    // else branch computes the same sum, and only the flag differs.
                    var total = (splitMine.Count(c => c.Equals(item)) + splitOthers.Count(c => c.Equals(item)));

                    listOfEmojiAndCountVote.Add(new CustomKeyPairValue<string, int, bool>() { Key = item, Value = total, Value2 = isMine });

                }
                else
                {

                    var total = splitMine.Count(c => c.Equals( item)) + splitOthers.Count(c=> c.Equals( item));

                    listOfEmojiAndCountVote.Add(new CustomKeyPairValue<string, int, bool>() { Key = item, Value = total, Value2 = isMine });
                }

            }
            // Booleans interpolate as True/False, giving for example
            // "Stuck-0-False;...;Fine-3-True".
            return string.Join(";", listOfEmojiAndCountVote.Select(c => $"{c.Key}-{c.Value}-{c.Value2}"));

        }

        /// <summary>
        /// Takes the participant's name from their first MeetingUser row. It then scans every
        /// submitted wrap-up with a form in non-cancelled meetings, with no date limit.
        /// </summary>
        public string recognizeMySelf(int _participateId)
        {
            var myName = _unitOfWorkParticipantMeeting.DoWork.List(c => c.ParticipateId == _participateId).Select(c => c.Participate.Name).FirstOrDefault();

            var count = 0;

            var notThereCount = 0;

            string result = "";
            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => !h.meeting.Status.Equals("CANCELLED") && h.meetingUser.SubmitDate != null && h.meeting.formId != null && h.meetingUser.ParticipateId == _participateId)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                var meetingUsers = meetingTime.Select(c => new
                {
                    meetingUser = c.meetingUser

                }).ToList();

                count = meetingUsers != null ? meetingUsers.Count() : 0;

                if (count != 0)
                {

                    // Counts the wrap-ups whose VoteRefId contains the participant's own name as a
                    // substring. Null VoteRefId counts as 0.
                    var recognizedCount = meetingUsers.Sum(c => c.meetingUser.VoteRefId == null ? 0 : c.meetingUser.VoteRefId.Contains(myName) ? 1 : 0);

                    notThereCount = meetingUsers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == null ? 0 : c.meetingUser.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0);

                    var totalDevided = Math.Round(recognizedCount / (double)(count - notThereCount) * 100);

                    result = totalDevided.ToString() != "NaN" ? totalDevided.ToString() : "0";
                }
            }
            
            // With no wrap-ups, result stays "" and the marker is replaced by nothing.
            _content = _content.Replace("[RECOGNIZEMYSELF]", result);

            return _content;

        }

        /// <summary>
        /// Across the participant's submitted wrap-ups, this finds the names that appear most often
        /// in their VoteRefId lists, ties included.
        /// </summary>
        public string WhoIRecognizedMost(int _participateId)
        {
            var myName = _unitOfWorkParticipantMeeting.DoWork.List(c => c.ParticipateId == _participateId).Select(c => c.Participate.Name).FirstOrDefault();

            var count = 0;

            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {

                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => !h.meeting.Status.Equals("CANCELLED") && h.meetingUser.SubmitDate != null && h.meeting.formId != null && h.meetingUser.ParticipateId == _participateId)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                var meetingUsers = meetingTime.Select(c => new
                {
                    meetingUser = c.meetingUser
                }).ToList();

                count = meetingUsers != null ? meetingUsers.Count() : 0;

                if (count != 0)
                {
                    // string.Join turns a null VoteRefId into an empty segment. Such segments are
                    // dropped by the Key != "" filter on the next line.
                    var splitVotes = string.Join(";", meetingUsers.Select(c => c.meetingUser.VoteRefId)).Split(';');

                    // The participant's own name is excluded before ranking, so a self-vote never
                    // wins.
                    var orderByVotes = splitVotes.GroupBy(c => c).Select(c => new { Key = c.Key, count = c.Count() }).Where(c => c.Key != myName && c.Key != "").OrderByDescending(c => c.count);

                    // Keeps every name whose count equals the top count. The names are
                    // HTML-encoded before being joined with ", ".
                    var WhoIRecognizedMost = orderByVotes.Where(c => c.Key != myName && c.count == orderByVotes.FirstOrDefault().count).Select(c => c.Key).ToList();

                    var WhoIRecognizedMostString = string.Join(", ", WhoIRecognizedMost.Select(c => WebUtility.HtmlEncode(c)));

                    if (WhoIRecognizedMost.Count != 0)
                    {
                    _content = _content.Remove("[WHOIRECOGNIZEDMOSTSTART]", "[WHOIRECOGNIZEDMOSTEND]");


                    if (WhoIRecognizedMost.Count > 1)
                    {
                        // Turns "A, B, C" into "A, B and C" by replacing only the last comma.
                        int place = WhoIRecognizedMostString.LastIndexOf(",");
                        WhoIRecognizedMostString = WhoIRecognizedMostString.Remove(place, 1).Insert(place, " and");
                    }

                    var replacmentWith = WhoIRecognizedMost.Count > 1 ? "Overall, I recognize " + WhoIRecognizedMostString + " most for their contribution" : "Overall, I recognize " + WhoIRecognizedMostString + " most for their contribution";


                    _content = _content.Replace("[WHOIRECOGNIZEDMOST]", replacmentWith);
                    }
                    else
                    {
                        _content = _content.RemoveRange("[WHOIRECOGNIZEDMOSTSTART]", "[WHOIRECOGNIZEDMOSTEND]");
                    }
                }

            }
            // Without any submitted wrap-up there is nobody to show either (a shown section has no markers left).
            _content = _content.RemoveRange("[WHOIRECOGNIZEDMOSTSTART]", "[WHOIRECOGNIZEDMOSTEND]");
            return _content;
        }
       

        public string startOnTimeWhenIamHost(int _participateId)
        {

            var startDay = DateTime.Today.AddMonths(-2);

            var count = 0;

            var result = "";

            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {

                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                   .Where(h => h.meeting.StartDate >= startDay && !h.meeting.Status.Equals("CANCELLED") && h.meetingUser.SubmitDate != null && h.meeting.formId != null && h.meeting.Organizer == _participateId)
                   .Select(h => new { h.meeting, h.meetingUser }).ToList();

                var meetingUsers = meetingTime.Select(c => new
                {
                    meetingUser = c.meetingUser

                }).ToList();

                count = meetingUsers != null ? meetingUsers.Count() : 0;

                if (count != 0)
                {

                    var notThereCount = meetingUsers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == null ? 0 : c.meetingUser.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0);

                    var startedOnTimeCount = meetingUsers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == null ? 0 : c.meetingUser.IsMeetingStartOnTimeAnswer.Equals("Yes") ? 1 : 0);


                    // Example: 8 wrap-ups, 2 not there and 3 answering Yes give 3 / 6 × 100 = 50.
                    var startOnTimePercentage = Math.Round(startedOnTimeCount / ((double)count - notThereCount) * 100);

                    result = startOnTimePercentage.ToString() != "NaN" ? startOnTimePercentage.ToString() : "0";
                }
            }
            return result;
        }
        public string whatTheyNeededNONRecuring(int _participateId)
        {
            var startDay = DateTime.Today.AddMonths(-2);

            var whatTheyNeeded = 0d;

            var result = "";

            using (Entity db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meetingTime = db.Meetings.Join(db.MeetingUsers, meeting => meeting.Id, meetingUser => meetingUser.MeetingId, (meeting, meetingUser) => new { meeting, meetingUser })
                      .Where(h => h.meeting.StartDate >= startDay && !h.meeting.Status.Equals("CANCELLED") && h.meetingUser.SubmitDate != null && h.meeting.isFewParticpants!=true && h.meeting.formId != null)
                      .Select(h => new { h.meeting, h.meetingUser }).Distinct().ToList();

                var meetingUsers = meetingTime.Select(c => new
                {
                    meetingUser = c.meetingUser
                }).ToList();

                if ((meetingUsers != null ? meetingUsers.Count : 0) != 0)
                {
                    var notThereCount = meetingUsers.Sum(c => c.meetingUser.IsMeetingStartOnTimeAnswer == null ? 0 : c.meetingUser.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") ? 1 : 0);

                    var gotWhatTheyNeedCount = meetingUsers.Sum(c => c.meetingUser.EffectiveMeetingAnswer == null ? 0 : c.meetingUser.EffectiveMeetingAnswer.Equals("Yes") ? 1 : 0);

                    // The query already requires SubmitDate, so this equals the row count.
                    var submittedCount = meetingUsers.Sum(c => c.meetingUser.SubmitDate.HasValue ? 1 : 0);

                    // Example: 20 submitted, 4 not there and 12 answering Yes give 12 / 16 × 100 =
                    // 75.
                    var whatTheyNeededPercentage = Math.Round(gotWhatTheyNeedCount / ((double)submittedCount - notThereCount) * 100);

                    whatTheyNeeded = whatTheyNeededPercentage.ToString() != "NaN" ? whatTheyNeededPercentage : 0;

                    result = whatTheyNeeded.ToString() != "NaN" ? whatTheyNeeded.ToString() : "0";
                }
            }
            
            return result;
        }
       

        /// <summary>
        /// RecurringMeeting must have a value, because .Value on a null throws
        /// InvalidOperationException.
        /// </summary>
        public string QuickStatsNonRecuring(int _participateId)
        {

            // A non-recurring meeting calls Remove on the section markers and then fills the
            // placeholder. A recurring one calls RemoveRange instead, so the placeholder is not
            // filled here.
            if (!_resultModel.Meeting.RecurringMeeting.Value)
            {
                _content = _content.Remove("[QUICKSTATSNONRECURINGSTART]", "[QUICKSTATSNONRECURINGEND]");

                _content = _content.Replace("[WHATTHEYNEEDEDNONRECURING]", whatTheyNeededNONRecuring(_participateId));
            }
            else
            {
                _content = _content.RemoveRange("[QUICKSTATSNONRECURINGSTART]", "[QUICKSTATSNONRECURINGEND]");
            }

            return _content;
        }

        /// <summary>
        /// Organizer must have a value, or .Value throws. Only when the participant is the
        /// meeting's organiser is the host start-on-time figure computed and inserted.
        /// </summary>
        public string checkOrganizer(int _participateId)
        {
            if (_resultModel.Meeting.Organizer.Value == _participateId)
            {
                _content = _content.Remove("[STARTONTIMEWHENIHOSTSTART]", "[STARTONTIMEWHENIHOSTEND]");

                _content = _content.Replace("[STARTONTIMEWHENIHOST]", startOnTimeWhenIamHost(_participateId));
            }
            else
            {
                _content = _content.RemoveRange("[STARTONTIMEWHENIHOSTSTART]", "[STARTONTIMEWHENIHOSTEND]");
            }

            return _content;
        }
   


   
    }
}
