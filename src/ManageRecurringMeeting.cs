/*
 * Keeps a meeting's recurring copies in step with its recurrence rule, and adds or removes the
 * dated meeting rows that make up the series. Save turns an invitation into a stored
 * RecurringMeeting record and calls SetupRecurring. SetupRecurring clears future copies on the
 * first run, then picks the daily, weekly or monthly builder by frequency. Each builder asks
 * GetDates for candidate days and skips days that are cancelled or already have a meeting. It
 * passes each remaining day to DuplicateMeeting, which clones the original meeting and its
 * participants onto that date. Copies of one series share the original's MeetingID string, while
 * Id is the primary key of a single row.
 */
using DAL;
using Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net.Mail;
using MimeKit;

namespace Portals.Models
{
    public class ManageRecurringMeeting
    {
        /// <summary>
        /// Each field wraps one entity type. The constructor reassigns all five, so the values set
        /// here are replaced before any method runs.
        /// </summary>
        IUnitOfWork<Meeting> _unitOfWork = new UnitOfWork<Meeting>(null, "Data Source=dbserver.example;Initial Catalog=MeetingsDb;Persist Security Info=True;User ID=<user>;Password=<password>");
        IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(null, "Data Source=dbserver.example;Initial Catalog=MeetingsDb;Persist Security Info=True;User ID=<user>;Password=<password>");
        IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(null, "Data Source=dbserver.example;Initial Catalog=MeetingsDb;Persist Security Info=True;User ID=<user>;Password=<password>");
        IUnitOfWork<RecurringMeeting> _RecurrenceMeetingunitOfWork = new UnitOfWork<RecurringMeeting>(null, "Data Source=dbserver.example;Initial Catalog=MeetingsDb;Persist Security Info=True;User ID=<user>;Password=<password>");
        IUnitOfWork<CanceledMeetingOccurance> _CanceledMeetingOccuranceunitOfWork = new UnitOfWork<CanceledMeetingOccurance>(null, "Data Source=dbserver.example;Initial Catalog=MeetingsDb;Persist Security Info=True;User ID=<user>;Password=<password>");
        /// <summary>
        /// Used only by DuplicateParticpants to attach participants to a newly created copy.
        /// </summary>
        ManageData dataManagment = new ManageData();

        public ManageRecurringMeeting()
        {
            _unitOfWork = new UnitOfWork<Meeting>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _RecurrenceMeetingunitOfWork = new UnitOfWork<RecurringMeeting>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _CanceledMeetingOccuranceunitOfWork = new UnitOfWork<CanceledMeetingOccurance>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
        }
        /// <summary>
        /// Keeps rules whose UntilDate is after today or is null, so open-ended series are always
        /// included. A null meetingId returns every active rule; otherwise only that meeting's
        /// rules are returned.
        /// </summary>
        public IEnumerable<RecurringMeeting> GetRecurringMeetingList(int? meetingId)
        {
            var result = _RecurrenceMeetingunitOfWork.DoWork.List(c => c.UntilDate > DateTime.Today || c.UntilDate == null);
            if (meetingId != null)
                result = result.Where(c => c.MeetingId == meetingId);
            return result;
        }

        /// <summary>
        /// Invitations that are not recurring are ignored. A series-wide cancellation deletes the
        /// rule and stops there. Any other status, including a single-occurrence cancellation,
        /// replaces the old rule with a fresh one built from the invitation. It then rebuilds the
        /// series from today with FirstTime set.
        /// </summary>
        public void Save(Invitation InvitiationObject, int MeetingId)
        {
            if (InvitiationObject.IsRecurring)
            {
                if (InvitiationObject.Status.Equals("CANCELLED") && !InvitiationObject.IsOccuranceCanceled)
                {
                    DeleteRecurring(MeetingId);
                    return;
                }

                DeleteRecurring(MeetingId);
                var meetingRecurring = RegisterRecurring(InvitiationObject, MeetingId);

                SetupRecurring(meetingRecurring, true);
            }
        }

        /// <summary>
        /// FirstTime removes future copies first, so a changed rule does not leave days from the
        /// old one behind. Frequency is matched exactly against "Daily", "Weekly" and "Monthly";
        /// any other value creates no meetings. Every builder is given today as its start.
        /// </summary>
        public void SetupRecurring(RecurringMeeting recurring, bool FirstTime = false)
        {
            var today = DateTime.Today;
            if (FirstTime)
            {
               
                DeleteRecurringSeries((int)recurring.MeetingId);

            }
            switch (recurring.Frequancy)
            {
                case ("Daily"):

                    SetupDailyRecurringMeetings(recurring, today);
                    break;
                case ("Weekly"):
                    SetupWeeklyRecurringMeetings(recurring, today);
                    break;
                case ("Monthly"):
                    SetupMonthlyRecurringMeetings(recurring, today);
                    break;
            }



        }

