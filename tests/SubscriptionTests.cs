/*
 * Checks that the id in a survey mail's unsubscribe link removes that person from later meetings
 * and from every survey mail until Subscribe restores them. Save stores a meeting through
 * SaveInvitation, Surveys runs ManageTypeForm.Check and returns only the mails it added to the
 * shared stub, and Registered and Sent reduce the results to sorted names so whole sets can be
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Models;
using Xunit;

namespace Portals.Models.Tests
{
    // Unsubscribing through the id of a mail's link, and subscribing again.
    public class SubscriptionTests
    {
        /// <summary>
        /// Shared and never reset, so Surveys counts mails before each Check.
        /// </summary>
        readonly ApiStub.Stub stub = ApiStandIn.Stub;

        // A meeting of org, ann and bob ending in two minutes: its survey is due (Check allows five minutes early).
        static int Save(string uid)
        {
            new ManageData().SaveInvitation(new Invitation("meetings@localhost")
            {
                Provider = "Microsoft Exchange Server 2010", FolderName = "INBOX", UniqueID = uid, Subject = uid, Status = "CONFIRMED",
                TimeZone = "UTC", TempStartDate = DateTime.Now.AddMinutes(-30), TempEndDate = DateTime.Now.AddMinutes(2),
                EndDateUTC = DateTime.Now.AddMinutes(2), MailDate = DateTime.Now, Duration = 32,
                Organizer = new List<MailAddress>() { new MailAddress() { Address = "org@example.com", Name = "org" } },
                EmailReception = new[] { "ann", "bob" }.Select(c => new MailAddress() { Address = c + "@example.com", Name = c, Role = "Required" }).ToList()
            }, 3);
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                // The database Id, not the uid, is what Registered filters on.
                return db.Meetings.Single(c => c.MeetingID == uid).Id;
            }
        }

        static string[] Registered(int meetingId)
        {
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
            {
                return db.MeetingUsers.Where(c => c.MeetingId == meetingId).Select(c => c.Participate.Name).OrderBy(c => c).ToArray();
            }
        }

        // The survey mails one ManageTypeForm.Check sends.
        List<ApiStub.Mail> Surveys()
        {
            int mails = stub.Mails.Count;
            new ManageTypeForm().Check();
            return stub.Mails.Skip(mails).ToList();
        }

        // As "recipient: meeting".
        static string[] Sent(List<ApiStub.Mail> mails)
        {
            // The recipient's display name plus the fifth word of the subject, which for these
            // meetings is the uid, for example "bob: m2".
            return mails.Select(m => m.To.Single().Split(' ')[0] + ": " + m.Subject.Split(' ')[4]).OrderBy(c => c).ToArray();
        }

        [Fact]
        public void Unsubscribe_link_stops_registration_and_surveys_until_subscribed_again()
        {
            // This class has no constructor reset, so the test prepares its own database.
            TestDatabase.Fresh();
            Save("m1");
            var annMail = Surveys().Single(m => m.To.Single().StartsWith("ann "));
            // Takes the id from ann's unsubscribe link, up to the closing quote or the next '&'.
            string id = Regex.Match(annMail.Body, @"Subscription/Index\?id=([^""&]+)").Groups[1].Value;
            // Saved before unsubscribing, so ann is still registered on m2.
            int m2 = Save("m2");

            Assert.True(new ManageParticpant().Unsubscripe(id));
            int m3 = Save("m3");

            Assert.Equal(new[] { "ann", "bob", "org" }, Registered(m2));
            Assert.Equal(new[] { "bob", "org" }, Registered(m3));
            // m1's survey was already sent and is not repeated; ann gets nothing, even for m2
            // where she is still registered.
            Assert.Equal(new[] { "bob: m2", "bob: m3", "org: m2", "org: m3" }, Sent(Surveys()));

            // An address stored without a meeting is kept only while it has not unsubscribed.
            ManageParticpant.RegisterParticpant(new MailAddress() { Address = "eve@example.com", Name = "eve" });
            using (var db = new Entity(ManageData.GetSqlConnectionString("Entity")))
                Assert.True(db.Participates.Any(c => c.Email == "eve@example.com"));

            // The capitalized address still resubscribes the lowercase ann.
            Assert.True(new ManageParticpant().Subscribe(new MailAddress() { Address = "Ann@example.com" }));
            int m4 = Save("m4");

            Assert.Equal(new[] { "ann", "bob", "org" }, Registered(m4));
            Assert.Equal(new[] { "ann: m4", "bob: m4", "org: m4" }, Sent(Surveys()));
        }
    }
}
