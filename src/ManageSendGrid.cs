/*
 * Sends post-meeting emails through SendGrid and alerts a fixed list of recipients when a
 * meeting's wrap-up or final report has not gone out. Check is the entry point. It first runs
 * checkOnWrapupAndReport. Then, for each meeting ready for a report, it either sends a
 * not-enough-responses notice through BuildNotice or picks a template type and calls Build. Build
 * chooses a one-to-one scenario body or a configured HTML template, fills its tags, participant
 * rows and satisfaction barometer, and sends one message per notified participant. It then records
 * message ids, the score and the template, and expires the form. The instance fields carry the
 * current meeting and template type between these calls, so each Build overwrites what the
 * previous meeting left.
 */
namespace Portals.Models
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using global::Models;

    /// <summary>
    /// Members such as _unitOfWork, GetTags, GetLastOccurance, GetFinalReportData and
    /// GetMeetingsReadytoFinalReport are used here without being declared in this class, so they
    /// come through ManageMeetings.
    /// </summary>
    public class ManageSendGrid : ManageMeetings
    {
        /// <summary>
        /// The seven labels the word cloud counts, in the order they appear in its parameter
        /// string; they are the same words weighted in GetSatisfications.
        /// </summary>
        private static readonly string[] EmojiList = { "Stuck", "Overwhelmed", "Disengaged", "Fine", "Productive", "Curious", "Energized" };
        /// <summary>
        /// Report data of the meeting being processed; Build sets it before calling the template
        /// helpers, which all read it.
        /// </summary>
        private FinalResultModel CampaginObject;

        /// <summary>
        /// Set by BuildLowerHTMLAndParseTags and stored by Build after the sends; reset to 0 at the
        /// start of each Build.
        /// </summary>
        private decimal SatisficationValue;

        /// <summary>
        /// Picks the HTML template key and whether the final-report sections are filled; Check
        /// overwrites it before every Build.
        /// </summary>
        private TemplateType templateType;

        private IManageStreak streak = new ManageStreak();
        private ManageData DataManagment = new ManageData();

        /// <summary>
        /// Both constructors apply the process-wide ServicePointManager settings; this one leaves
        /// templateType at its default enum value until Check assigns it.
        /// </summary>
        public ManageSendGrid()
        {
            this.ManageServicePointManager();
        }

        public ManageSendGrid(TemplateType type)
        {
            this.templateType = type;
            this.ManageServicePointManager();
        }

        private Meeting meetingObject = new Meeting();

        private List<Participate> Participants = new List<Participate>();

        /// <summary>
        /// The fields are assigned first because BuildLowerHTMLAndParseTags reads CampaginObject
        /// and sets SatisficationValue, which is only stored after the send loop. isFewParticpants
        /// must hold a value, since .Value is read directly.
        /// </summary>
        public void Build(FinalResultModel resultModel)
        {
            this.Participants = resultModel.TotalParticpant;
            this.meetingObject = resultModel.Meeting;

            this.CampaginObject = resultModel;
            this.SatisficationValue = 0;
            // The second argument is true for a group meeting, i.e. the negation of the
            // few-participants flag.
            this.streak.Build(resultModel.ScoresParticpant, !this.meetingObject.isFewParticpants.Value);
            string finalPreparedHtmlTemplate = string.Empty;

            // The branch follows isFewParticpants, not templateType: a few-participant meeting
            // that Check sends as finalReport because not everyone submitted still gets a
            // one-to-one scenario body here.
            if (resultModel.Meeting.isFewParticpants.Value)
            {
                finalPreparedHtmlTemplate =
                    this.GetApproprateTemplateFromResult(resultModel.ScoresParticpant);
            }
            else
            {
                // When called from Check, templateType is OnetoOne or finalReport, so this path
                // reads EMAIL_HTML_TEMPLATE; the survey key is reached only when the instance
                // holds TemplateType.survey.
                string key = this.templateType == TemplateType.survey ? "SURVEY_HTML_TEMPLATE" : "EMAIL_HTML_TEMPLATE";

                finalPreparedHtmlTemplate = Configuration.Instance[key];
            }

            // The template is prepared once, before the loop, and the same string is handed to
            // PrepareMe for every recipient.
            finalPreparedHtmlTemplate = this.BuildLowerHTMLAndParseTags(finalPreparedHtmlTemplate);

            // Only participants passing IsValid with ReportNotify set are emailed; the message id
            // SendGrid returns for each is stored against that user and meeting.
            foreach (Participate userReport in this.Participants.Where(c => c.IsValid() && c.ReportNotify))
            {
                var sendGridModel = new SendGridModel(this.templateType, resultModel);
                sendGridModel.PrepareMe(this.meetingObject, userReport, finalPreparedHtmlTemplate);
                string messageId = SendGridAPI.SendEmailBySendGrid(sendGridModel);
                this.UpdateSGFinalReportMessageIdToUser(userReport.Id, this.meetingObject.Id, messageId);
            }

            // After all sends the meeting is closed with finalcamaginClosed; then the score and
            // prepared template are saved and the form is expired.
            this.DataManagment.UpdateFinalSendGridAndClose(resultModel.Meeting.Id, (int)MeetingPortalEnums.finalcamaginClosed);
            ManageData.WriteLog(string.Format("update finalcamaginId after sending final report : {0} and meeting id : {1}"
                , resultModel.Meeting.finalcamaginId, resultModel.Meeting.Id));
            // SatisficationValue is set only for the finalReport template type. For other types it
            // stays 0 from the start of Build and 0 is what gets stored.
            this.DataManagment.UpdateUserMeetingScores(this.SatisficationValue, resultModel.Meeting.Id);
            this.DataManagment.SaveTemplateInDB(resultModel.Meeting.Id, finalPreparedHtmlTemplate);

            TypeFormAPI.ExpireTypeForm(resultModel.Meeting);
        }



        /// <summary>
        /// Fills or drops the block between [LASTMEETINGMETRICSTART] and [LASTMEETINGMETRICEND] and
        /// returns the edited template.
        /// </summary>
        private string BuildLastMeetingOccuranceMetric(string Template)
        {
            var previousOccurance = this.GetLastOccurance(this.CampaginObject.Meeting);
            // The last-meeting metric is shown only for recurring BigMeeting or GroupMeeting types that
            // have a previous occurrence.
            if (this.CampaginObject.Meeting.RecurringMeeting.Value &&
                (this.CampaginObject.Meeting.MeetingtypeId == (int)MeetingTypeEnum.BigMeeting ||
                this.CampaginObject.Meeting.MeetingtypeId == (int)MeetingTypeEnum.GroupMeeting)

                && previousOccurance != null)
            {
                // Keeping the section: the markers go to Remove, and [LASTMEETINGMETRICSTABLE]
                // becomes a summary table built from the previous occurrence's final report data,
                // looked up by its formId.
                Template = Template.Remove(new string[] { "[LASTMEETINGMETRICSTART]", "[LASTMEETINGMETRICEND]" });
                var lastOccuranceHtml = Templates.RecurringLastOccuranceSummryTable(this.DataManagment.GetFinalReportData(previousOccurance.formId));
                Template = Template.Replace("[LASTMEETINGMETRICSTABLE]", lastOccuranceHtml);
            }
            else
            {
                Template = Template.RemoveRange("[LASTMEETINGMETRICSTART]", "[LASTMEETINGMETRICEND]");
            }

            return Template;
        }

        /// <summary>
        /// Averages the per-person scores from CalculateSatisfication over participants with a
        /// non-empty feeling answer, then adds 4. Example: answers "Stuck" and "Fine;Curious" score
        /// 4 and 8.5, so (12.5 / 2) + 4 = 10.25.
        /// </summary>
        private decimal GetSatisficationValue(IEnumerable<MeetingUser> particpantData)
        {
            particpantData = particpantData.Where(c => !string.IsNullOrEmpty(c.MeetingFeelingAnswer));
            decimal result = 0;
            foreach (var person in particpantData)
            {
                result += this.CalculateSatisfication(person.MeetingFeelingAnswer.Split(';'));
            }

            // With no answers the divisor falls back to 1, so the result is 0 / 1 + 4 = 4, which
            // GetBarometerState maps to "1", instead of a DivideByZeroException.
            decimal count = particpantData.Count() == 0 ? 1 : particpantData.Count();
            result = (result / count) + 4;

            return result;
        }

        /// <summary>
        /// Returns "Label-count" pairs joined by semicolons, one per EmojiList entry in its order.
        /// Example: two "Fine" answers and one "Curious" give
        /// "Stuck-0;Overwhelmed-0;Disengaged-0;Fine-2;Productive-0;Curious-1;Energized-0".
        /// </summary>
        private string GetWordCloudParameter(IEnumerable<MeetingUser> particpantData)
        {
            string values = "";
            foreach (var person in particpantData)
            {
                // A null answer interpolates as an empty segment, so it counts toward no label.
                values += $"{person.MeetingFeelingAnswer};";
            }

            var dict = new Dictionary<string, int>();
            // \p{Cs} strips UTF-16 surrogate code units, so emoji characters drop out, and the
            // next line removes spaces; only exact, case-sensitive label matches are counted.
            values = Regex.Replace(values, @"\p{Cs}", string.Empty).Trim();
            values = Regex.Replace(values, @" ", string.Empty).Trim();
            var items = values.Split(';');
            foreach (string emoji in EmojiList)
            {
                dict.Add(emoji, items.Count(c => c.Equals(emoji)));
            }

            return string.Join(";", dict.Select(c => $"{c.Key}-{c.Value}"));
        }

        /// <summary>
        /// Maps the satisfaction value to states "1" to "7" with inclusive upper bounds 8.2, 9.4,
        /// 10, 11.2, 12.9, 14.4 and 16; e.g. 10.25 lies in (10, 11.2] and gives "4". Values outside
        /// 0 to 16, such as 22 from one person choosing three labels weighted 6, give an empty
        /// string.
        /// </summary>
        private string GetBarometerState(decimal val)
        {
            string result = string.Empty;
            if (val >= 0m && val <= 8.2m)
            {
                result = "1";
            }

            if (val > 8.2m && val <= 9.4m)
            {
                result = "2";
            }

            if (val > 9.4m && val <= 10m)
            {
                result = "3";
            }

            if (val > 10m && val <= 11.2m)
            {
                result = "4";
            }

            if (val > 11.2m && val <= 12.9m)
            {
                result = "5";
            }

            if (val > 12.9m && val <= 14.4m)
            {
                result = "6";
            }

            if (val > 14.4m && val <= 16m)
            {
                result = "7";
            }

            return result;
        }

        /// <summary>
        /// Sums the GetSatisfications weight of each label after stripping surrogate characters and
        /// trimming. An unknown label matches nothing, and FirstOrDefault then yields a default
        /// pair whose Value is 0. A single label is doubled, so "Productive" alone scores 12.
        /// "Fine;Curious" scores 8.5, while "Fine;" splits into two items, is not doubled and
        /// scores 2.5.
        /// </summary>
        private decimal CalculateSatisfication(string[] Results)
        {
            decimal SatisificationResult = 0;
            var Satisfications = this.GetSatisfications();

            foreach (var SatisfiedString in Results)
            {
                var Key = Regex.Replace(SatisfiedString, @"\p{Cs}", string.Empty).Trim();

                SatisificationResult += Satisfications.FirstOrDefault(c => c.Key.Equals(Key)).Value;
            }

            SatisificationResult = Results.Count() < 2 ? SatisificationResult * 2 : SatisificationResult;
            return SatisificationResult;
        }

        /// <summary>
        /// Weights are 2 for the three low labels, 2.5 for Fine and 6 for the three high labels; a
        /// new dictionary is built on each call, so once per participant.
        /// </summary>
        private Dictionary<string, decimal> GetSatisfications()
        {
            return new Dictionary<string, decimal>()
            {
                { "Stuck", 2 },
                {"Overwhelmed", 2},
                {"Disengaged", 2},
                {"Fine", 2.5m},
                {"Productive", 6},
                {"Curious", 6},
                {"Energized", 6}
            };
        }

        /// <summary>
        /// Chooses a one-to-one email body from the participants' meeting-kind, advance and
        /// questions-not-answered answers, reading a keyed template from configuration or settings.
        /// </summary>
        public string GetApproprateTemplateFromResult(List<MeetingUser> MeetingUserResults)
        {
            string MailBody = "N/A";
            var results = MeetingUserResults.Select(c => new
            {
                MeetingKindAnswer1to1 = c.MeetingKindAnswer1to1,
                MeetingAdvanceAnswer1to1 = c.MeetingAdvanceAnswer1to1,
                QuestionsNotAnswerAnswer1to1 = c.QuestionsNotAnswerAnswer1to1
            });

            // The first participant's kind is the reference value; allequalkind requires every
            // kind to be non-empty and equal to it.
            string meetingkindValue = results.Select(o => o.MeetingKindAnswer1to1).FirstOrDefault();

            // Shortcut: every advance answer is YES, every question answer is NO and all share one
            // non-empty kind, so the yes_yes template is returned with the kind filled in and the
            // matrix below is skipped.
            if (results.All(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "YES" && x.QuestionsNotAnswerAnswer1to1 != null && x.QuestionsNotAnswerAnswer1to1.ToUpper() == "NO" && !String.IsNullOrEmpty(x.MeetingKindAnswer1to1) && x.MeetingKindAnswer1to1 == meetingkindValue))
            {
                MailBody = Configuration.Instance["1_1Scenario_yes_yes"];
                MailBody = MailBody.Replace("[MEETINGKIND]", WebUtility.HtmlEncode(results.FirstOrDefault().MeetingKindAnswer1to1));
                return MailBody;
            }


            bool allequalkind = results.All(x => !String.IsNullOrEmpty(x.MeetingKindAnswer1to1) && x.MeetingKindAnswer1to1 == meetingkindValue);

            bool allAdvanceSomewhat = results.All(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "SOMEWHAT");
            bool allAdvanceYes = results.All(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "YES");
            bool allAdvanceNo = results.All(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "NO");

            bool anyAdvanceSomewhat = results.Any(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "SOMEWHAT");
            bool anyAdvanceYes = results.Any(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "YES");
            bool anyAdvanceNo = results.Any(x => x.MeetingAdvanceAnswer1to1 != null && x.MeetingAdvanceAnswer1to1.ToUpper() == "NO");

            // allquestionNoAnswer is true when every question answer is YES, allquestionYesAnswer
            // when every one is NO, and anyquestionNoAnswer when at least one is null; any other
            // mix falls to the final else of each group.
            bool allquestionNoAnswer = results.All(x => x.QuestionsNotAnswerAnswer1to1 != null && x.QuestionsNotAnswerAnswer1to1.ToUpper() == "YES");
            bool allquestionYesAnswer = results.All(x => x.QuestionsNotAnswerAnswer1to1 != null && x.QuestionsNotAnswerAnswer1to1.ToUpper() == "NO");
            bool anyquestionNoAnswer = results.Any(x => x.QuestionsNotAnswerAnswer1to1 == null);

            // NO with SOMEWHAT but no YES, or no YES, NO or SOMEWHAT at all, is treated as all NO.
            // Example: NO and SOMEWHAT reach the NO group, while YES and NO match neither the YES
            // nor the NO group and fall to the last two blocks, split by allequalkind.
            if ((anyAdvanceNo && !anyAdvanceYes) || (!anyAdvanceNo && !anyAdvanceYes && !anyAdvanceSomewhat))
            {
                allAdvanceNo = true;
            }
            // Groups are tried in order: all SOMEWHAT, then YES-leaning (all YES, or SOMEWHAT with
            // YES, since && binds before ||), then NO-leaning, then the rest. In each, kind
            // equality picks the half and the question flags pick the key.
            if (allAdvanceSomewhat)
            {
                // This group reads Configuration.Instance in the equal-kind half; every other
                // scenario key in the matrix is read through ManageData.GetSettingValue.
                if (allequalkind)
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = Configuration.Instance["scenario20"];
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = Configuration.Instance["scenario21"];

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = Configuration.Instance["1-1_Kind-Y_Advance-SS_Question-NoAnser"];

                    }
                    else
                    {
                        MailBody = Configuration.Instance["scenario24"];
                    }
                }
                else
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario19");
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario23");

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1-1_Kind-N_Advance-SS_Question-NoAnser");
                    }
                    else
                    {
                        MailBody = ManageData.GetSettingValue("scenario22");
                    }
                }

            }

            else if (allAdvanceYes || anyAdvanceSomewhat && anyAdvanceYes)
            {
                if (allequalkind)
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1_1Scenario_advance_noQuestion");
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario25");

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1-1_Kind-Y_Advance-YY_Question-NoAnser");
                    }
                    else
                    {
                        MailBody = ManageData.GetSettingValue("scenario6");
                    }
                }
                else
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario10");
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario12");

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1-1_Kind-N_Advance-YY_Question-NoAnser");
                    }
                    else
                    {
                        MailBody = ManageData.GetSettingValue("scenario11");
                    }
                }

            }
            else if (allAdvanceNo || anyAdvanceSomewhat && anyAdvanceNo)
            {
                if (allequalkind)
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario7");
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario9");

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1-1_Kind-Y_Advance-NN_Question-NoAnser");
                    }
                    else
                    {
                        MailBody = ManageData.GetSettingValue("scenario16");
                    }
                }
                else
                {
                    if (allquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1_1Scenario_not_advance");
                    }
                    else if (allquestionYesAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("scenario14");

                    }
                    else if (anyquestionNoAnswer)
                    {
                        MailBody = ManageData.GetSettingValue("1-1_Kind-N_Advance-NN_Question-NoAnser");
                    }
                    else
                    {
                        MailBody = ManageData.GetSettingValue("scenario13");
                    }
                }

            }
            else if (allequalkind)
            {
                if (allquestionNoAnswer)
                {
                    MailBody = ManageData.GetSettingValue("scenario8");
                }
                else if (allquestionYesAnswer)
                {
                    MailBody = ManageData.GetSettingValue("scenario17");

                }
                else if (anyquestionNoAnswer)
                {
                    MailBody = ManageData.GetSettingValue("1-1_Kind-Y_Advance-YN_Question-NoAnser");
                }
                else
                {
                    MailBody = ManageData.GetSettingValue("scenario18");
                }
            }

            else
            {
                if (allquestionNoAnswer)
                {
                    MailBody = ManageData.GetSettingValue("scenario15");
                }
                else if (allquestionYesAnswer)
                {
                    MailBody = ManageData.GetSettingValue("1_1Scenario_not_advance_Nokind_noQuestion");

                }
                else if (anyquestionNoAnswer)
                {
                    MailBody = ManageData.GetSettingValue("1-1_Kind-N_Advance-YN_Question-NoAnser");
                }
                else
                {
                    MailBody = ManageData.GetSettingValue("1_1Scenario_not_advance_Question_Nokind");
                }
            }



            // [MEETINGKIND] is filled with the HTML-encoded shared kind only when all kinds match;
            // otherwise the chosen body is returned unchanged.
            if (allequalkind)
            {
                MailBody = MailBody.Replace("[MEETINGKIND]", WebUtility.HtmlEncode(results.FirstOrDefault().MeetingKindAnswer1to1));
            }
            return MailBody;
        }

        /// <summary>
        /// Parses the shared tags for every template type; only finalReport then fills the
        /// participant and satisfaction sections, so other types leave SatisficationValue at 0.
        /// </summary>
        private string BuildLowerHTMLAndParseTags(string Content)
        {
            var tags = this.GetTags(this.CampaginObject);
            Content = Content.ParseTags(tags);

            if (this.templateType == TemplateType.finalReport)
            {
                // With more than 12 participants the header and participant-list sections go
                // through RemoveRange; up to 12, only the header markers go to Remove and the list
                // is expanded row by row.
                if (this.CampaginObject.TotalParticpant.Count > 12)
                {
                    Content = Content.RemoveRange("[TEMPLATEHEADERSTART]", "[TEMPLATEHEADEREND]");
                    Content = Content.RemoveRange("[MEETINPARTICIPANTLISTSTART]", "[MEETINPARTICIPANTLISTEND]");
                }
                else
                {
                    Content = Content.Remove(new string[] { "[TEMPLATEHEADERSTART]", "[TEMPLATEHEADEREND]" });
                    Content = this.parseInnerHtmlString(Content);
                }

                // Sets the field that Build stores later, so this must run before Build's score
                // update.
                this.SatisficationValue = this.GetSatisficationValue(this.CampaginObject.ScoresParticpant);
                Content = Content.Replace("[MEETINGSATISFICATION]", this.GetBarometerState(this.SatisficationValue));
            }

            return Content;
        }

        /// <summary>
        /// Replaces the block from [WORDCLOUDIMAGESTART] through [WORDCLOUDIMAGEEND], markers
        /// included, with an img tag whose query string carries the GetWordCloudParameter counts.
        /// </summary>
        private string AppendWordcloudImage(IEnumerable<MeetingUser> meetingusers, string content)
        {
            string Vals = this.GetWordCloudParameter(meetingusers);

            string ImageHtml = ($"<img src='https://wordcloud.example/api/wordcloudapi?values={Vals}'/>");
            var InnerHtmlImage = this.GetInnerHtmlTemplate(content, "[WORDCLOUDIMAGESTART]", "[WORDCLOUDIMAGEEND]");
            content = content.Replace(InnerHtmlImage, ImageHtml);
            return content;
        }

        /// <summary>
        /// The text between the list markers is a row template, copied once per scored participant
        /// with the highest VoteResult first and backgrounds alternating odd-bg, even-bg, starting
        /// with odd-bg.
        /// </summary>
        private string parseInnerHtmlString(string content)
        {
            var IsOdd = false;
            var InnerHtmlResult = this.GetInnerHtmlTemplate(content, "[MEETINPARTICIPANTLISTSTART]", "[MEETINPARTICIPANTLISTEND]");
            string InnerHtml = InnerHtmlResult.Replace("[MEETINPARTICIPANTLISTSTART]", "").Replace("[MEETINPARTICIPANTLISTEND]", "");
            string text = "";
            var sortedparticipants = this.CampaginObject.ScoresParticpant.OrderByDescending(c => c.VoteResult).ToList();
            foreach (var participant in sortedparticipants)
            {
                IsOdd = !IsOdd;
                string bgClass = IsOdd ? "odd-bg" : "even-bg";
                var TempString = InnerHtml;
                // The initial is the name's first character, the display name is shortened by
                // StripString, and a null VoteResult shows as 0.
                TempString = TempString.Replace("[MEETINPARTICIPANTLATER]", WebUtility.HtmlEncode(participant.Participate.Name.FirstOrDefault().ToString()));
                TempString = TempString.Replace("[MEETINPARTICIPANTNAME]", WebUtility.HtmlEncode(this.StripString(participant.Participate.Name)));
                TempString = TempString.Replace("[MEETINPARTICIPANTSCORE]", participant.VoteResult.GetValueOrDefault().ToString());
                // [EMAILNAME] turns into a new tag built from the full name, "[" + name +
                // "THUMBUPSVOTE]", which stays in the output.
                TempString = TempString.Replace("[EMAILNAME]", "[" + participant.Participate.Name + "THUMBUPSVOTE]");
                TempString = TempString.Replace("[MEETINPARTICIPANTBG]", bgClass);
                text += TempString;
            }

            // The whole block, markers included, is swapped for the joined rows; with no scored
            // participants it becomes an empty string.
            content = content.Replace(InnerHtmlResult, text);

            return content;
        }

        /// <summary>
        /// Returns the text from the start of Start through the end of End. Example: in
        /// "ab[S]xy[E]cd" Start is at 2 and End at 7, so the length is 5 + 3 and the result is
        /// "[S]xy[E]". Start must be present, since index -1 makes Substring throw.
        /// </summary>
        private string GetInnerHtmlTemplate(string content, string Start, string End)
        {
            var startIndex = content.IndexOf(Start);
            int length = content.IndexOf(End) - startIndex;
            return content.Substring(startIndex, length + End.Length);
        }

        /// <summary>
        /// These are static ServicePointManager settings, so they apply to the whole AppDomain:
        /// Expect100Continue sends the Expect header on requests with a body, and
        /// DefaultConnectionLimit allows up to 9999 concurrent connections per host.
        /// </summary>
        private void ManageServicePointManager()
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
        }

        /// <summary>
        /// Names longer than 18 characters are cut to 18 and given "...", so a 25-character name
        /// becomes 21 characters; shorter names pass unchanged.
        /// </summary>
        private string StripString(string str)
        {
            var result = str;
            if (result.Length > 18)
            {
                result = result.Substring(0, 18) + "...";
            }

            return result;
        }

        /// <summary>
        /// Sends the not-enough-responses email to each valid participant with ReportNoticeNotify
        /// set, then closes the meeting with campaign id 0 and expires the form.
        /// </summary>
        public void BuildNotice(FinalResultModel FinalReportModel)
        {
            string subject = $"STRETCH Notice – {FinalReportModel.Meeting.Subject} – Not Enough Completed STRETCH Meeting Wrap-Ups";
            string finalPreparedHtmlTemplate = Configuration.Instance["NO_ENOUGH_RESPONSE_HTML_TEMPLATE"];
            // A null flag is treated as a group meeting, because of the "?? true".
            this.streak.Build(FinalReportModel.ScoresParticpant, !FinalReportModel.Meeting.isFewParticpants ?? true);
            foreach (var user in FinalReportModel.TotalParticpant.Where(c => c.IsValid() && c.ReportNoticeNotify))
            {
                // Tags come from the meeting and total participant count, not from the full report
                // model that Build passes to GetTags.
                var tags = this.GetTags(FinalReportModel.Meeting, FinalReportModel.TotalParticpant.Count);
                finalPreparedHtmlTemplate = finalPreparedHtmlTemplate.ParseTags(tags);

                var reportSendingModel = new SendGridModel();
                reportSendingModel.PrepareMe(subject, user, finalPreparedHtmlTemplate, FinalReportModel.Meeting);
                SendGridAPI.SendEmailBySendGrid(reportSendingModel);
            }

            this.DataManagment.UpdateFinalCampaginIdAndClose(FinalReportModel.Meeting.Id, 0);

            TypeFormAPI.ExpireTypeForm(FinalReportModel.Meeting);
        }

        /// <summary>
        /// Alerts the fixed recipients about final reports still missing shortly after a meeting
        /// ends, and then about wrap-ups that were not sent.
        /// </summary>
        public void checkOnWrapupAndReport()
        {
            // All three recipients get every alert sent from this method.
            var notificationConstList = new List<MailAddress>
            {
                new MailAddress{Address="alex@mail.example",Name="Alex"},
                new MailAddress{Address="alex@company.example",Name="Alex"},
               new MailAddress{Address="sam@company.example",Name="Sam"}
            };

            // This selects meetings that ended in the last 10 seconds with no formId, meaning the
            // wrap-up was not sent. Because of the short window, each meeting is caught by roughly
            // one run only if the scheduler runs about every 10 seconds. The UTC ends are compared
            // with the UTC time.
            var utcNow = DateTime.UtcNow;
            var _meetingsWrapupNotSent = _unitOfWork.DoWork.List(c =>
                 EntityFunctions.AddSeconds(c.EnddateUTC.Value, 10) >= utcNow &&
                  c.EnddateUTC.Value <= utcNow &&
                  string.IsNullOrEmpty(c.formId)
                  && c.formId != "CLOSED").ToList();

            using (var Entitycontext = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                // Meetings that ended within the last 32 minutes and still have no finalcamaginId.
                foreach (var item in _unitOfWork.DoWork.List(c =>
                    EntityFunctions.AddMinutes(c.EnddateUTC.Value, 32) >= utcNow &&
                        c.EnddateUTC.Value <= utcNow &&
                         c.finalcamaginId == null).ToList())
                {
                    var AllParticipate = _unitOfWorkParticpantMeeting.DoWork.List(c => c.MeetingId == item.Id).ToList();
                    var halfHourSinceEnded = item.EnddateUTC.Value.AddMinutes(30);
                    var TenMinutesSinceEnded = item.EnddateUTC.Value.AddMinutes(10);

                    // Everyone submitted and more than 10 minutes have passed: alert and mark the
                    // meeting with the started value. A meeting with no participant rows also
                    // matches, since 0 equals 0.
                    if (AllParticipate.Where(c => c.SubmitDate.HasValue).Count()
                        == AllParticipate.Count() && utcNow > TenMinutesSinceEnded)
                    {
                        ManageData.WriteLog(string.Format("Notification final report meeting id: {0} and finalcamaginId {1} and allParticipate submited"
                            , item.Id, item.finalcamaginId));
                        this.SendMails(notificationConstList, item, true);
                        this.DataManagment.UpdateFinalSendGridAndClose(item.Id, (int)MeetingPortalEnums.started);
                    }
                    else if (halfHourSinceEnded <= utcNow)
                    {

                        // Reached only 30 to 32 minutes after the end, the tail of the query
                        // window. Example: 8 participants with 3 submitted fall in the small
                        // group, and 3 > 2 triggers the alert. 20 participants with 5 submitted
                        // are a large group but not above 5, so no alert is sent.
                        ManageData.WriteLog(string.Format("Notification final report meeting id: {0} and finalcamaginId {1} after 30 mins"
                        , item.Id, item.finalcamaginId));
                        // 2 or fewer participants match neither group, so no alert is sent for them.
                        if (AllParticipate.Count() > 2 && AllParticipate.Count() <= 12)
                        {
                            if (AllParticipate.Where(c => c.SubmitDate.HasValue).Count() > 2)
                            {
                                ManageData.WriteLog(string.Format("Notification final report meeting id: {0} and finalcamaginId {1} entered in small group"
                                  , item.Id, item.finalcamaginId));
                                this.SendMails(notificationConstList, item, true);
                                this.DataManagment.UpdateFinalSendGridAndClose(item.Id, (int)MeetingPortalEnums.started);
                            }

                        }
                        else if (AllParticipate.Count() > 12)
                        {
                            if (AllParticipate.Where(c => c.SubmitDate.HasValue).Count() > 5)
                            {
                                ManageData.WriteLog(string.Format("Notification final report meeting id: {0} and finalcamaginId {1} entered in large group"
                             , item.Id, item.finalcamaginId));
                                this.SendMails(notificationConstList, item, true);
                                this.DataManagment.UpdateFinalSendGridAndClose(item.Id, (int)MeetingPortalEnums.started);
                            }
                        }

                    }
                }
            }


            // The wrap-up alerts go out after the report pass, using the list fetched earlier with
            // the same utcNow.
            foreach (var item in _meetingsWrapupNotSent)
            {
                this.SendMails(notificationConstList, item);
            }
        }

        /// <summary>
        /// The subject depends on report: false gives "Wrap up not sent", true gives "Final Report
        /// not sent"; each address gets its own message naming the meeting id and subject.
        /// </summary>
        public void SendMails(List<MailAddress> mails, Meeting meeting, bool report = false)
        {
            string subject = "";
            if (!report)
            {
                subject = "Wrap up not sent";
            }
            else
            {
                subject = "Final Report not sent";
            }
            string message = string.Format("meeting id : {0} and subject is: {1}"
                                    , meeting.Id, meeting.Subject);
            foreach (var item in mails)
            {
                SendGridAPI.SendIndividualMessage(subject, message, item);
            }
        }

        public void Check()
        {
            this.checkOnWrapupAndReport();

            var meetingCheckList = new List<Meeting>();

            // Ready meetings of every MeetingTypeEnum value are collected before any report or
            // notice is sent.
            foreach (var item in Enum.GetValues(typeof(MeetingTypeEnum)).Cast<MeetingTypeEnum>())
            {
                var todayMeetings = this.GetMeetingsReadytoFinalReport(item);
                meetingCheckList.AddRange(todayMeetings);
            }

            foreach (var item in meetingCheckList)
            {
                var FinalReportModel = this.GetFinalReportData(item.formId);
                // Fewer than 2 submissions, or a group meeting whose model has
                // MeetingCanSendReport false, gets the notice instead of a report.
                if (FinalReportModel.SubmittedParticpant < 2 || (FinalReportModel.Meeting.MeetingType.Id == (int)MeetingTypeEnum.GroupMeeting && !FinalReportModel.MeetingCanSendReport))
                {
                    this.BuildNotice(FinalReportModel);
                }
                else
                {
                    // OnetoOne only for a few-participant meeting where everyone submitted;
                    // because templateType is a field that would carry over, it is assigned on
                    // every pass before Build reads it.
                    if (item.isFewParticpants != null && item.isFewParticpants.Value && FinalReportModel.IsAllSubmitted)
                    {
                        this.templateType = TemplateType.OnetoOne;
                    }
                    else
                    {
                        this.templateType = TemplateType.finalReport;
                    }

                    this.Build(FinalReportModel);
                }
            }
        }
    }
}