        /// <summary>
        /// The window always ends 30 days after the StartDate passed in, even when UntilDate lies
        /// later. A null UntilDate defaults to that same day, which is set only on the in-memory
        /// object here.
        /// </summary>
        public void SetupDailyRecurringMeetings(RecurringMeeting recurring, DateTime StartDate)
        {
            var defaultDate = StartDate.AddDays(30);
            recurring.UntilDate = recurring.UntilDate ?? defaultDate;
            var Endday = defaultDate;
            var OriginalMeeting = _unitOfWork.DoWork.Find(recurring.MeetingId);
            if (OriginalMeeting != null)
            {
                if (!OriginalMeeting.Status.Equals("CANCELLED"))
                {
                    // The latest row in the series, which can be the original itself, is where
                    // generation resumes. Example: today is June 1 and the latest copy is June 10.
                    // Dates then run from June 11 to July 1. If the latest copy is already past
                    // the window end, GetDates returns nothing.
                    var lastOccurence = _unitOfWork.DoWork.List(c => c.MeetingID == OriginalMeeting.MeetingID).OrderByDescending(c => c.StartDate).FirstOrDefault();
                    if (lastOccurence != null)
                    {
                        StartDate = lastOccurence.StartDate.Value.AddDays(1);
                        StartDate = StartDate < DateTime.Today ? DateTime.Today : StartDate;

                    }
                    // An empty day list makes GetDates return every calendar day in the range.
                    var AllDays = GetDates(StartDate, Endday, new string[0]);
                    // Only the date parts are compared, so an UntilDate carrying a time still
                    // includes its own day and no later one.
                    foreach (DateTime MeetingDate in AllDays.Where(c => c.Date <= recurring.UntilDate.Value.Date))
                    {
                        // A cancelled occurrence is matched on date only, so a cancelled day is
                        // never recreated.
                        var isCanceled = _CanceledMeetingOccuranceunitOfWork.DoWork.IsExist(c => c.MeetingId == OriginalMeeting.Id && DbFunctions.TruncateTime(c.StartDate) == MeetingDate.Date);
                        var existedMeeting = _unitOfWork.DoWork.IsExist(c => c.MeetingID == OriginalMeeting.MeetingID && DbFunctions.TruncateTime(c.StartDate) == MeetingDate.Date);
                        if (!isCanceled && !existedMeeting)
                        {
                            try
                            {
                                DuplicateMeeting((int)recurring.MeetingId, MeetingDate);

                            }
                            catch (Exception exce)
                            {
                                // A failure on one date is logged and the loop moves to the next
                                // date, so one bad day does not stop the rest of the series.
                                ManageData.WriteLog("Error in creating recurring meeting at "+ MeetingDate + " and exception "+ exce.Message +" in ID :" + OriginalMeeting.Id.ToString());
                          
                                continue;
                            }
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Uses the same 30-day window and UntilDate default as the daily builder. The original is
        /// looked up here by Id through FirstOrDefault rather than Find.
        /// </summary>
        public void SetupWeeklyRecurringMeetings(RecurringMeeting recurring, DateTime StartDate)
        {
            var defaultDate = StartDate.AddDays(30);
            recurring.UntilDate = recurring.UntilDate ?? defaultDate;

            var OriginalMeeting = _unitOfWork.DoWork.FirstOrDefault(c => c.Id == recurring.MeetingId);
            if (OriginalMeeting != null)
            {
                if (!OriginalMeeting.Status.Equals("CANCELLED"))
                {
                    var lastOccurence = _unitOfWork.DoWork.List(c => c.MeetingID == OriginalMeeting.MeetingID).OrderByDescending(c => c.StartDate).FirstOrDefault();
                    if (lastOccurence != null)
                    {
                        StartDate = lastOccurence.StartDate.Value.AddDays(1);
                        StartDate = StartDate < DateTime.Today ? DateTime.Today : StartDate;

                    }

                    var Endday = defaultDate;
                    // Days holds semicolon-separated day names. GetDates parses each one with
                    // Enum.Parse, so every entry must be a DayOfWeek name such as "Monday".
                    var Days = recurring.Days.Split(';');

                    // UntilDate is compared as a full DateTime here, not by date only as in the
                    // daily builder.
                    var AllDays = GetDates(StartDate, Endday, Days).Where(c => c <= recurring.UntilDate);
                    foreach (DateTime MeetingDate in AllDays)
                    {
                        var isCanceled = _CanceledMeetingOccuranceunitOfWork.DoWork.IsExist(c => c.MeetingId == OriginalMeeting.Id && DbFunctions.TruncateTime(c.StartDate) == MeetingDate.Date);
                        var existedMeeting = _unitOfWork.DoWork.IsExist(c => c.MeetingID == OriginalMeeting.MeetingID && DbFunctions.TruncateTime(c.StartDate) == MeetingDate.Date);
                        // A date is also accepted if its day name appears anywhere in ByDay.
                        var isMeetingDay = Days.Contains(MeetingDate.DayOfWeek.ToString()) || recurring.ByDay.Contains(MeetingDate.DayOfWeek.ToString());
                        if (!isCanceled && !existedMeeting && isMeetingDay)
                        {
                            try
                            {
                                DuplicateMeeting((int)recurring.MeetingId, MeetingDate);

                            }
                            catch (Exception)
                            {
                               ManageData.WriteLog("Error in creating recurring meeting at " + MeetingDate + " in ID :" + OriginalMeeting.Id.ToString());
                                continue;
                            }
                        }

                    }

                }
            }


        }

        /// <summary>
        /// Runs only when the start date falls on the same day of the month as the original
        /// meeting. Because SetupRecurring passes today, monthly copies are created only on that
        /// day each month. A null original also fails this check.
        /// </summary>
        public void SetupMonthlyRecurringMeetings(RecurringMeeting recurring, DateTime StartDate)
        {
            var OriginalMeeting = _unitOfWork.DoWork.FirstOrDefault(c => c.Id == recurring.MeetingId);

            if (StartDate.Day == OriginalMeeting?.StartDate.Value.Day)
            {
                StartDate = StartDate < DateTime.Today ? DateTime.Today : StartDate;
                // The window spans 12 months. With MonthsOnly, GetDates keeps one date per month.
                // Example: a start of March 15 yields March 15 of each month through March 15 of
                // the next year, 13 dates. A start on the 31st skips months shorter than that.
                var defaultDate = StartDate.AddMonths(12);
                recurring.UntilDate = recurring.UntilDate ?? defaultDate;

                var Endday = defaultDate;
                var AllDays = GetDates(StartDate, Endday, null, true);
                AllDays = AllDays.Where(c => c <= recurring.UntilDate);
                if (OriginalMeeting != null)
                {
                    if (!OriginalMeeting.Status.Equals("CANCELLED"))
                    {
                        // Copies are only generated once the original meeting's UTC end date is
                        // today or earlier.
                        if (OriginalMeeting.EnddateUTC.Value.Date <= DateTime.Today)
                        {
                            foreach (DateTime MeetingDate in AllDays)
                            {
                                // Unlike the other builders, this compares with MeetingDate
                                // without taking its date part. That matches here because the
                                // dates come from today, which is at midnight.
                                var isCanceled = _CanceledMeetingOccuranceunitOfWork.DoWork.IsExist(c => c.MeetingId == OriginalMeeting.Id && DbFunctions.TruncateTime(c.StartDate) == MeetingDate);
                                var existedMeeting = _unitOfWork.DoWork.IsExist(c => c.MeetingID == OriginalMeeting.MeetingID && DbFunctions.TruncateTime(c.StartDate) == MeetingDate.Date);

                                if (!isCanceled && !existedMeeting)
                                {
                                    try
                                    {
                                        DuplicateMeeting((int)recurring.MeetingId, MeetingDate);

                                    }
                                    catch (Exception)
                                    {
                                        ManageData.WriteLog("Error in creating recurring meeting at " + MeetingDate + " in ID :" + OriginalMeeting.Id.ToString());
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Returns lazily evaluated midnight-based dates from start to end inclusive, and an empty
        /// list when start is after end. Example: June 1 to July 1 gives 31 candidate days before
        /// filtering. A null or empty dayNames means all seven weekdays. MonthsOnly also requires
        /// the day of the month to equal start's.
        /// </summary>
        IEnumerable<DateTime> GetDates(DateTime start, DateTime end, string[] dayNames = null, bool MonthsOnly = false)
        {
            if (start.Date > end.Date)
            {
                return new List<DateTime>();
            }
            var days = dayNames?.Count() > 0 ? dayNames.Select(s => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), s)).ToArray() : new[]
                   {
                          DayOfWeek.Sunday,
                          DayOfWeek.Monday,
                          DayOfWeek.Tuesday,
                          DayOfWeek.Wednesday,
                          DayOfWeek.Thursday,
                          DayOfWeek.Friday,
                          DayOfWeek.Saturday
                    };
            Func<DateTime, bool> criteria;

            if (MonthsOnly)
                criteria = dt => days.Contains(dt.DayOfWeek) && dt.Day == start.Day;
            else
                criteria = dt => days.Contains(dt.DayOfWeek);

            return Enumerable.Range(0, (end - start).Days + 1)
                        .Select(d => start.AddDays(d))
                        .Where(criteria);

        }



        /// <summary>
        /// Copies each participant's role and organizer flag onto the new meeting.
        /// </summary>
        void DuplicateParticpants(IEnumerable<MeetingUser> Participants, int meetingId)
        {
            foreach (var item in Participants)
            {

                dataManagment.RegisterParticipateToMeeting(item.Participate, meetingId, item.IsOrganizer, item.ParticpantRole);
            }
        }

        /// <summary>
        /// The copy takes its date from meetingDate and its hour and minute from the original, with
        /// seconds set to zero. Example: an original at 09:30 to 10:15 copied to June 12 gives June
        /// 12 09:30 to 10:15.
        /// </summary>
        Meeting DuplicateMeeting(int meetingId, DateTime meetingDate)
        {

            var OriginalMeeting = _unitOfWork.DoWork.Find(meetingId);


            var timezone = OriginalMeeting.timeZone;
            var StartDateSplit = OriginalMeeting.StartDate.Value;
            var EndDateSplit = OriginalMeeting.EndDate.Value;
            var EnddateUTCSplit = OriginalMeeting.EnddateUTC.Value;


            DateTime fullDateStart = new DateTime(meetingDate.Year, meetingDate.Month, meetingDate.Day, StartDateSplit.Hour, StartDateSplit.Minute, 0);
            DateTime fullDateEnd = new DateTime(meetingDate.Year, meetingDate.Month, meetingDate.Day, EndDateSplit.Hour, EndDateSplit.Minute, 0);
            DateTime fullEnddateUTC = new DateTime(meetingDate.Year, meetingDate.Month, meetingDate.Day, EnddateUTCSplit.Hour, EnddateUTCSplit.Minute, 0);


            // Counts the original meeting's participants, since the copy gets the same ones.
            var ParticipantsCount = GetParticipatesByMeetingId(meetingId).Count;

            // The type comes from the participant count: 0 to 2 gives OneToOne, 3 to 12 gives
            // GroupMeeting, and 13 or more gives BigMeeting.
            var meetingType = ParticipantsCount <= 2 ? MeetingTypeEnum.OneToOne : ParticipantsCount <= 12 ? MeetingTypeEnum.GroupMeeting : MeetingTypeEnum.BigMeeting;

            fullEnddateUTC = DateTime.Now;
            try
            {
                // If the stored time zone is not a known system ID, the fallback derives a zone by
                // region through MailHelper. That zone also replaces timeZone on the copy.
                var tzInfo = TimeZoneInfo.FindSystemTimeZoneById(OriginalMeeting.timeZone);
                ManageData.DateTimeWithZone MeetingEndDateWithZone = new ManageData.DateTimeWithZone(fullDateEnd, tzInfo);
                fullEnddateUTC = MeetingEndDateWithZone.UniversalTime;
            }
            catch (Exception exce)
            {
                var MeetingEndDateWithZone = MailHelper.GetTimeZoneDBObject(fullDateEnd, OriginalMeeting.timeZone);
                timezone = MailHelper.GetCurrentTimeZoneByRegion(MeetingEndDateWithZone);
                fullEnddateUTC = MailHelper.GetUtcTime(fullDateEnd, timezone);

               ManageData.WriteLog("DuplicateMeeting function and exception "+ exce.Message + " ");
            }
            // Ratings and scores start at zero. Status, subject, organizer and recurrence fields
            // are carried over, and MeetingID keeps the copy in the original's series.
            var newMeeting = new Meeting
            {
                Duration = OriginalMeeting.Duration,
                StartDate = fullDateStart,
                EndDate = fullDateEnd,
                EnddateUTC = fullEnddateUTC,
                Location = OriginalMeeting.Location,
                MailDate = OriginalMeeting.MailDate,
                MeetingOverAllRating = 0,
                MeetingOverAllScore = 0,
                MeetingID = OriginalMeeting.MeetingID,
                Status = OriginalMeeting.Status,
                Organizer = OriginalMeeting.Organizer,
                timeZone = timezone,
                MeetingtypeId = (int)meetingType,
                RecurringDay = OriginalMeeting.RecurringDay,
                RecurringFrequancy = OriginalMeeting.RecurringFrequancy,
                RecurringInterval = OriginalMeeting.RecurringInterval,
                RecurringUntilDate = OriginalMeeting.RecurringUntilDate,
                RecurringMeeting = OriginalMeeting.RecurringMeeting,
                Subject = OriginalMeeting.Subject,
                isFewParticpants = OriginalMeeting.isFewParticpants ?? false,
                ModifiedDate = DateTime.Now,
                CreatedDate = DateTime.Now,

            };
            // RecurrenceId marks which occurrence of the series this row is, using its local start
            // time.
            newMeeting.RecurrenceId = newMeeting.StartDate;
            _unitOfWork.DoWork.Add(newMeeting);
            // The meeting is saved before participants are copied, so the newMeeting.Id read
            // afterwards is the key the participants are linked to.
            _unitOfWork.SaveResult();
            var OldMeetingParticipants = _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == meetingId);
            DuplicateParticpants(OldMeetingParticipants, newMeeting.Id);
            return newMeeting;
        }

        List<Participate> GetParticipatesByMeetingId(int Id)
        {

            return _ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == Id).Select(c => c.Participate).ToList();

        }


        /// <summary>
        /// Removes copies starting after midnight today, which includes meetings later today. The
        /// original row is kept, along with any row that has a formId.
        /// </summary>
        void DeleteRecurringSeries(int MeetingId)
        {
            var OriginalMeeting = _unitOfWork.DoWork.FirstOrDefault(c => c.Id == MeetingId);
            var ToBeDeleted = _unitOfWork.DoWork.List(c => c.MeetingID == OriginalMeeting.MeetingID && string.IsNullOrEmpty(c.formId) && c.StartDate > DateTime.Today && c.Id != OriginalMeeting.Id);
            _unitOfWork.DoWork.DeleteRange(ToBeDeleted.ToList());
            _unitOfWork.SaveResult();
        }
        /// <summary>
        /// Marks every row in the series starting after midnight today as cancelled, including the
        /// original if it qualifies, and saves them in one call.
        /// </summary>
        void CancelRecurringSeries(int MeetingId)
        {
            var OriginalMeeting = _unitOfWork.DoWork.FirstOrDefault(c => c.Id == MeetingId);
            foreach (var item in _unitOfWork.DoWork.List(c => c.MeetingID == OriginalMeeting.MeetingID && c.StartDate > DateTime.Today))
            {
                item.Status = "CANCELLED";

                _unitOfWork.DoWork.Edit(item);
            }
            _unitOfWork.SaveResult();
        }

        /// <summary>
        /// The rule's fields come straight from the invitation. The new record is stored at once,
        /// because Save passes it on to SetupRecurring.
        /// </summary>
        RecurringMeeting RegisterRecurring(Invitation inv, int MeetingId)
        {
            var meetingRecurring = new RecurringMeeting
            {
                ByDay = inv.RecurrenceRule.ByDay,
                Frequancy = inv.RecurrenceRule.Frequancy,
                Interval = inv.RecurrenceRule.Interval,
                MeetingId = MeetingId,
                Days = inv.RecurrenceRule.Days,
                Weeks = inv.RecurrenceRule.Weeks,
                Months = inv.RecurrenceRule.Months,
                ByMonthDay = inv.RecurrenceRule.ByMonthDay,
            };
            // A default DateTime leaves UntilDate null, so the builders apply their own window as
            // the end.
            if (inv.RecurrenceRule.UntilDate.Ticks != 0)
            {
                meetingRecurring.UntilDate = inv.RecurrenceRule.UntilDate;
            }



            _RecurrenceMeetingunitOfWork.DoWork.Add(meetingRecurring);
            _RecurrenceMeetingunitOfWork.SaveResult();
            return meetingRecurring;
        }

        /// <summary>
        /// Removes the first rule found for the meeting, if there is one. Copies already created
        /// stay in place.
        /// </summary>
        void DeleteRecurring(int MeetingId)
        {
            var meeting = _RecurrenceMeetingunitOfWork.DoWork.FirstOrDefault(c => c.MeetingId == MeetingId);
            if (meeting != null)
            {
                _RecurrenceMeetingunitOfWork.DoWork.Delete(meeting);
                _RecurrenceMeetingunitOfWork.SaveResult();
            }
        }

        /// <summary>
        /// Matches on the shared series MeetingID, so the first row found in that series is
        /// deleted, whichever occurrence it is.
        /// </summary>
        void DeleteRecurringDaily(string MeetingId)
        {
            var meeting = _unitOfWork.DoWork.FirstOrDefault(c => c.MeetingID == MeetingId);
            if (meeting != null)
            {
                _unitOfWork.DoWork.Delete(meeting);
                _unitOfWork.SaveResult();
            }
        }
    }
}
