/*
 * Drives ManageTypeForm.Check and ReSend, TypeFormAPI's workspace cleanup and expiry, and
 * ManageSendGrid.SendMails against the shared stub, then reads back the forms, webhooks and mails
 * it recorded. AddEndedMeeting writes meetings straight into the database, and Load returns the
 * meeting with its MeetingUser rows so stored links and message ids can be matched to the mails.
 * The stub keeps entries across tests, so counts are taken before acting and only later entries
 * are checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Models;
using Portals.Models;
using Xunit;

namespace Portals.Models.Tests
{
    // Wrap-up surveys, resends and the workspace cleanup, through ManageTypeForm/TypeFormAPI/SendGridAPI
    // against the stand-in (stubs/ApiStub) on the seeded loopback address.
    public class SurveyTests
    {
        readonly ApiStub.Stub stub = ApiStandIn.Stub;

        public SurveyTests()
        {
            // Each test instance starts on a fresh database.
            TestDatabase.Fresh();
        }

        // An ended meeting of `count` people (the first organizes it, the third wants no wrap-ups).
        static Meeting AddEndedMeeting(int count, bool few, string subject = "Weekly sync")
        {
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                // Person 2 has WrapUpNotify off, so survey mails skip them; everyone wants
                // reports.
                var people = Enumerable.Range(0, count).Select(i => new Participate
                { Name = "Person " + i, Email = $"Person{i}@example.org", WrapUpNotify = i != 2, ReportNotify = true }).ToList();
                // Ended ten minutes ago, so Check treats its survey as due.
                var meeting = new Meeting
                {
                    MeetingID = Guid.NewGuid().ToString(), Subject = subject, Status = "CONFIRMED", timeZone = "UTC",
                    StartDate = DateTime.Now.AddHours(-1), EndDate = DateTime.Now.AddMinutes(-10), EnddateUTC = DateTime.UtcNow.AddMinutes(-10),
                    Duration = 50, MeetingtypeId = few ? 1 : 2, isFewParticpants = few, RecurringMeeting = false, Participate = people[0]
                };
                db.Participates.AddRange(people);
                db.Meetings.Add(meeting);
                // The first save assigns the meeting and participant Ids the MeetingUser rows
                // need.
                db.SaveChanges();
                db.MeetingUsers.AddRange(people.Select((p, i) => new MeetingUser { MeetingId = meeting.Id, ParticipateId = p.Id, IsOrganizer = i == 0 }));
                db.SaveChanges();
                return meeting;
            }
        }

        static (Meeting, List<MeetingUser>) Load(int meetingId)
        {
            var db = new Entity(ManageData.GetSqlConnectionString("Entity"));
            // Ordered by Id; the tests index this list as Person i.
            return (db.Meetings.Find(meetingId), db.MeetingUsers.Where(c => c.MeetingId == meetingId).OrderBy(c => c.Id).ToList());
        }

        static JsonNode Field(JsonObject form, string @ref)
        {
            // Null when no field has this ref; two fields with the same ref would throw.
            return form["fields"].AsArray().SingleOrDefault(f => (string)f["ref"] == @ref);
        }

        [Fact]
        public void Check_makes_one_form_and_hook_and_mails_each_participant_due()
        {
            int meetingId = AddEndedMeeting(3, false).Id;
            int forms = stub.Forms.Count, mails = stub.Mails.Count;

            new ManageTypeForm().Check();
            // The second run must neither build another form nor mail anyone again.
            new ManageTypeForm().Check();

            var (meeting, users) = Load(meetingId);
            Assert.Equal(forms + 1, stub.Forms.Count);
            var form = stub.Forms[meeting.formId];
            Assert.Equal(meeting.SurvayLink, (string)form["_links"]["display"]);
            // With three people the recognize question lists every participant, including the
            // opted-out one.
            Assert.Equal(new[] { "Person 0", "Person 1", "Person 2" },
                Field(form, "recognize")["properties"]["choices"].AsArray().Select(c => (string)c["label"]));
            Assert.Equal("http://localhost/TypeForm/WebHook", (string)stub.Webhooks[meeting.formId + "/WEBHooK"]["url"]);

            var sent = stub.Mails.Skip(mails).ToList();
            // Person 2 opted out of wrap-ups, so only two mails.
            Assert.Equal(new[] { "Person 0 <Person0@example.org>", "Person 1 <Person1@example.org>" }, sent.Select(m => m.To.Single()));
            for (int i = 0; i < 2; i++)
            {
                // Each link carries its recipient after #email=.
                Assert.Contains(meeting.SurvayLink + "#email=Person" + i, sent[i].Body);
                // The id is Crypto.encrypt of the lowercase address, followed directly by the
                // closing quote.
                Assert.Contains("http://localhost/Subscription/Index?id=" + Crypto.encrypt($"person{i}@example.org") + "\"", sent[i].Body);
                Assert.Equal(sent[i].MessageId, users[i].SGMessageID);
            }
            // No mail sent, so no message id stored.
            Assert.Null(users[2].SGMessageID);
        }

        /// <summary>
        /// Thirteen people, or a two-person one-to-one meeting: both drop the recognize question
        /// and its logic, and the one-to-one form uses its own hook.
        /// </summary>
        [Theory]
        [InlineData(13, false, "http://localhost/TypeForm/WebHook")]
        [InlineData(2, true, "http://localhost/TypeForm/WebHook1to1")]
        public void Check_leaves_out_the_participant_question_for_big_and_one_to_one_meetings(int count, bool few, string hook)
        {
            int meetingId = AddEndedMeeting(count, few).Id;

            new ManageTypeForm().Check();

            var (meeting, _) = Load(meetingId);
            var form = stub.Forms[meeting.formId];
            Assert.Equal("Weekly sync", (string)form["title"]);
            Assert.Null(Field(form, "recognize"));
            // A form with no logic counts as empty.
            Assert.Empty(form["logic"]?.AsArray() ?? new JsonArray());
            Assert.Equal(hook, (string)stub.Webhooks[meeting.formId + "/WEBHooK"]["url"]);
        }

        [Fact]
        public void Check_keeps_a_subject_with_quotes_and_markup_as_text_in_form_and_mails()
        {
            // Ampersand, quotes, markup and a backslash together.
            const string subject = "Q&A: \"<b>plans</b>\" \\ budget";
            int meetingId = AddEndedMeeting(3, false, subject).Id;
            int mails = stub.Mails.Count;

            new ManageTypeForm().Check();

            var (meeting, _) = Load(meetingId);
            Assert.Equal(subject, (string)stub.Forms[meeting.formId]["title"]);
            var sent = stub.Mails.Skip(mails).ToList();
            Assert.Equal(2, sent.Count);
            // In the mail &, ", < and > are HTML-encoded while the backslash stays as it is.
            Assert.All(sent, m => Assert.Contains("wrap up Q&amp;A: &quot;&lt;b&gt;plans&lt;/b&gt;&quot; \\ budget of", m.Body));
        }

        [Fact]
        public void ReSend_to_one_participant_mails_only_that_one()
        {
            int meetingId = AddEndedMeeting(3, false).Id;
            new ManageTypeForm().Check();
            var (meeting, users) = Load(meetingId);
            int mails = stub.Mails.Count;

            // The list holds Person 1 and Person 2, but only Person 1 is mailed because Person 2
            // opted out.
            Assert.True(new ManageTypeForm().ReSend(users.Skip(1).ToList(), meeting, true));
            Assert.True(new ManageTypeForm().ReSend(users[1].Id, true));

            Assert.Equal(new[] { "Person1@example.org", "Person1@example.org" }, stub.Mails.Skip(mails).Select(m => m.To.Single().Split('<', '>')[1]));
            // The latest resend's message id replaces the earlier one.
            Assert.Equal(stub.Mails.Last().MessageId, Load(meetingId).Item2[1].SGMessageID);
        }

        [Fact]
        public void ReSend_by_id_refuses_a_meeting_without_a_form()
        {
            // Check never ran, so the meeting has no form.
            var (_, users) = Load(AddEndedMeeting(3, false).Id);

            Assert.False(new ManageTypeForm().ReSend(users[0].Id, true));
        }

        [Fact]
        public void GetFormsByWorkspaceId_deletes_the_workspace_forms_only()
        {
            AddEndedMeeting(3, false);
            new ManageTypeForm().Check();
            var other = TypeFormAPI.BuildNew("{\"title\": \"Other\", \"workspace\": {\"href\": \"http://127.0.0.1:5080/workspaces/other\"}}");

            // Removes the forms in the "meetings" workspace, including the one Check built.
            TypeFormAPI.GetFormsByWorkspaceId("meetings");

            Assert.DoesNotContain(stub.Forms.Values, f => ((string)f["workspace"]?["href"])?.EndsWith("/meetings") == true);
            Assert.True(stub.Forms.ContainsKey(other.id));
        }

        [Fact]
        public void ExpireTypeForm_replaces_the_form_with_the_closed_notice()
        {
            int meetingId = AddEndedMeeting(3, false).Id;
            new ManageTypeForm().Check();
            var (meeting, _) = Load(meetingId);

            TypeFormAPI.ExpireTypeForm(meeting);

            var form = stub.Forms[meeting.formId];
            Assert.StartsWith("Weekly sync ", (string)form["title"]);
            // Checked through the "closed" field's title.
            Assert.Contains("closed 120 minutes", (string)Field(form, "closed")["title"]);
        }

        [Fact]
        public void SendMails_sends_one_plain_alert_per_address()
        {
            var (meeting, _) = Load(AddEndedMeeting(3, false).Id);
            int mails = stub.Mails.Count;

            // The second address has no Name.
            new ManageSendGrid().SendMails(new List<MailAddress> { new MailAddress { Address = "a@example.org", Name = "A" }, new MailAddress { Address = "b@example.org" } }, meeting);

            var sent = stub.Mails.Skip(mails).ToList();
            // A nameless address appears bare, without angle brackets.
            Assert.Equal(new[] { "A <a@example.org>", "b@example.org" }, sent.Select(m => m.To.Single()));
            // Plain text, sent from meetings@localhost.
            Assert.All(sent, m => Assert.Equal(("Wrap up not sent", "text/plain", "meetings@localhost"), (m.Subject, m.Type, m.From)));
            Assert.Contains($"meeting id : {meeting.Id}", sent[0].Body);
        }
    }
}
