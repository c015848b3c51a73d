/*
 * Drives the survey-answer and final-report path: AddMeeting stores a meeting through
 * SaveInvitation and attaches a new form, Answer posts a response to the stub and records it with
 * UpdateUserMeetingScores, and ManageSendGrid.Check turns the stored answers into report, notice
 * or staff-alert mails. The stub is one shared instance that this class never resets, so each test
 * notes stub.Mails.Count before acting and inspects only the mails added after it. The database,
 * by contrast, is rebuilt for every test by the constructor. Results are read back through Users
 * and short-lived Entity contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ManagmentLibrary.Repository.Helper;
using Models;
using Xunit;

namespace Portals.Models.Tests
{
    // Survey answers (ManageData) and final reports (ManageSendGrid.Check) against the stand-in (stubs/ApiStub).
    public class ReportTests
    {
        /// <summary>
        /// Shared with the other test classes and not cleared here, which is why every test counts
        /// mails before calling Check and skips that many afterwards.
        /// </summary>
        readonly ApiStub.Stub stub = ApiStandIn.Stub;
        static readonly HttpClient respondent = new HttpClient();

        public ReportTests()
        {
            // xUnit creates a new instance for each test, so every test starts on a freshly
            // prepared database.
            TestDatabase.Fresh();
        }

        static Entity Db()
        {
            // A new context per call, so each read comes from the database rather than from
            // entities an earlier context already tracked.
            return new Entity(ManageData.GetSqlConnectionString("Entity"));
        }

        // A meeting stored as an invitation is (names[0] organizes, the others are required), ended minutesAgo, with a form.
        static Meeting AddMeeting(int minutesAgo, bool few, bool recurring, params string[] names)
        {
            // Both the local end time and EndDateUTC come from this one instant, so they describe
            // the same moment.
            var end = DateTime.Now.AddMinutes(-minutesAgo);
            var invitation = new Invitation("meetings@localhost")
            {
                Provider = "Microsoft Exchange Server 2010", FolderName = "Inbox", UniqueID = Guid.NewGuid().ToString(),
                Subject = "Team sync", Status = "CONFIRMED", TimeZone = "UTC", TempStartDate = end.AddMinutes(-30),
                TempEndDate = end, EndDateUTC = end.ToUniversalTime(), Duration = 30, isFewParticpants = few
            };
            invitation.Organizer.Add(new MailAddress { Address = names[0] + "@example.org", Name = names[0] });
            invitation.EmailReception.AddRange(names.Skip(1).Select(n => new MailAddress { Address = n + "@example.org", Name = n, Role = "Required" }));
            // SaveInvitation creates the Meeting, Participate and MeetingUser rows that the rest
            // of the helper and the tests look up.
            new ManageData().SaveInvitation(invitation);
            using (var db = Db())
            {
                // MeetingID holds the invitation's GUID, so exactly one row matches.
                var meeting = db.Meetings.Single(c => c.MeetingID == invitation.UniqueID);
                // What ManageTypeForm.Check leaves (SaveInvitation closes a meeting that ended before today).
                meeting.formId = TypeFormAPI.BuildNew("{\"title\": \"Team sync\"}").id;
                // Null is the not-yet-handled state; the last test shows Check leaving a meeting
                // at null while answers are still missing.
                meeting.finalcamaginId = null;
                meeting.RecurringMeeting = recurring;
                db.SaveChanges();
                return meeting;
            }
        }

        // The respondent's answer recorded by the stand-in, as Typeform records it.
        static JsonNode Respond(string formId)
        {
            // An empty answers list is enough; the stub replies with the recorded response, whose
            // token and metadata.network_id the tests read.
            var request = new HttpRequestMessage(HttpMethod.Post, $"http://127.0.0.1:5080/forms/{formId}/responses")
            { Content = new StringContent("{\"answers\": []}", Encoding.UTF8, "application/json") };
            // The first test asserts that this exact User-Agent ends up in
            // MeetingUser.TypeFormAgent.
            request.Headers.UserAgent.ParseAdd("ReportTests/1.0");
            return JsonNode.Parse(respondent.Send(request).Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// votes is a ';' list of the names this participant votes for, with empty entries dropped,
        /// so "" means no votes; feelings is split without that option, so every entry is kept.
        /// Rating 4 and MeetingScore 8 are the same for every answer, and wand null means no
        /// magic-wand answer. The response is posted first so its token can be passed on with the
        /// answer.
        /// </summary>
        static JsonNode Answer(Meeting meeting, string name, string votes, string feelings, string onTime = "Yes", string effective = "Yes", string wand = null)
        {
            var response = Respond(meeting.formId);
            new ManageData().UpdateUserMeetingScores(new ParticipateAnswer
            {
                FormId = meeting.formId, Email = name.ToLower() + "@example.org", SubmittedDate = DateTime.Now, IsInMeeting = true,
                Rating = 4, MeetingScore = 8, VoteRefIds = votes.Split(';', StringSplitOptions.RemoveEmptyEntries).ToList(),
                MeetingFeelingAnswer = feelings.Split(';').ToList(), IsMeetingStartOnTimeAnswer = onTime, EffectiveMeetingAnswer = effective,
                MissingAnswer = wand, TypeFormToken = (string)response["token"]
            });
            // Returned so a test can compare the stored network id with what the stub recorded.
            return response;
        }

        /// <summary>
        /// Keyed by participant name, which Include("Participate") loads; two participants with the
        /// same name in one meeting would make ToDictionary throw.
        /// </summary>
        static Dictionary<string, MeetingUser> Users(int meetingId)
        {
            using (var db = Db())
                return db.MeetingUsers.Include("Participate").Where(c => c.MeetingId == meetingId).ToDictionary(c => c.Participate.Name);
        }

        static void NoTagLeft(string body)
        {
            // Fails if any bracketed tag of letters and underscores, such as [MEETINGNAME], or
            // %EMAIL% survives template filling.
            Assert.DoesNotMatch(@"\[[A-Za-z_]+\]|%EMAIL%", body);
        }

        static int Count(string text, string part)
        {
            // Counts non-overlapping occurrences from the length removed, for example text "abab"
            // and part "ab": (4 - 0) / 2 = 2. An empty part would divide by zero.
            return (text.Length - text.Replace(part, "").Length) / part.Length;
        }

        [Fact]
        public void Answers_recount_votes_and_replace_a_resubmitted_participants_feelings()
        {
            // Ann votes for Bob and Cy and Bob votes for Cy, so ordered by name Ann, Bob, Cy hold
            // 0, 1 and 2 votes.
            var meeting = AddMeeting(20, false, false, "Ann", "Bob", "Cy");
            var response = Answer(meeting, "Ann", "Bob;Cy", "Energized;Curious");
            Answer(meeting, "Bob", "Cy", "Fine");
            Assert.Equal(new int?[] { 0, 1, 2 }, Users(meeting.Id).OrderBy(c => c.Key).Select(c => c.Value.VoteResult));

            // Bob answers again and moves his vote from Cy to Ann; the expected 1, 1, 1 shows the
            // counts are rebuilt from each participant's latest answer, not added on.
            Answer(meeting, "Bob", "Ann", "Stuck;Fine");

            var users = Users(meeting.Id);
            Assert.Equal(new int?[] { 1, 1, 1 }, users.OrderBy(c => c.Key).Select(c => c.Value.VoteResult));
            Assert.Equal("Stuck;Fine", users["Bob"].MeetingFeelingAnswer);
            using (var db = Db())
            {
                string Feelings(string name)
                {
                    int? id = users[name].ParticipateId;
                    // Sorted so the comparison ignores row order; Bob's single "Fine" row shows
                    // his first answer's feelings were removed before the new ones were stored.
                    return string.Join(";", db.EMOJIAnswers.Where(c => c.MeetingId == meeting.Id && c.ParticpantId == id).Select(c => c.Emoji).OrderBy(c => c));
                }
                Assert.Equal("Fine;Stuck", Feelings("Bob"));
                Assert.Equal("Curious;Energized", Feelings("Ann"));
            }
            Assert.Equal((string)response["metadata"]["network_id"], users["Ann"].TypeFormNetworkId);
            Assert.Equal("ReportTests/1.0", users["Ann"].TypeFormAgent);
        }

        [Fact]
        public void Check_mails_the_report_to_each_participant_who_wants_it_closes_it_and_expires_its_form()
        {
            // Four people; Cy is opted out of reports just below and Dee never answers.
            var meeting = AddMeeting(150, false, true, "Ann", "Bob", "Cy", "Dee");
            using (var db = Db())
            {
                db.Participates.Single(c => c.Name == "Cy").ReportNotify = false;
                db.SaveChanges();
            }
            // Cy says the meeting did not start on time, Bob says it was not effective, and Cy's
            // wand answer is only a space.
            Answer(meeting, "Ann", "Bob;Cy", "Energized;Productive", wand: "A shorter agenda");
            Answer(meeting, "Bob", "Cy", "Energized", effective: "No", wand: "Start on time");
            Answer(meeting, "Cy", "Bob", "Fine;Curious", onTime: "No", wand: " ");
            int mails = stub.Mails.Count;

            new ManageSendGrid().Check();

            var sent = stub.Mails.Skip(mails).ToList();
            // Cy has ReportNotify off, so reports go to Ann, Bob and Dee; Dee gets one although
            // she never answered.
            Assert.Equal(new[] { "Ann <ann@example.org>", "Bob <bob@example.org>", "Dee <dee@example.org>" }, sent.Select(m => m.To.Single()).OrderBy(t => t));
            var users = Users(meeting.Id);
            foreach (var mail in sent)
            {
                NoTagLeft(mail.Body);
                Assert.StartsWith(" STRETCH Report :  ", mail.Subject);
                // Expected figures from the three answers: on time 2 of 3 (Cy said No) is 66.7%,
                // effective 2 of 3 (Bob said No), wand 2 of 3 because Cy's blank answer does not
                // count, and Energized is chosen by both Ann and Bob.
                Assert.Contains("<strong>75", mail.Body);
                Assert.Contains("<strong>66.7%</strong> thought meeting <br>started on time", mail.Body);
                Assert.Contains("<strong>66.7%</strong> got what they needed", mail.Body);
                Assert.Contains("67% added Magic Wand reflections.", mail.Body);
                Assert.Contains("most common feeling about these meetings has been Energized", mail.Body);
                Assert.Contains("mood 7 of 7", mail.Body);
                // The key is the display name before the space; each report's message id must be
                // stored on that recipient's MeetingUser row.
                Assert.Equal(mail.MessageId, users[mail.To.Single().Split(' ')[0]].SGFinalReportMessageID);
            }
            // Thumbs-up images shown for the names the reader voted for, hidden for the others.
            string shown = "<img src='https://app-host.example/images/numbers/noNumber.png'", hidden = "<img style='display:none';";
            // Ann voted for Bob and Cy, so two of the four names show the image and two hide it;
            // Bob voted only for Cy, and Dee voted for nobody.
            var byName = sent.ToDictionary(m => m.To.Single().Split(' ')[0], m => m.Body);
            Assert.Equal((2, 2), (Count(byName["Ann"], shown), Count(byName["Ann"], hidden)));
            Assert.Equal((1, 3), (Count(byName["Bob"], shown), Count(byName["Bob"], hidden)));
            Assert.Equal((0, 4), (Count(byName["Dee"], shown), Count(byName["Dee"], hidden)));
            // Dee chose no feelings, so her own sentiment line uses this wording.
            Assert.Contains("has been 'There is no sentiment'", byName["Dee"]);

            using (var db = Db())
            {
                var stored = db.Meetings.Find(meeting.Id);
                // The closed state is what keeps the second Check below from reporting this
                // meeting again.
                Assert.Equal((int)MeetingPortalEnums.finalcamaginClosed, stored.finalcamaginId);
                // (12 + 6*2 + 8.5) / 3 + 4, the mood scale GetBarometerState reads.
                Assert.Equal(14.83m, Math.Round(stored.MeetingOverAllScore.Value, 2));
                Assert.Contains("STRETCH Report: Team sync", stored.TemplateSent);
            }
            // The form's first field now has ref "closed", which matches ExpireTypeForm's result
            // in SurveyTests.
            Assert.Equal("closed", (string)stub.Forms[meeting.formId]["fields"][0]["ref"]);

            new ManageSendGrid().Check();
            // The second run adds nothing: the total is still the three reports from the first
            // run.
            Assert.Equal(mails + 3, stub.Mails.Count);
        }

        [Fact]
        public void Report_data_without_submitters_and_word_cloud_of_a_participant_without_feelings()
        {
            var meeting = AddMeeting(20, false, false, "Ann", "Bob", "Cy");

            // With no answers stored, the magic-wand section uses its no-data sentence.
            var data = new ManageMeetings().GetFinalReportData(meeting.formId);
            Assert.Contains("There were no magic wand reflections.", data.MagicWand);

            // Only participant 1 has a feeling, and 99 used below is not a key.
            data.ParticpantEmoji = new Dictionary<int, List<string>> { { 1, new List<string> { "Fine" } } };
            var body = new FinalReportFields("[WORDCLOUDIMAGESTART]word cloud[WORDCLOUDIMAGEEND]", data).AppendWordcloudImage(99);
            // Each feeling appears as name-count-flag; Fine is counted once from participant 1,
            // and with participant 99 absent from the dictionary every flag is False.
            Assert.Contains("values=Stuck-0-False;Overwhelmed-0-False;Disengaged-0-False;Fine-1-False;", body);
        }

        [Fact]
        public void Check_sends_the_notice_instead_for_one_answer_or_under_20_percent_of_10_or_more()
        {
            // One answer out of three participants is expected to give the notice.
            var meeting = AddMeeting(150, false, false, "Ann", "Bob", "Cy");
            Answer(meeting, "Bob", "Ann", "Fine");
            var large = AddMeeting(150, false, false, Enumerable.Range(0, 11).Select(i => "P" + i).ToArray());
            // Two answers out of eleven, about 18%, falls under the 20% mark in the test's name.
            Answer(large, "P1", "P0", "Fine");
            Answer(large, "P2", "P0", "Fine");
            int mails = stub.Mails.Count;

            new ManageSendGrid().Check();

            var sent = stub.Mails.Skip(mails).ToList();
            // Every participant of both meetings gets the notice: 3 + 11 mails.
            Assert.Equal(3 + 11, sent.Count);
            foreach (var mail in sent)
            {
                NoTagLeft(mail.Body);
                Assert.Equal("STRETCH Notice – Team sync – Not Enough Completed STRETCH Meeting Wrap-Ups", mail.Subject);
            }
            // Only the small meeting's three notices name its participant count of 3.
            Assert.Equal(3, sent.Count(m => m.Body.Contains("Not enough of the 3 participants of Team sync")));
            using (var db = Db())
                Assert.Equal(new int?[] { 0, 0 }, new[] { meeting.Id, large.Id }.Select(id => db.Meetings.Find(id).finalcamaginId));
            // The form is closed even when only the notice went out.
            Assert.Equal("closed", (string)stub.Forms[meeting.formId]["fields"][0]["ref"]);
        }

        [Fact]
        public void Check_mails_a_one_to_one_both_answered_the_body_of_its_scenario_and_one_answered_the_notice()
        {
            // pair is not marked few and gets regular answers, so it gets the full report and a
            // satisfaction score; lone and meeting are one-to-one.
            var pair = AddMeeting(90, false, false, "Eve", "Fay");
            Answer(pair, "Eve", "Fay", "Energized");
            Answer(pair, "Fay", "Eve", "Productive");
            var lone = AddMeeting(90, true, false, "Cy", "Dee");
            var meeting = AddMeeting(90, true, false, "Ann", "Bob");
            // One-to-one answers go through UpdateParticpantMeetingAnswer1To1: Ann and Bob both
            // call it a Planning meeting with questions left unanswered, and in lone only Cy
            // answers.
            foreach (var (m, name, advance) in new[] { (meeting, "Ann", "Yes"), (meeting, "Bob", "Somewhat"), (lone, "Cy", "Yes") })
                new ManageData().UpdateParticpantMeetingAnswer1To1(new ParticipateAnswer
                {
                    FormId = m.formId, Email = name.ToLower() + "@example.org", SubmittedDate = DateTime.Now, MeetingAdvanceAnswer1to1 = advance,
                    DoYouKnowMeetingKindAnswer1to1 = "Yes", MeetingKindAnswer1to1 = "Planning", QuestionsNotAnswerAnswer1to1 = "Yes"
                });
            int mails = stub.Mails.Count;

            new ManageSendGrid().Check();

            var sent = stub.Mails.Skip(mails).ToDictionary(m => m.To.Single().Split(' ')[0], m => m.Body);
            // The expected body is the configured scenario template with its three tags filled;
            // the date is ToFormat12h followed by two spaces and the zone name.
            var expected = Configuration.Instance["1_1Scenario_advance_noQuestion"].Replace("[MEETINGKIND]", "Planning")
                .Replace("[MEETINGNAME]", "Team sync").Replace("[MEETINGDATE]", meeting.StartDate.Value.ToFormat12h() + "  UTC");
            // Confirms the template picked for Ann's Yes and Bob's Somewhat is the one describing
            // both their answers.
            Assert.Contains("you both named it a Planning meeting; you both left with questions not answered", expected);
            Assert.Equal(new[] { expected, expected }, new[] { sent["Ann"], sent["Bob"] });
            // lone has one answer out of two, so both of its participants get the notice.
            Assert.Contains("Not enough of the 2 participants", sent["Cy"]);
            Assert.Contains("Not enough of the 2 participants", sent["Dee"]);
            // The one-to-one report stores no satisfaction score, whatever the report before it stored.
            using (var db = Db())
                Assert.Equal((0m, true), (db.Meetings.Find(meeting.Id).MeetingOverAllScore.Value, db.Meetings.Find(pair.Id).MeetingOverAllScore > 0));
            // A one-to-one wrap-up needs no start-on-time answer to extend the wrap-up streak.
            var users = Users(lone.Id);
            // Cy answered and his streak is 1; Dee did not, and hers stays 0.
            Assert.Equal("1", ManageStreak.GetLastStreakValue(users["Cy"].ParticipateId.Value, streaksType.Wrapup));
            Assert.Equal("0", ManageStreak.GetLastStreakValue(users["Dee"].ParticipateId.Value, streaksType.Wrapup));
        }

        [Fact]
        public void Check_alerts_staff_for_a_meeting_ended_10_minutes_ago_with_all_answers_in()
        {
            // done has both answers in; waiting has only Cy's.
            var done = AddMeeting(15, false, false, "Ann", "Bob");
            var waiting = AddMeeting(15, false, false, "Cy", "Dee");
            foreach (var name in new[] { "Ann", "Bob" })
                Answer(done, name, "", "Fine");
            Answer(waiting, "Cy", "", "Fine");
            int mails = stub.Mails.Count;

            // On a server not on UTC, too.
            TestDatabase.InZone("America/New_York", () => { new ManageSendGrid().Check(); return 0; });

            var sent = stub.Mails.Skip(mails).ToList();
            // Only done triggers alerts, one to each of the three staff addresses, although Check
            // runs under the America/New_York zone.
            Assert.Equal(new[] { "Alex <alex@company.example>", "Alex <alex@mail.example>", "Sam <sam@company.example>" }, sent.Select(m => m.To.Single()).OrderBy(t => t));
            Assert.All(sent, m => Assert.Equal(("Final Report not sent", $"meeting id : {done.Id} and subject is: Team sync"), (m.Subject, m.Body)));
            using (var db = Db())
            {
                // done moves to started, while waiting stays null so a later Check can still
                // handle it.
                Assert.Equal((int)MeetingPortalEnums.started, db.Meetings.Find(done.Id).finalcamaginId);
                Assert.Null(db.Meetings.Find(waiting.Id).finalcamaginId);
            }
        }
    }
}
