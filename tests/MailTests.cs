/*
 * Runs ManageMail.Check against a live IMAP mailbox and a fresh database, using .eml fixtures
 * whose date placeholders are shifted to lie around today. Each test appends fixtures unread, runs
 * Check, then reads meetings, roles, recurrence rules and cancellations back through Entity;
 * running Check again with nothing new must change nothing, and the mailbox must end with nothing
 * unread.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;
using MimeKit;
using Models;
using Xunit;

namespace Portals.Models.Tests
{
    /// <summary>
    /// Reading invitations through ManageMail.Check on a fresh database and an emptied mailbox (.ci/imap-start.sh starts it).
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// Expected MeetingID of every stored occurrence of the Google series; the test filters
        /// meetings by it.
        /// </summary>
        const string GoogleUid = "5k2j9d8f7g6h5j4k3l2m1n0p9q@google.com";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from a fresh database
        /// and two empty folders: all messages are flagged deleted, then expunged.
        /// </summary>
        public MailTests()
        {
            TestDatabase.Fresh();
            using (var client = Mailbox())
            {
                foreach (var folder in new[] { client.Inbox, client.GetFolder("Deleted Items") })
                {
                    folder.Open(FolderAccess.ReadWrite);
                    folder.AddFlags(folder.Search(SearchQuery.All), MessageFlags.Deleted, true);
                    folder.Expunge();
                }
            }
        }

        /// <summary>
        /// Connects with TLS from the first byte and logs in with the mailbox settings; the caller
        /// disposes the client.
        /// </summary>
        static ImapClient Mailbox()
        {
            var client = new ImapClient();
            client.Connect(Configuration.Instance["IMAP_HOST"], int.Parse(Configuration.Instance["IMAP_PORT"]), MailKit.Security.SecureSocketOptions.SslOnConnect);
            client.Authenticate(Configuration.Instance["EMAIL"], Configuration.Instance["EMAIL_PASSWORD"]);
            return client;
        }

        /// <summary>
        /// Appends the mails unread to their folder ("Deleted Items/x.eml" or INBOX), with {{Dn}} set to the date n
        /// days from today (yyyyMMdd) and {{WDn}} to that date's weekday (MO..SU).
        /// </summary>
        static void Deliver(params string[] mails)
        {
            using (var client = Mailbox())
            {
                foreach (var mail in mails)
                {
                    // A slash routes the fixture to Deleted Items, yet only the file name is read,
                    // from the Mail folder beside the test binaries: "Deleted
                    // Items/google-ends-early.eml" loads Mail/google-ends-early.eml.
                    var folder = mail.Contains('/') ? client.GetFolder("Deleted Items") : client.Inbox;
                    var text = Regex.Replace(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Mail", Path.GetFileName(mail))), @"\{\{(W?D)(\d+)\}\}", m =>
                    {
                        var day = DateTime.Today.AddDays(int.Parse(m.Groups[2].Value));
                        // {{D3}} becomes the date three days on as yyyyMMdd; {{WD1}} becomes the
                        // first two letters of tomorrow's English weekday in capitals, e.g. TU for
                        // Tuesday, as iCalendar BYDAY codes are written.
                        return m.Groups[1].Value == "D" ? day.ToString("yyyyMMdd") : day.DayOfWeek.ToString().Substring(0, 2).ToUpper();
                    });
                    // No flags, so the message arrives unseen and Unread counts it until Check
                    // marks it.
                    folder.Append(MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(text))), MessageFlags.None);
                }
            }
        }

        static int Unread()
        {
            using (var client = Mailbox())
            {
                return new[] { client.Inbox, client.GetFolder("Deleted Items") }.Sum(c => { c.Open(FolderAccess.ReadOnly); return c.Search(SearchQuery.NotSeen).Count; });
            }
        }

        static System.Collections.Generic.Dictionary<string, string> Roles(Entity db, int meetingId)
        {
            // Loads the rows first, then keys roles by participant email in memory; ToDictionary
            // throws on a repeated email, so each count below also proves no address is stored
            // twice.
            return db.MeetingUsers.Where(c => c.MeetingId == meetingId).ToList().ToDictionary(c => c.Participate.Email, c => c.ParticpantRole);
        }

        [Fact]
        public void CheckStoresOutlookInvitationWithRolesAndSkipsPlainMail()
        {
            Deliver("outlook-invite.eml", "plain.eml");
            new ManageMail().Check();

            // Expected start: 14:00 three days from today, in the invitation's own zone rather
            // than converted.
            var start = DateTime.SpecifyKind(DateTime.Today.AddDays(3).AddHours(14), DateTimeKind.Unspecified);
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var meeting = db.Meetings.Single();
                Assert.Equal("Quarterly planning", meeting.Subject);
                Assert.Equal("Room 2.01", meeting.Location);
                Assert.Equal("W. Europe Standard Time", meeting.timeZone);
                Assert.Equal("meetings@localhost", meeting.ServiceEmail);
                Assert.Equal(start, meeting.StartDate);
                Assert.Equal(start.AddHours(1), meeting.EndDate);
                Assert.Equal(60, meeting.Duration);
                // EnddateUTC is the 15:00 end read as Berlin time, the IANA zone for W. Europe
                // Standard Time, then turned to UTC: 13:00 in summer, 14:00 in winter.
                Assert.Equal(TimeZoneInfo.ConvertTimeToUtc(start.AddHours(1), TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin")), meeting.EnddateUTC);
                // Four participants make a group meeting here, while the two-person Google series
                // below is one-to-one.
                Assert.Equal((int)MeetingTypeEnum.GroupMeeting, meeting.MeetingtypeId);
                Assert.False(meeting.isFewParticpants);
                // The service mailbox is invited too, but is no participant.
                var roles = Roles(db, meeting.Id);
                Assert.Equal(4, roles.Count);
                Assert.Equal("Organizer", roles["olivia@contoso.example"]);
                Assert.Equal("Required", roles["bob@contoso.example"]);
                Assert.Equal("Required", roles["carol@contoso.example"]);
                Assert.Equal("Optional", roles["dave@contoso.example"]);
            }
            Assert.Equal(0, Unread());

            // A second run with nothing new must not add a meeting or a participant row.
            new ManageMail().Check();
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                Assert.Equal(1, db.Meetings.Count());
                Assert.Equal(4, db.MeetingUsers.Count());
            }
        }

        [Fact]
        public void CheckStoresGoogleSeriesItsCancelledOccurrenceAndItsEarlyEnd()
        {
            Deliver("google-weekly.eml", "google-cancel.eml");
            new ManageMail().Check();

            var start = DateTime.Today.AddDays(1).AddHours(10);
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                // Weekly from tomorrow, set up for the coming 30 days.
                var meetings = db.Meetings.Where(c => c.MeetingID == GoogleUid).OrderBy(c => c.StartDate).ToList();
                // Occurrences fall 1, 8, 15, 22 and 29 days from today; day 36 lies past the 30
                // days.
                Assert.Equal(new[] { 0, 7, 14, 21, 28 }.Select(c => (DateTime?)start.AddDays(c)), meetings.Select(c => c.StartDate));
                Assert.All(meetings, c => Assert.Equal("America/New_York", c.timeZone));
                // The cancelled occurrence stays as a row with status CANCELLED; only the second,
                // seven days after the first, is marked.
                Assert.Equal(new[] { 7 }, meetings.Where(c => c.Status == "CANCELLED").Select(c => (c.StartDate.Value - start).Days));
                var cancelled = db.CanceledMeetingOccurances.Single();
                // The cancellation record holds the occurrence's date at midnight, while the
                // meeting row keeps its 10:00 start.
                Assert.Equal(start.Date.AddDays(7), cancelled.StartDate);
                Assert.Equal("OCCURANCE", cancelled.CanceledType);
                var rule = db.RecurringMeetings.Single();
                // Days holds the weekday's full name, e.g. "Weekly Tuesday" when tomorrow is a
                // Tuesday.
                Assert.Equal("Weekly " + start.DayOfWeek, rule.Frequancy + " " + rule.Days);

                var first = meetings[0];
                Assert.Equal((int)MeetingTypeEnum.OneToOne, first.MeetingtypeId);
                Assert.True(first.isFewParticpants);
                Assert.Equal(30, first.Duration);
                // Google lists the organizer among the attendees: stored once, as organizer.
                var roles = Roles(db, first.Id);
                Assert.Equal(2, roles.Count);
                Assert.Equal("Organizer", roles["greg@gmail.example"]);
                Assert.Equal("Required", roles["hana@company.example"]);
                // A later occurrence gets the same two participants as the first.
                Assert.Equal(2, Roles(db, meetings[2].Id).Count);
            }

            // Moved to Deleted Items: the series now ends after the third meeting.
            Deliver("Deleted Items/google-ends-early.eml");
            // Check runs twice: the first applies the shortened series from Deleted Items, the
            // second must leave it as it is.
            new ManageMail().Check();
            new ManageMail().Check();
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                var starts = db.Meetings.Where(c => c.MeetingID == GoogleUid).OrderBy(c => c.StartDate).Select(c => c.StartDate).ToList();
                // Days 21 and 28 are gone; the cancelled day-7 row remains among the three.
                Assert.Equal(new[] { 0, 7, 14 }.Select(c => (DateTime?)start.AddDays(c)), starts);
                Assert.Equal(1, db.CanceledMeetingOccurances.Count());
            }
            Assert.Equal(0, Unread());
        }
    }
}
