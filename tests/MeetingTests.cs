/*
 * Drives ManageData, ManageMeetings, ManageRecurringMeeting and ManageStreak against a database
 * made fresh for each test. Most tests save one weekly invitation on Mondays and Wednesdays from
 * the next Monday, then check the occurrences, participants, updates and cancellations stored for
 * it. Others add ended meetings by hand, with UTC end times set minutes in the past, to test the
 * reminder, final-report and survey windows, or record answers to test streak counting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Xunit;

namespace Portals.Models.Tests
{
    public class MeetingTests
    {
        /// <summary>
        /// Fixed once per test run: 10:00 on the first Monday after today, a week on when today is
        /// a Monday.
        /// </summary>
        static readonly DateTime Start = NextMonday().AddHours(10);

        static DateTime NextMonday()
        {
            var day = DateTime.Today.AddDays(1);
            while (day.DayOfWeek != DayOfWeek.Monday)
            {
                day = day.AddDays(1);
            }
            return day;
        }

        /// <summary>
        /// Organizer plus four invitees, the fourth optional, repeating Mondays and Wednesdays
        /// weekly until 20 days after Start; UniqueID is the same on every call, so later saves
        /// update one series.
        /// </summary>
        static Invitation WeeklyInvitation(string subject)
        {
            var people = new[] { "ann", "bob", "cid", "dee" };
            return new Invitation("meetings@localhost")
            {
                Provider = "Microsoft Exchange Server 2010",
                FolderName = "INBOX",
                UniqueID = "weekly-1",
                Subject = subject,
                Status = "CONFIRMED",
                Location = "Room 1",
                TimeZone = "UTC",
                StartDate = Start,
                TempStartDate = Start,
                TempEndDate = Start.AddMinutes(30),
                EndDateUTC = Start.AddMinutes(30),
                MailDate = DateTime.Now,
                Duration = 30,
                IsRecurring = true,
                Organizer = new List<MailAddress>() { new MailAddress() { Address = "org@example.com", Name = "Org" } },
                EmailReception = people.Select((c, i) => new MailAddress() { Address = c + "@example.com", Name = c, Role = i == 3 ? "Optional" : "Required" }).ToList(),
                RecurrenceRule = new RecurrenceRule() { Frequancy = "Weekly", Interval = 1, Days = "Monday;Wednesday", ByDay = "MO,WE", UntilDate = Start.Date.AddDays(20) }
            };
        }

        static Entity Db()
        {
            return new Entity(ManageData.GetSqlConnectionString("Entity"));
        }

        [Fact]
        public void SaveInvitationStoresMeetingParticipantsAndWeeklyOccurrences()
        {
            TestDatabase.Fresh();
            new ManageData().SaveInvitation(WeeklyInvitation("Plan"), 5);

            using (var db = Db())
            {
                var meetings = db.Meetings.OrderBy(c => c.StartDate).ToList();
                var first = meetings.First();
                // Organizer plus four invitees counts as a group meeting, and the meeting's
                // Participate is the organizer.
                Assert.Equal((int)MeetingTypeEnum.GroupMeeting, first.MeetingtypeId);
                Assert.Equal("org@example.com", first.Participate.Email);
                var roles = db.MeetingUsers.Where(c => c.MeetingId == first.Id).ToList().ToDictionary(c => c.Participate.Email, c => c.ParticpantRole);
                // Five roles: the organizer and the four invitees, dee being the one marked
                // optional.
                Assert.Equal(5, roles.Count);
                Assert.Equal("Organizer", roles["org@example.com"]);
                Assert.Equal("Required", roles["ann@example.com"]);
                Assert.Equal("Optional", roles["dee@example.com"]);
                // Mondays and Wednesdays up to the until date, 20 days on: the first Monday, then 5 more.
                Assert.Equal(6, meetings.Count);
                // Occurrences fall 0, 2, 7, 9, 14 and 16 days after Start; the Monday at day 21 is
                // past the until date.
                Assert.All(meetings, c => Assert.Contains(c.StartDate.Value.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Wednesday }));
                Assert.All(meetings, c => Assert.Equal(10, c.StartDate.Value.Hour));
                // Each generated occurrence has its own five participant rows.
                Assert.All(meetings.Skip(1), c => Assert.Equal(5, db.MeetingUsers.Count(u => u.MeetingId == c.Id)));
            }

            // Same UniqueID again: the series is updated in place, keeping six meetings and one
            // rule, with the new subject.
            new ManageData().SaveInvitation(WeeklyInvitation("Plan v2"), 5);
            using (var db = Db())
            {
                Assert.Equal(6, db.Meetings.Count());
                Assert.Equal(1, db.RecurringMeetings.Count());
                Assert.Equal("Plan v2", db.Meetings.OrderBy(c => c.StartDate).First().Subject);
            }

            var cancel = WeeklyInvitation("Plan v2");
            cancel.IsRecurring = false;
            cancel.Status = "CANCELLED";
            cancel.IsOccuranceCanceled = true;
            // Cancels the first Wednesday, given as a date with no time of day.
            cancel.CanceledOccuranceStartDate = Start.Date.AddDays(2);
            new ManageData().SaveInvitation(cancel, 5);
            using (var db = Db())
            {
                var cancelled = db.Meetings.Single(c => c.Status == "CANCELLED");
                // The cancelled row keeps its 10:00 start; the record keeps the bare date.
                Assert.Equal(Start.AddDays(2), cancelled.StartDate);
                var record = db.CanceledMeetingOccurances.Single();
                Assert.Equal("OCCURANCE", record.CanceledType);
                Assert.Equal(Start.Date.AddDays(2), record.StartDate);
            }

            // Rebuilding the series keeps the cancelled occurrence out.
            new ManageData().SaveInvitation(WeeklyInvitation("Plan v3"), 5);
            using (var db = Db())
            {
                // Six occurrences less the cancelled Wednesday: the cancelled row is not rebuilt.
                Assert.Equal(5, db.Meetings.Count());
                Assert.DoesNotContain(db.Meetings.ToList(), c => c.StartDate.Value.Date == Start.Date.AddDays(2));
            }
        }

        [Fact]
        public void MeetingHistoryOverDateRangeAndLastOccurance()
        {
            TestDatabase.Fresh();
            new ManageData().SaveInvitation(WeeklyInvitation("Plan"), 5);
            var manager = new ManageMeetings();
            using (var db = Db())
            {
                var ann = db.Participates.Single(c => c.Email == "ann@example.com").Id;
                var meetings = db.Meetings.OrderBy(c => c.StartDate).ToList();

                // The end day counts whole: Monday to Wednesday holds two 30-minute occurrences.
                Assert.Equal(2, manager.GetLastMeetings(ann, Start.Date, Start.Date.AddDays(3)).Count);
                // Monday and Wednesday at 30 minutes each give 60.
                Assert.Equal(60, manager.GetMeetingsDuration(ann, Start.Date, Start.Date.AddDays(2)));
                // Nine to two days before Start lies before the series, so nothing counts.
                Assert.Equal(0, manager.GetMeetingsDuration(ann, Start.Date.AddDays(-9), Start.Date.AddDays(-2)));

                // Sorted by start, index 2 is day 7, whose last occurrence is day 2 at index 1;
                // the first meeting has none.
                Assert.Equal(meetings[1].Id, manager.GetLastOccurance(meetings[2]).Id);
                Assert.Null(manager.GetLastOccurance(meetings[0]));
                // The previous occurrence's participants: organizer and four invitees.
                Assert.Equal(5, manager.GetLastOccurancesMeetingUsers(meetings[2]).Count);
            }
        }

        /// <summary>
        /// Adds a meeting that ended the given minutes ago by the UTC clock, with a form id, and
        /// saves it so it has an Id.
        /// </summary>
        static Meeting Ended(Entity db, int minutesAgo, MeetingTypeEnum type)
        {
            var meeting = new Meeting() { MeetingID = Guid.NewGuid().ToString(), Subject = "Ended " + minutesAgo, Status = "CONFIRMED", formId = "form" + minutesAgo, EnddateUTC = DateTime.UtcNow.AddMinutes(-minutesAgo), MeetingtypeId = (int)type };
            db.Meetings.Add(meeting);
            db.SaveChanges();
            return meeting;
        }

        [Fact]
        public void ReminderListsMeetingsInsideTheirWindowOnly()
        {
            TestDatabase.Fresh();
            using (var db = Db())
            {
                // Group meetings: reminder after 60 minutes, survey closes after 120.
                Ended(db, 45, MeetingTypeEnum.GroupMeeting);
                var due = Ended(db, 90, MeetingTypeEnum.GroupMeeting);
                Ended(db, 150, MeetingTypeEnum.GroupMeeting);
                // One-to-one: reminder after 30, closes after 60.
                var dueOneToOne = Ended(db, 45, MeetingTypeEnum.OneToOne);
            }

            // Window check: the one-to-one at 45 lies between 30 and 60, the group at 90 between
            // 60 and 120, the group at 45 is too early and the one at 150 too late.
            var reminders = new ManageMeetings().GetMeetingApprochReminder();

            // Reminders come grouped by the minute the survey closes, one group per window.
            Assert.Equal(2, reminders.Count);
            // Both 45-minute meetings share a subject, so this one must be the one-to-one meeting.
            Assert.Equal(new[] { "Ended 45" }, reminders.Single(c => c.MinuteToTimeOut == 60).Meetings.Select(c => c.Subject));
            Assert.Equal(new[] { "Ended 90" }, reminders.Single(c => c.MinuteToTimeOut == 120).Meetings.Select(c => c.Subject));
        }

        [Fact]
        public void TimedChecksGoByTheUtcEndOnAServerNotOnUtc()
        {
            TestDatabase.Fresh();
            using (var db = Db())
            {
                Ended(db, 90, MeetingTypeEnum.GroupMeeting);
                Ended(db, 150, MeetingTypeEnum.GroupMeeting);
                var noSurvey = Ended(db, 10, MeetingTypeEnum.GroupMeeting);
                // Without a form id this is the meeting the survey query should find.
                noSurvey.formId = null;
                noSurvey.isFewParticpants = false;
                db.SaveChanges();
            }

            // The three queries run inside TestDatabase.InZone with America/New_York, so mixing
            // local time into the UTC end times would shift every window by hours.
            var (reminders, ready, surveys) = TestDatabase.InZone("America/New_York", () =>
            {
                var manager = new ManageMeetings();
                return (manager.GetMeetingApprochReminder(), manager.GetMeetingsReadytoFinalReport(MeetingTypeEnum.GroupMeeting), manager.GetEndedMeetingWithoutServay().ToList());
            });

            // 90 minutes is in the group reminder window, 150 is past the 120-minute close and
            // ready for the final report, and the 10-minute meeting is the one without a form.
            Assert.Equal(new[] { "Ended 90" }, reminders.Single().Meetings.Select(c => c.Subject));
            Assert.Equal(new[] { "Ended 150" }, ready.Select(c => c.Subject));
            Assert.Equal(new[] { "Ended 10" }, surveys.Select(c => c.Subject));
        }

        [Fact]
        public void DailySeriesEndsOnItsUntilDateAndAMonthlyRuleWithoutItsMeetingMakesNothing()
        {
            TestDatabase.Fresh();
            var daily = WeeklyInvitation("Stand-up");
            // Two days ago, so the occurrences are made from today on.
            var start = DateTime.Today.AddDays(-2).AddHours(10);
            daily.StartDate = daily.TempStartDate = start;
            daily.TempEndDate = daily.EndDateUTC = start.AddMinutes(30);
            // Daily, every day, until two days from today, with no weekdays.
            daily.RecurrenceRule = new RecurrenceRule() { Frequancy = "Daily", Interval = 1, Days = "", ByDay = "", UntilDate = DateTime.Today.AddDays(2) };

            new ManageData().SaveInvitation(daily, 5);
            // A monthly rule for a meeting id that does not exist must add nothing and not throw.
            new ManageRecurringMeeting().SetupRecurring(new RecurringMeeting() { MeetingId = 999, Frequancy = "Monthly" });

            // The original two days ago, then today, tomorrow and the until day itself; yesterday
            // is not made.
            using (var db = Db())
                Assert.Equal(new[] { -2, 0, 1, 2 }.Select(d => DateTime.Today.AddDays(d)), db.Meetings.OrderBy(c => c.StartDate).ToList().Select(c => c.StartDate.Value.Date));
        }

        [Fact]
        public void CancelledOccurrenceGivenWithItsTimeOfDayIsCancelled()
        {
            TestDatabase.Fresh();
            // Saved through ManageMeetings here rather than ManageData.
            new ManageMeetings().SaveInvitation(WeeklyInvitation("Plan"), 5);
            var cancel = WeeklyInvitation("Plan");
            cancel.IsRecurring = false;
            cancel.Status = "CANCELLED";
            cancel.IsOccuranceCanceled = true;
            // Unlike the date-only cancel in the first test, this one keeps 10:00 and must match
            // the same occurrence.
            cancel.CanceledOccuranceStartDate = Start.AddDays(2);

            new ManageMeetings().SaveInvitation(cancel, 5);

            using (var db = Db())
                Assert.Equal(Start.AddDays(2), db.Meetings.Single(c => c.Status == "CANCELLED").StartDate);
        }

        [Fact]
        public void WrapUpStreakCountsUpAndResetsWhenMissed()
        {
            TestDatabase.Fresh();
            var streak = new ManageStreak();
            // Participant 7 answering one meeting: a submitted answer has a submit date and says
            // the meeting started on time; a missed one leaves both null.
            MeetingUser Answer(int meetingId, bool submitted)
            {
                return new MeetingUser() { MeetingId = meetingId, ParticipateId = 7, SubmitDate = submitted ? DateTime.Now : null, IsMeetingStartOnTimeAnswer = submitted ? "Yes" : null, VoteResult = 1 };
            }

            streak.Build(new List<MeetingUser>() { Answer(1, true) }, true);
            streak.Build(new List<MeetingUser>() { Answer(2, true) }, true);
            // Two submitted answers in a row: both the wrap-up and recognition streaks read 2.
            Assert.Equal("2", ManageStreak.GetLastStreakValue(7, streaksType.Wrapup));
            Assert.Equal("2", ManageStreak.GetLastStreakValue(7, streaksType.Recognation));

            streak.Build(new List<MeetingUser>() { Answer(3, false) }, true);
            // A missed answer puts the wrap-up streak back to 0.
            Assert.Equal("0", ManageStreak.GetLastStreakValue(7, streaksType.Wrapup));
            // Participant 8 never answered, and reads 0 through both classes.
            Assert.Equal("0", ManageStreak.GetLastStreakValue(8, streaksType.Wrapup));
            Assert.Equal("0", ManageStreaks.GetLastStreakValue(8, streaksType.Wrapup));
        }
    }
}
