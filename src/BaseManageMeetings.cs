/*
 * Stores meeting invitations and moves stored meetings through their survey stages, using four
 * unit-of-work repositories that each open their own Entity context. SaveInvitation subscribes the
 * organizer, creates or updates meeting rows through RegisterMeeting, registers participants
 * again, saves recurrence data and closes meetings that have already ended. The query methods pick
 * meetings at successive stages: ended with no survey form, inside a reminder window, or past the
 * survey timeout and ready for a final report. CloseMeeting and CancelMeeting mark rows by writing
 * sentinel values, and the queries then test those values. Dispose releases all four units of
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DAL;
using System.Data.Entity;
using Models;
using static Portals.Models.ManageData;

namespace Portals.Models
{
    /// <summary>
    /// Abstract base for the shared meeting logic; subclasses can reach the repositories for
    /// meetings, participants and emoji answers.
    /// </summary>
    public abstract class BaseManageMeetings
    {
        protected IUnitOfWork<Meeting> _unitOfWork;
        /// <summary>
        /// Private repository for cancelled occurrences, read by GetEndedMeetingWithoutServay and
        /// written by RegisterCancellationMeeting.
        /// </summary>
        IUnitOfWork<CanceledMeetingOccurance> _CanceledMeetingOccuranceunitOfWork;
        protected IUnitOfWork<MeetingUser> _unitOfWorkParticpantMeeting;
        protected IUnitOfWork<EMOJIAnswer> _unitOfWorkEMOJIAnswer;
        /// <summary>
        /// Each repository gets its own Entity context on the same "Entity" connection string, so
        /// an entity edited through one unit of work has to be saved through that same unit of
        /// work.
        /// </summary>
        public BaseManageMeetings()
        {
            _unitOfWork = new UnitOfWork<Meeting>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _CanceledMeetingOccuranceunitOfWork = new UnitOfWork<CanceledMeetingOccurance>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _unitOfWorkParticpantMeeting = new UnitOfWork<MeetingUser>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _unitOfWorkEMOJIAnswer = new UnitOfWork<EMOJIAnswer>(new Entity(ManageData.GetSqlConnectionString("Entity")), "");
        }
        /// <summary>
        /// Zeroes both campaign ids and writes "CLOSED" into the form id, survey link and message
        /// id. The non-null formId keeps the meeting out of GetEndedMeetingWithoutServay, and a
        /// finalcamaginId of 0 rather than null keeps it out of the final-report and reminder
        /// queries.
        /// </summary>
        public void CloseMeeting(int MeetingId)
        {
            var meeting = _unitOfWork.DoWork.Find(MeetingId);
            meeting.finalcamaginId = 0;
            meeting.formId = "CLOSED";
            meeting.SurvayLink = "CLOSED";
            meeting.camaginId = 0;
            meeting.SGMessageID = "CLOSED";
            _unitOfWork.DoWork.Edit(meeting);
            _unitOfWork.SaveResult();
        }
        public IEnumerable<Meeting> GetEndedMeetingWithoutServay()
        {
            // An empty formId means no survey has been created yet. A meeting saved with
            // isFewParticpants still null is never returned.
            var meetings = _unitOfWork.DoWork.List(c => string.IsNullOrEmpty(c.formId) && !c.Status.Contains("CANCELLED") && c.isFewParticpants.HasValue);
            var canceledMeeting = _CanceledMeetingOccuranceunitOfWork.DoWork.List(c => DbFunctions.TruncateTime(c.StartDate) == DateTime.Today);
            // Any meeting with a cancelled occurrence starting today is skipped. The -5 lets the
            // survey go out 5 minutes before the UTC end, which is compared with the UTC time.
            return meetings.Where(x => !canceledMeeting.Any(y => y.MeetingId == x.Id)).Where(c => c.EnddateUTC.Value.AddMinutes(-5) < DateTime.UtcNow);
        }
        /// <summary>
        /// Reads the survey timeout for the given type from configuration. A meeting qualifies once
        /// its UTC end plus that many minutes has passed, it has a form, and it has no final
        /// campaign id. Example: with SURVEY_TIMEOUT 60, a group meeting that ends at 10:00 UTC
        /// qualifies after 11:00 UTC. A type with no case in the switch keeps minute at 0.
        /// </summary>
        public List<Meeting> GetMeetingsReadytoFinalReport(MeetingTypeEnum type)
        {
            int minute = 0;
            switch (type)
            {
                case MeetingTypeEnum.OneToOne: { minute = int.Parse(Configuration.Instance["ONE_TO_ONE_SURVEY_TIMEOUT"]); break; }
                case MeetingTypeEnum.GroupMeeting: { minute = int.Parse(Configuration.Instance["SURVEY_TIMEOUT"]); break; }
                case MeetingTypeEnum.BigMeeting: { minute = int.Parse(Configuration.Instance["BIG_MEETING_SURVEY_TIMEOUT"]); break; }
            }

            // The database filters only on the two campaign/form columns. ToList loads those rows,
            // so the date arithmetic and the type check run in memory.
            return _unitOfWork.DoWork.List(c =>
             c.finalcamaginId == null && c.formId != null)
                 .ToList().Where(c => c.EnddateUTC.Value.AddMinutes(minute) < DateTime.UtcNow && c.MeetingtypeId == (int)type).ToList();

        }
        /// <summary>
        /// For each meeting type, returns the meetings whose UTC end plus the reminder minutes has
        /// passed but whose end plus the survey timeout has not. Example: with reminder 30 and
        /// timeout 60, a meeting ending at 10:00 is listed between 10:30 and 11:00. A type with no
        /// matching meeting adds no entry, and MinuteToTimeOut carries that type's survey timeout.
        /// </summary>
        public List<ReminderModel> GetMeetingApprochReminder()
        {
            List<ReminderModel> ReminderModelList = new List<ReminderModel>();

            // For an enum value with no case in the switch, both limits stay 0. The window end <
            // now < end is then empty, so nothing is returned for it.
            foreach (MeetingTypeEnum meetingtype in Enum.GetValues(typeof(MeetingTypeEnum)))
            {
                int reminderMinutes = 0;
                int MaximumMinuteToCloseSurvey = 0;
                switch (meetingtype)
                {
                    case MeetingTypeEnum.OneToOne:
                        { reminderMinutes = int.Parse(Configuration.Instance["ONE_TO_ONE_REMINDER_TIMEOUT"]); MaximumMinuteToCloseSurvey = int.Parse(Configuration.Instance["ONE_TO_ONE_SURVEY_TIMEOUT"]); break; }
                    case MeetingTypeEnum.GroupMeeting: { reminderMinutes = int.Parse(Configuration.Instance["REMINDER_TIMEOUT"]); MaximumMinuteToCloseSurvey = int.Parse(Configuration.Instance["SURVEY_TIMEOUT"]); break; }
                    case MeetingTypeEnum.BigMeeting: { reminderMinutes = int.Parse(Configuration.Instance["BIG_MEETING_REMINDER_TIMEOUT"]); MaximumMinuteToCloseSurvey = int.Parse(Configuration.Instance["BIG_MEETING_SURVEY_TIMEOUT"]); break; }
                }

                var meetings = _unitOfWork.DoWork.List(c =>
                  c.finalcamaginId == null && c.formId != null)
                  .ToList().Where(c => !c.Status.Contains("CANCELLED") && c.EnddateUTC.Value.AddMinutes(reminderMinutes) < DateTime.UtcNow && c.EnddateUTC.Value.AddMinutes(MaximumMinuteToCloseSurvey) > DateTime.UtcNow && c.MeetingtypeId == (int)meetingtype).ToList();

                if (meetings.Any())
                {
                    ReminderModelList.Add(new ReminderModel()
                    {
                        Meetings = meetings,
                        MinuteToTimeOut = MaximumMinuteToCloseSurvey
                    });
                }
            }
            return ReminderModelList;
        }
        /// <summary>
        /// Adds one day to End before querying, because GetLastMeetings tests StartDate &lt;= End.
        /// A date-only End at midnight becomes the next midnight, so meetings later on that day are
        /// counted.
        /// </summary>
        public int GetMeetingsDuration(int ParticpantId, DateTime Start, DateTime End)
        {
            return GetLastMeetings(ParticpantId, Start, End.AddDays(1)).Sum(c => c.Duration.Value);
        }

        /// <summary>
        /// Uses its own short-lived Entity context and joins meetings to MeetingUsers. It returns
        /// one meeting per matching participant row whose start lies inside the inclusive range.
        /// </summary>
        public List<Meeting> GetLastMeetings(int ParticpantId, DateTime Start, DateTime End)
        {
            using (Entity entity = new Entity(ManageData.GetSqlConnectionString("Entity")))
                return ((from meeting in entity.Meetings
                         join meetingUser in entity.MeetingUsers on meeting.Id equals meetingUser.MeetingId
                         where (meeting.StartDate >= Start && meeting.StartDate <= End) && (meetingUser.ParticipateId == ParticpantId)
                         select meeting)).ToList();

        }

        #region Last Occurance Check
        /// <summary>
        /// Finds the previous occurrence in the same series: same MeetingID, a different Id, and an
        /// earlier start.
        /// </summary>
        public Meeting GetLastOccurance(Meeting meeting)
        {
            Meeting Targetmeeting = null;
            try
            {


                // The earlier occurrence is the latest by start date. Errors are swallowed and
                // give null.
                var OldOccurances = _unitOfWork.DoWork.List(c => (c.Id != meeting.Id) && (c.MeetingID == meeting.MeetingID) && (c.StartDate.Value < meeting.StartDate));
                // Returns null when no earlier occurrence exists.
                if (OldOccurances.Count() > 0)
                {
                    Targetmeeting = OldOccurances.OrderBy(c => c.StartDate).LastOrDefault();
                }
                return Targetmeeting;
            }
            catch (Exception ex)
            {
                return Targetmeeting;
            }

        }

        /// <summary>
        /// Chooses the previous occurrence the same way as GetLastOccurance, then loads that
        /// occurrence's participant rows. The list stays empty when there is no earlier occurrence
        /// or when an exception is caught.
        /// </summary>
        public List<MeetingUser> GetLastOccurancesMeetingUsers(Meeting meeting)
        {
            List<MeetingUser> users = new List<MeetingUser>();
            try
            {
                var OldOccurances = _unitOfWork.DoWork.List(c => (c.Id != meeting.Id) && (c.MeetingID == meeting.MeetingID) && (c.StartDate < meeting.StartDate));
                if (OldOccurances.Count() > 0)
                {
                    var targetoccurance = OldOccurances.OrderBy(c => c.StartDate).LastOrDefault();
                    users = _unitOfWorkParticpantMeeting.DoWork.List(c => c.MeetingId == targetoccurance.Id).ToList();
                }
            }
            catch (Exception ex)
            { }
            return users;
        }
        #endregion
        /// <summary>
        /// Writes the message id onto the MeetingUser row that matches both the participant and the
        /// meeting.
        /// </summary>
        public void UpdateSGWrapUpMessageIdToUser(int particpantId, int MeetingId, string MessageId)
        {
            var meeting = _unitOfWorkParticpantMeeting.DoWork.FirstOrDefault(c => c.ParticipateId == particpantId && c.MeetingId == MeetingId);
            meeting.SGMessageID = MessageId;
            _unitOfWorkParticpantMeeting.DoWork.Edit(meeting);
            _unitOfWorkParticpantMeeting.SaveResult();
        }
        /// <summary>
        /// The organizer is subscribed first because RegisterMeeting needs its Id. For meetings
        /// that end in the future, all participants are removed and then added again from the
        /// invitation. Past meetings keep their existing rows but still get the organizer and
        /// recipients registered. Recurrence is saved with the meeting id, and past meetings are
        /// closed last.
        /// </summary>
        public void SaveInvitation(Invitation InvitiationObject)
        {
            IManageParticpant particpantSvc = new ManageParticpant();
            particpantSvc.Subscribe(InvitiationObject.Organizer.FirstOrDefault());
            var Organizer = particpantSvc.RegisteredParticpant;
            var Meetingresult = RegisterMeeting(InvitiationObject, Organizer);
            if (InvitiationObject.EndDateUTC > DateTime.UtcNow)
            {
                particpantSvc.RemoveAllParticpantFromMeeting(Meetingresult.Id);
            }
            particpantSvc.RegisterParticipateToMeeting(Organizer, Meetingresult.Id, true, "");
            particpantSvc.RegisterParticpants(Meetingresult.Id, InvitiationObject.EmailReception);
            var recurringManage = new ManageRecurringMeeting();
            recurringManage.Save(InvitiationObject, Meetingresult.Id);
            // The comparison is with today's UTC date at midnight, so a meeting that ended earlier
            // today is not closed here.
            if (Meetingresult.EnddateUTC < DateTime.UtcNow.Date)
            {
                CloseMeeting(Meetingresult.Id);
            }
        }

        /// <summary>
        /// Flags meetings with fewer than three attendees (2 gives true, 3 gives false), then
        /// delegates to the single-argument overload.
        /// </summary>
        public void SaveInvitation(Invitation InvitiationObject, int AttendesCount)
        {
            InvitiationObject.isFewParticpants = (AttendesCount < 3);
            this.SaveInvitation(InvitiationObject);
        }

        /// <summary>
        /// Counts attendees as recipients plus the organizer: 1 recipient gives 2 (OneToOne), 2–11
        /// recipients give 3–12 (GroupMeeting), and 12 recipients give 13 (BigMeeting). The type is
        /// set only on the new Meeting, because in the existing-series branch meeting is replaced
        /// by TargetOccurance.
        /// </summary>
        private Meeting RegisterMeeting(Invitation InvitiationObject, Participate Organizer)
        {
            Meeting meeting = new Meeting();
            var attendeeCount = InvitiationObject.EmailReception.Count + 1;
            var meetingType = (attendeeCount <= 2) ? MeetingTypeEnum.OneToOne : ((attendeeCount > 12) ? MeetingTypeEnum.BigMeeting : MeetingTypeEnum.GroupMeeting);
            meeting.MeetingtypeId = (int)meetingType;
            if (_unitOfWork.DoWork.IsExist(c => c.MeetingID == InvitiationObject.UniqueID))
            {

                var MeetingInstances = _unitOfWork.DoWork.List(c => c.MeetingID == InvitiationObject.UniqueID);

                Meeting TargetOccurance;
                // For an updated occurrence, the target is the row starting on the invitation's
                // start date, and the update loop is narrowed to rows on that date. If no row has
                // that date, or the occurrence was not updated, the earliest row is the target and
                // all rows are updated.
                if (InvitiationObject.IsOccuranceUpdated)
                {
                    TargetOccurance = null;
                    if (MeetingInstances.Any(c => c.StartDate.Value.Date == InvitiationObject.StartDate.Date))
                    {
                        TargetOccurance = MeetingInstances.FirstOrDefault(c => c.StartDate.Value.Date == InvitiationObject.StartDate.Date);
                        MeetingInstances = MeetingInstances.Where(c => c.StartDate.Value.Date == InvitiationObject.StartDate.Date);
                    }
                    else
                    {
                        TargetOccurance = MeetingInstances.OrderBy(c => c.StartDate).FirstOrDefault();
                    }

                }

                else
                    TargetOccurance = MeetingInstances.OrderBy(c => c.StartDate).FirstOrDefault();

                meeting = TargetOccurance;
                // The cancellation record is stored against the target occurrence. The occurrence
                // on the cancelled date is marked CANCELLED, or closed if it is the target itself.
                // The method then returns without the field updates below, since CancelMeeting and
                // CloseMeeting save on their own.
                if (InvitiationObject.IsOccuranceCanceled)
                {
                    RegisterCancellationMeeting(InvitiationObject, TargetOccurance.Id);
                    // This compares only the date parts of the stored start and of
                    // CanceledOccuranceStartDate.
                    var meetingToCancel = MeetingInstances.FirstOrDefault(c => c.StartDate.Value.Date == InvitiationObject.CanceledOccuranceStartDate.Date);
                    if (meetingToCancel != null)
                    {
                        if (meetingToCancel.Id != TargetOccurance.Id)
                        {
                            CancelMeeting(meetingToCancel.Id);
                        }
                        else
                        {
                            CloseMeeting(meetingToCancel.Id);
                        }
                    }
                    return meeting;
                }

                // Every row in MeetingInstances gets the shared invitation fields, and its rating
                // and score are reset to 0. Only the target row, and only when its date matches
                // the invitation start date, gets the new start and end times.
                foreach (var oOccurance in MeetingInstances)
                {
                    var targetMeeting = _unitOfWork.DoWork.Find(oOccurance.Id);
                    targetMeeting.Duration = InvitiationObject.Duration;
                    targetMeeting.Subject = InvitiationObject.Subject;
                    targetMeeting.Status = InvitiationObject.Status;
                    targetMeeting.MailDate = InvitiationObject.MailDate;
                    if (TargetOccurance.Id == targetMeeting.Id)
                    {
                        if (oOccurance.StartDate.Value.Date == InvitiationObject.StartDate.Date)
                        {
                            targetMeeting.StartDate = InvitiationObject.TempStartDate.To12Datetime();
                            targetMeeting.EndDate = InvitiationObject.TempEndDate.To12Datetime();
                        }
                    }
                    targetMeeting.ServiceEmail = InvitiationObject.ServiceMail;
                    targetMeeting.Status = InvitiationObject.Status;
                    targetMeeting.Location = InvitiationObject.Location;
                    targetMeeting.Organizer = Organizer.Id;
                    targetMeeting.MeetingID = InvitiationObject.UniqueID;
                    targetMeeting.MeetingOverAllRating = 0;
                    targetMeeting.MeetingOverAllScore = 0;
                    targetMeeting.RecurringMeeting = InvitiationObject.IsRecurring;
                    targetMeeting.timeZone = InvitiationObject.TimeZone;
                    targetMeeting.RecurringDay = InvitiationObject.RecurrenceRule.ByDay;
                    targetMeeting.RecurringFrequancy = InvitiationObject.RecurrenceRule.Frequancy;
                    targetMeeting.RecurringInterval = InvitiationObject.RecurrenceRule.Interval;
                    targetMeeting.isFewParticpants = InvitiationObject.isFewParticpants;
                    // Zero ticks means the DateTime default, and in that case the stored
                    // RecurringUntilDate is left unchanged.
                    if (InvitiationObject.RecurrenceRule.UntilDate.Ticks != 0)
                    {
                        targetMeeting.RecurringUntilDate = InvitiationObject.RecurrenceRule.UntilDate;
                    }
                    // Converts the stored local EndDate to UTC using the stored time-zone id. If
                    // the zone lookup or the conversion throws, MailHelper.GetUtcTime is used
                    // instead.
                    DateTime utcTime;
                    try
                    {
                        TimeZoneInfo tzInfo = TimeZoneInfo.FindSystemTimeZoneById(targetMeeting.timeZone);
                        DateTimeWithZone MeetingEndDateWithZone = new DateTimeWithZone((DateTime)targetMeeting.EndDate, tzInfo);
                        utcTime = MeetingEndDateWithZone.UniversalTime;
                    }
                    catch (Exception ex)
                    {
                        utcTime = MailHelper.GetUtcTime((DateTime)targetMeeting.EndDate, targetMeeting.timeZone);
                    }
                    targetMeeting.EnddateUTC = utcTime;
                    // Edits are only queued here; the single SaveResult after the branch saves
                    // them all together.
                    _unitOfWork.DoWork.Edit(targetMeeting);
                }

            }
            else
            {
                // A new row takes its times from the temp dates and its EnddateUTC directly from
                // the invitation. RecurrenceId is set to the start date. Recurrence rule fields
                // are not copied in this branch.
                meeting.Duration = InvitiationObject.Duration;
                meeting.ServiceEmail = InvitiationObject.ServiceMail;
                meeting.Subject = InvitiationObject.Subject;
                meeting.Status = InvitiationObject.Status;
                meeting.MailDate = InvitiationObject.MailDate;
                meeting.StartDate = InvitiationObject.TempStartDate.To12Datetime();
                meeting.EndDate = InvitiationObject.TempEndDate.To12Datetime();
                meeting.Status = InvitiationObject.Status;
                meeting.Location = InvitiationObject.Location;
                meeting.Organizer = Organizer.Id;
                meeting.MeetingID = InvitiationObject.UniqueID;
                meeting.MeetingOverAllRating = 0;
                meeting.MeetingOverAllScore = 0;
                meeting.timeZone = InvitiationObject.TimeZone;
                meeting.RecurringMeeting = InvitiationObject.IsRecurring;
                meeting.isFewParticpants = InvitiationObject.isFewParticpants;
                meeting.EnddateUTC = InvitiationObject.EndDateUTC;
                meeting.RecurrenceId = meeting.StartDate;

                _unitOfWork.DoWork.Add(meeting);

            }
            _unitOfWork.SaveResult();
            return meeting;
        }

        /// <summary>
        /// Called only when IsOccuranceCanceled is true, so here IsSeriesCanceled is false and
        /// CanceledType is "OCCURANCE".
        /// </summary>
        private void RegisterCancellationMeeting(Invitation inv, int MeetingId)
        {
            var NewCancelation = new CanceledMeetingOccurance()
            {
                CanceledDate = DateTime.Today,
                MeetingId = MeetingId,
                StartDate = inv.CanceledOccuranceStartDate,
                IsSeriesCanceled = !inv.IsOccuranceCanceled,
                CanceledType = (inv.IsOccuranceCanceled) ? "OCCURANCE" : "ALL"
            };
            _CanceledMeetingOccuranceunitOfWork.DoWork.Add(NewCancelation);
            _CanceledMeetingOccuranceunitOfWork.SaveResult();
        }

        /// <summary>
        /// Saves the template text on the meeting row and commits right away.
        /// </summary>
        public void SaveTemplateInDB(int MeetingId, string Template)
        {
            var meeting = _unitOfWork.DoWork.Find(MeetingId);
            meeting.TemplateSent = Template;
            _unitOfWork.DoWork.Edit(meeting);
            _unitOfWork.SaveResult();
        }

        /// <summary>
        /// Sets only the status. GetEndedMeetingWithoutServay and GetMeetingApprochReminder skip
        /// any status containing "CANCELLED".
        /// </summary>
        public void CancelMeeting(int MeetingId)
        {
            var meeting = _unitOfWork.DoWork.Find(MeetingId);
            meeting.Status = "CANCELLED";
            _unitOfWork.DoWork.Edit(meeting);
            _unitOfWork.SaveResult();
        }

        /// <summary>
        /// Disposes each of the four units of work, including the private cancellation repository,
        /// which subclasses cannot reach.
        /// </summary>
        public void Dispose()
        {
            _unitOfWork.Dispose();
            _unitOfWorkParticpantMeeting.Dispose();
            _CanceledMeetingOccuranceunitOfWork.Dispose();
            _unitOfWorkEMOJIAnswer.Dispose();
        }
    }
}
