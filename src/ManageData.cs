/*
 * Persists calendar invitations as meeting rows with their participant links, cancellation records
 * and recurrence data, then records each participant's survey answers and turns them into a final
 * report model. Seven unit-of-work fields, each on its own Entity context, are shared by all
 * instance methods, and most methods load rows, change them and call SaveResult straight away.
 * SaveInvitation drives the intake path: organizer registration, RegisterMeeting, a participant
 * rebuild, recurrence saving and an optional close. Survey answers arrive through
 * UpdateUserMeetingScores, which rewrites the feeling rows and recounts votes before
 * GetFinalReportData reads everything back by form id. Dispose releases all seven units of work.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Models;
using static ExtensionMethods;
using static MailHelper;

namespace Portals.Models
{
    public class ManageData:IDisposable
    {        

        /// <summary>
        /// Each field initializer builds a unit of work with the parameterless constructor, and the
        /// constructor then replaces every one with a unit bound to a fresh Entity built from the
        /// resolved "Entity" connection string, so the methods always work on the constructor's
        /// instances.
        /// </summary>
        DAL.IUnitOfWork<Meeting> _unitOfWork = new DAL.UnitOfWork<Meeting>();
        DAL.IUnitOfWork<Participate> _ParticipateunitOfWork = new DAL.UnitOfWork<Participate>();
        DAL.IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new DAL.UnitOfWork<MeetingUser>();
        DAL.IUnitOfWork<RecurringMeeting> _RecurrenceMeetingunitOfWork = new DAL.UnitOfWork<RecurringMeeting>();
        DAL.IUnitOfWork<CanceledMeetingOccurance> _CanceledMeetingOccuranceunitOfWork = new DAL.UnitOfWork<CanceledMeetingOccurance>();
        private DAL.IUnitOfWork<MeetingType> _MeetingTypeunitOfWork = new DAL.UnitOfWork<MeetingType>();
        DAL.IUnitOfWork<EMOJIAnswer> _EmojisunitOfWork = new DAL.UnitOfWork<EMOJIAnswer>();
        public ManageData()
        {
            // Every unit of work receives its own Entity instance, so the methods below call
            // SaveResult on each unit separately rather than committing all changes at once.
            this._unitOfWork = new DAL.UnitOfWork<Meeting>(new Entity(GetSqlConnectionString("Entity")), "");
            this._ParticipateunitOfWork = new DAL.UnitOfWork<Participate>(new Entity(GetSqlConnectionString("Entity")), "");
            this._ParticipateMeetingunitOfWork = new DAL.UnitOfWork<MeetingUser>(new Entity(GetSqlConnectionString("Entity")), "");
            this._RecurrenceMeetingunitOfWork = new DAL.UnitOfWork<RecurringMeeting>(new Entity(GetSqlConnectionString("Entity")), "");
            this._CanceledMeetingOccuranceunitOfWork = new DAL.UnitOfWork<CanceledMeetingOccurance>(new Entity(GetSqlConnectionString("Entity")), "");
            this._MeetingTypeunitOfWork = new DAL.UnitOfWork<MeetingType>(new Entity(GetSqlConnectionString("Entity")), "");
            this._EmojisunitOfWork = new DAL.UnitOfWork<EMOJIAnswer>(new Entity(GetSqlConnectionString("Entity")), "");
        }
        /// <summary>
        /// Resolves a connection string from process environment variables in order:
        /// "ConnectionStrings:" plus the name, then "SQLCONNSTR_" plus the name, and finally the
        /// name itself when both are null or empty. For "Entity" with neither variable set, the
        /// result is the plain string "Entity", which is handed to the Entity constructor as is.
        /// </summary>
        public static string GetSqlConnectionString(string name)
        {
            string connection = Environment.GetEnvironmentVariable("ConnectionStrings:" + name, EnvironmentVariableTarget.Process);
            if (string.IsNullOrEmpty(connection))
            {
                connection = Environment.GetEnvironmentVariable("SQLCONNSTR_" + name, EnvironmentVariableTarget.Process);
            }
            if (string.IsNullOrEmpty(connection))
            {
                connection = name;
            }
            return connection;
        }
        #region Meeting Region


        /// <summary>
        /// Store Meeting Invitation In DB.
        /// </summary>
        /// <param name="InvitiationObject"></param>
        public void SaveInvitation(Invitation InvitiationObject)
        {
            

            // A Google Calendar item found in Deleted Items is treated as a series being cut
            // short: every stored instance with this UniqueID starting after the recurrence
            // until-date is deleted and the method returns, leaving participants and earlier
            // instances alone. With an until-date of 10 March, an instance starting 17 March is
            // removed while one on 3 March stays.
            if (InvitiationObject.Provider.Contains("Google Calendar") && InvitiationObject.FolderName == "Deleted Items")
            {
                DateTime untilDate = InvitiationObject.RecurrenceRule.UntilDate;
                var meeting = _unitOfWork.DoWork.List(c => c.StartDate > untilDate && c.MeetingID == InvitiationObject.UniqueID);
                _unitOfWork.DoWork.DeleteRange(meeting.ToList());
                _unitOfWork.SaveResult();
                return;
            }
            // The organizer must be subscribed first, because RegisteredParticpant is read right
            // after Subscribe and its Id becomes the meeting's Organizer in RegisterMeeting. Only
            // the first organizer entry is used.
            IManageParticpant ParticpantManager = new ManageParticpant();
            //Register Orgnizer
            ParticpantManager.Subscribe(InvitiationObject.Organizer.FirstOrDefault());
            var OrgnizerParticpant = ParticpantManager.RegisteredParticpant;
           
            //Register Meeting
            var RegisteredMeeting = RegisterMeeting(InvitiationObject, OrgnizerParticpant);
            // While the meeting has not yet ended, the participant manager is asked to remove
            // every participant before the organizer and recipients are registered again, so the
            // list follows this invitation; for a meeting already over, that removal is skipped.
            if (InvitiationObject.EndDateUTC > DateTime.UtcNow)
            {
                ParticpantManager.RemoveAllParticpantFromMeeting(RegisteredMeeting.Id);
            }
            //Add Orgnizer As Participate in Meeting
            ParticpantManager.RegisterParticipateToMeeting(OrgnizerParticpant, RegisteredMeeting.Id, true, "");
            //Register Participte and Participates To Meeting
            ParticpantManager.RegisterParticpants(RegisteredMeeting.Id, InvitiationObject.EmailReception);

            // Recurrence details are stored after the meeting row exists, since they are keyed by
            // RegisteredMeeting.Id.
            ManageRecurringMeeting recurringManage = new ManageRecurringMeeting();
            recurringManage.Save(InvitiationObject, RegisteredMeeting.Id);
            //Cloase Meeting 
            if (RegisteredMeeting.EnddateUTC < DateTime.UtcNow.Date)
            {
                // The cutoff is midnight of today's UTC date, so a meeting that ended earlier
                // today stays open: at 15:00 UTC on 5 June an end of 10:00 that day is not before
                // 00:00 and is kept, while an end of 23:00 on 4 June closes it.
                CloseMeeting(RegisteredMeeting.Id);
            }
            WriteLog(string.Format("Meeting Stored In DB with Id={0}", RegisteredMeeting.Id));
        }
        /// <summary>
        /// Marks the invitation as having few participants when AttendesCount is below 3 (2 gives
        /// true, 3 gives false) and then runs the normal save.
        /// </summary>
        public void SaveInvitation(Invitation InvitiationObject, int AttendesCount)
        {
            InvitiationObject.isFewParticpants = AttendesCount < 3;
            SaveInvitation(InvitiationObject);
        }
        /// <summary>
        /// Records one cancellation row dated with today's local date and saves it immediately.
        /// IsSeriesCanceled and CanceledType both follow IsOccuranceCanceled: true gives
        /// "OCCURANCE" and false, false gives "ALL" and true. RegisterMeeting only calls this when
        /// IsOccuranceCanceled is true, so rows from that path are occurrence cancellations.
        /// </summary>
        public void RegisterCancellationMeeting(Invitation inv, int MeetingId)
        {
            var cancelMeeting = new CanceledMeetingOccurance()
            {
                CanceledDate = DateTime.Today,
                MeetingId = MeetingId,
                StartDate = inv.CanceledOccuranceStartDate,
                IsSeriesCanceled = !inv.IsOccuranceCanceled,
                CanceledType = inv.IsOccuranceCanceled ? "OCCURANCE" : "ALL"
            };
            this._CanceledMeetingOccuranceunitOfWork.DoWork.Add(cancelMeeting);
            this._CanceledMeetingOccuranceunitOfWork.SaveResult();
        }
        /// <summary>
        /// Creates or updates the meeting rows for the invitation's UniqueID and returns the row
        /// that represents it; one SaveResult at the end covers both the edits and the add, while
        /// the cancellation path returns earlier and relies on the saves inside the methods it
        /// calls.
        /// </summary>
        private Meeting RegisterMeeting(Invitation InvitiationObject, Participate Organizer)
        {
            var ExistingMeeting = new Meeting();

            // The organizer is not in EmailReception, so one is added before sizing. One recipient
            // gives 2 and OneToOne, 2 to 11 recipients give 3 to 12 and GroupMeeting, and 12 or more
            // recipients give 13 or more and BigMeeting.
            switch (InvitiationObject.EmailReception.Count + 1)
            {
                case int n when (n <= 2):
                    ExistingMeeting.MeetingtypeId = (int)MeetingTypeEnum.OneToOne;
                    break;
                case int n when (n > 12):
                    ExistingMeeting.MeetingtypeId = (int)MeetingTypeEnum.BigMeeting;
                    break;
                default:
                    ExistingMeeting.MeetingtypeId = (int)MeetingTypeEnum.GroupMeeting;
                    break;
            }

            // The meeting type computed above only survives on a new meeting; in this branch
            // ExistingMeeting is replaced by a stored row, so existing rows keep their
            // MeetingtypeId. All rows sharing the UniqueID are loaded as the instances of the
            // series.
            if (this._unitOfWork.DoWork.IsExist(c => c.MeetingID == InvitiationObject.UniqueID))
            {
                var MeetingInstances = this._unitOfWork.DoWork.List(c => c.MeetingID == InvitiationObject.UniqueID).ToList();
                // For a single-occurrence update, the instance whose RecurrenceId falls on the
                // same date is chosen and the list is narrowed to it, so only that occurrence is
                // rewritten below; if none matches, or for a series-wide update, the earliest
                // instance by StartDate is chosen and every instance is rewritten.
                if (InvitiationObject.IsOccuranceUpdated)
                {
                    if (MeetingInstances.Any(c => c.RecurrenceId.Value.Date == InvitiationObject.RecurrenceId.Date))
                    {
                        ExistingMeeting = MeetingInstances.FirstOrDefault(c => c.RecurrenceId.Value.Date == InvitiationObject.RecurrenceId.Date);

                        MeetingInstances = MeetingInstances.Where(c => c.RecurrenceId.Value.Date == InvitiationObject.RecurrenceId.Date).ToList();
                    }
                    else
                    {
                        ExistingMeeting = MeetingInstances.OrderBy(c => c.StartDate).FirstOrDefault();
                    }

                }
                else
                {
                    ExistingMeeting = MeetingInstances.OrderBy(c => c.StartDate).FirstOrDefault();
                }
                //Modify exist Recuring Meetings
                if (InvitiationObject.IsOccuranceCanceled)
                {
                    // The cancellation row is tied to the chosen meeting, then the instance whose
                    // start date equals the cancelled start date is looked up in the possibly
                    // narrowed list. A different instance is marked CANCELLED; if it is the chosen
                    // meeting itself it is closed instead. Nothing from the invitation is copied
                    // onto the rows in this case.
                    RegisterCancellationMeeting(InvitiationObject, ExistingMeeting.Id);
                    //Cancel meeting Occurance
                    var meetingToCancel = MeetingInstances.FirstOrDefault(c => c.StartDate.Value.Date == InvitiationObject.CanceledOccuranceStartDate.Date);
                    if (meetingToCancel != null)
                    {
                        if (meetingToCancel.Id != ExistingMeeting.Id)
                        {
                            CancelMeeting(meetingToCancel.Id);
                        }
                        else
                        {
                            CloseMeeting(meetingToCancel.Id);
                        }
                    }
                    return ExistingMeeting;
                }
                // Each instance is reloaded through Find and overwritten with the invitation's
                // subject, status, location, organizer and recurrence fields; rating and score are
                // reset to 0 on every update.
                foreach (var item in MeetingInstances)
                {
                    var _meeting = _unitOfWork.DoWork.Find(item.Id);
                    _meeting.Duration = InvitiationObject.Duration;

                    _meeting.Subject = InvitiationObject.Subject;
                    _meeting.Status = InvitiationObject.Status;
                    _meeting.MailDate = InvitiationObject.MailDate;
                    _meeting.ServiceEmail = InvitiationObject.ServiceMail;

                    // Only the chosen meeting takes the invitation's new start and end; other
                    // instances keep their own times, and their EnddateUTC below is recomputed
                    // from their existing EndDate.
                    if (ExistingMeeting.Id == _meeting.Id)
                    {
                        _meeting.StartDate = InvitiationObject.TempStartDate.To12Datetime();
                        _meeting.EndDate = InvitiationObject.TempEndDate.To12Datetime();
                    }
                    _meeting.Status = InvitiationObject.Status;
                    _meeting.Location = InvitiationObject.Location;
                    _meeting.Organizer = Organizer.Id;
                    _meeting.MeetingID = InvitiationObject.UniqueID;
                    _meeting.MeetingOverAllRating = 0;
                    _meeting.MeetingOverAllScore = 0;
                    _meeting.RecurringMeeting = InvitiationObject.IsRecurring;
                    _meeting.timeZone = InvitiationObject.TimeZone;
                    _meeting.RecurringDay = InvitiationObject.RecurrenceRule.ByDay;
                    _meeting.RecurringFrequancy = InvitiationObject.RecurrenceRule.Frequancy;
                    _meeting.RecurringInterval = InvitiationObject.RecurrenceRule.Interval;
                    _meeting.isFewParticpants = InvitiationObject.isFewParticpants;
                    // A zero-tick until-date is DateTime's default value, read as no until-date,
                    // so the stored RecurringUntilDate is left as it was.
                    if (InvitiationObject.RecurrenceRule.UntilDate.Ticks != 0)
                    {
                        _meeting.RecurringUntilDate = InvitiationObject.RecurrenceRule.UntilDate;
                    }
                    DateTime utcTime;
                    // EndDate is treated as wall-clock time in the meeting's time zone id and
                    // converted to UTC; if the id is not found on this system or the conversion
                    // throws, MailHelper.GetUtcTime is used with the same inputs instead.
                    try
                    {
                        TimeZoneInfo tzInfo = TimeZoneInfo.FindSystemTimeZoneById(_meeting.timeZone);
                        DateTimeWithZone MeetingEndDateWithZone = new DateTimeWithZone(_meeting.EndDate.Value, tzInfo);
                        utcTime = MeetingEndDateWithZone.UniversalTime;
                    }
                    catch (Exception)
                    {
                        utcTime = MailHelper.GetUtcTime(_meeting.EndDate.Value, _meeting.timeZone);
                    }
                    _meeting.ModifiedDate = DateTime.Now;
                    _meeting.EnddateUTC = utcTime;
                    this._unitOfWork.DoWork.Edit(_meeting);
                }


            }
            else//Create New Meeting.
            {
                ExistingMeeting.Duration = InvitiationObject.Duration;
                ExistingMeeting.ServiceEmail = InvitiationObject.ServiceMail;
                ExistingMeeting.Subject = InvitiationObject.Subject;
                ExistingMeeting.Status = InvitiationObject.Status;
                ExistingMeeting.MailDate = InvitiationObject.MailDate;
                ExistingMeeting.StartDate = InvitiationObject.TempStartDate.To12Datetime();
                ExistingMeeting.EndDate = InvitiationObject.TempEndDate.To12Datetime();
                ExistingMeeting.Status = InvitiationObject.Status;
                ExistingMeeting.Location = InvitiationObject.Location;
                ExistingMeeting.Organizer = Organizer.Id;
                ExistingMeeting.MeetingID = InvitiationObject.UniqueID;
                ExistingMeeting.MeetingOverAllRating = 0;
                ExistingMeeting.MeetingOverAllScore = 0;
                ExistingMeeting.timeZone = InvitiationObject.TimeZone;
                ExistingMeeting.RecurringMeeting = InvitiationObject.IsRecurring;
                ExistingMeeting.isFewParticpants = InvitiationObject.isFewParticpants;
                // RecurrenceId starts as the first start date, which is what occurrence updates
                // match by date when looking for a specific instance.
                ExistingMeeting.RecurrenceId = ExistingMeeting.StartDate;
                ExistingMeeting.ModifiedDate = DateTime.Now;
                ExistingMeeting.CreatedDate = DateTime.Now;

                // A new meeting takes EnddateUTC straight from the invitation, unlike updates,
                // which derive it from EndDate and the time zone.
                ExistingMeeting.EnddateUTC   = InvitiationObject.EndDateUTC;
                this._unitOfWork.DoWork.Add(ExistingMeeting);
            }




            this._unitOfWork.SaveResult();
            return ExistingMeeting;
        }
        /// <summary>
        /// Adds a link between a participant and a meeting with zero votes and IsInMeeting set; an
        /// organizer always gets the role "Organizer" whatever Role says. If a link for this
        /// participant and meeting already exists, nothing is changed or saved, so repeated calls
        /// never create duplicates.
        /// </summary>
        public void RegisterParticipateToMeeting(Participate Participate, int MeetingId, bool isOrganizer = false, string Role = "")
        {
           
            var meetingpart = new MeetingUser()
            {
                MeetingId = MeetingId,
                ParticipateId = Participate.Id,
                IsOrganizer = isOrganizer,
                VoteResult = 0,
                IsInMeeting = true,
                ParticpantRole = isOrganizer == true ? "Organizer" : Role
            };
            if (this._ParticipateMeetingunitOfWork.DoWork.IsExist(c => c.MeetingId == MeetingId && c.ParticipateId == Participate.Id))
            {
                meetingpart = this._ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.MeetingId == MeetingId && c.ParticipateId == Participate.Id);
                return;
            }
            this._ParticipateMeetingunitOfWork.DoWork.Add(meetingpart);
            this._ParticipateMeetingunitOfWork.SaveResult();
        }
        /// <summary>
        /// Deletes every participant link of the meeting, organizer included, along with the
        /// answers and scores stored on those rows.
        /// </summary>
        public void RemoveAllParticpantFromMeeting(int MeetingId)
        {
            var participants = this._ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == MeetingId);
            this._ParticipateMeetingunitOfWork.DoWork.DeleteRange(participants.ToList());

            this._ParticipateMeetingunitOfWork.SaveResult();
        }
        /// <summary>
        /// Stores the campaign id in finalcamaginId and saves; no other field changes. Once set,
        /// IsFinalReportNotSent returns false for this meeting's form.
        /// </summary>
        public void UpdateFinalSendGridAndClose(int MeetingId,int campaginId)
        {
            var Meeting  = this._unitOfWork.DoWork.Find(MeetingId);
            Meeting.finalcamaginId = campaginId;
            
            this._unitOfWork.DoWork.Edit(Meeting);
            this._unitOfWork.SaveResult();
        }
        #endregion

        #region Participate Region
        /// <summary>
        /// Finds the meeting by form id and the participant's link by email, then copies every
        /// survey answer onto the link. Vote references and feelings are stored joined with ';',
        /// the separator RecalculateRecognitionStreak splits on. The link is saved, then the
        /// feeling rows are rewritten and the votes recounted. Returns true whenever no exception
        /// is thrown.
        /// </summary>
        public bool UpdateUserMeetingScores(ParticipateAnswer Answer)
        {
            var RegisteredMeetingForm = this._unitOfWork.DoWork.FirstOrDefault(c => c.formId.Equals(Answer.FormId));
            var MeetingScore = this._ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.Participate.Email == Answer.Email && c.MeetingId==RegisteredMeetingForm.Id);
            MeetingScore.MeetingRating = Answer.Rating;
            MeetingScore.MeetingScore = Answer.MeetingScore;
            MeetingScore.SelfReflection = Answer.SelfReflection;
            MeetingScore.SubmitDate = Answer.SubmittedDate;
            MeetingScore.IsInMeeting = Answer.IsInMeeting;
            MeetingScore.EffectiveMeetingAnswer = Answer.EffectiveMeetingAnswer;
            MeetingScore.MissingMeetingAnswer = Answer.MissingAnswer;
            MeetingScore.IsMeetingStartOnTimeAnswer = Answer.IsMeetingStartOnTimeAnswer;
            MeetingScore.VoteRefId = string.Join(";", Answer.VoteRefIds);
            MeetingScore.MeetingFeelingAnswer = string.Join(";", Answer.MeetingFeelingAnswer);

            MeetingScore.TypeFormToken = Answer.TypeFormToken;

            // Extra response metadata is fetched with the form id and token; when the call returns
            // null the network and agent fields keep their previous values.
            var AnsExtraData = TypeFormAPI.ExtraTypeFormData(Answer.FormId, Answer.TypeFormToken);

            if (AnsExtraData != null)
            {
                MeetingScore.TypeFormNetworkId = AnsExtraData?.metadata?.network_id;
                MeetingScore.TypeFormAgent = AnsExtraData?.metadata?.user_agent;
            }
           

            this._ParticipateMeetingunitOfWork.DoWork.Edit(MeetingScore);
            this._ParticipateMeetingunitOfWork.SaveResult();

            SaveToEmojiTable(Answer.MeetingFeelingAnswer, MeetingScore.ParticipateId.Value, MeetingScore.MeetingId.Value);

            RecalculateRecognitionStreak(RegisteredMeetingForm.Id);
            return true;
        }
        /// <summary>
        /// Replaces a participant's feeling rows for one meeting: old rows are deleted and saved
        /// first, then one row per entry is added and saved one at a time. A single feeling is
        /// doubled, so ["Fine"] stores two "Fine" rows; this changes the caller's list, but the
        /// joined string in UpdateUserMeetingScores is built before the call and keeps one entry.
        /// An empty list just clears the rows.
        /// </summary>
        void SaveToEmojiTable(List<string> emojs,int particpnatid, int meetingid)
        {
            if (emojs.Count == 1)
            {
                emojs.Add(emojs[0]);
            }
            var emjItems = this._EmojisunitOfWork.DoWork.List(c => c.ParticpantId == particpnatid && c.MeetingId == meetingid);
            _EmojisunitOfWork.DoWork.DeleteRange(emjItems.ToList());
            _EmojisunitOfWork.SaveResult();


            foreach (var emoji in emojs)
            {
                this._EmojisunitOfWork.DoWork.Add(new EMOJIAnswer() { Emoji = emoji, MeetingId = meetingid, ParticpantId = particpnatid });
                _EmojisunitOfWork.SaveResult();
            }
        }
        /// <summary>
        /// Overwrites the meeting's overall score with the given value and saves.
        /// </summary>
        public void UpdateUserMeetingScores(decimal value, int Meeingid)
        {
            var RegisteredMeetingForm = this._unitOfWork.DoWork.FirstOrDefault(c => c.Id == Meeingid);
            RegisteredMeetingForm.MeetingOverAllScore = value;
            this._unitOfWork.DoWork.Edit(RegisteredMeetingForm);
            this._unitOfWork.SaveResult();
        }
        /// <summary>
        /// Same lookup as UpdateUserMeetingScores but only the one-to-one answers, submit date and
        /// missing answer are written; no feeling rows or vote counts are touched.
        /// </summary>
        public bool UpdateParticpantMeetingAnswer1To1(ParticipateAnswer Answer)
        {
            var RegisteredMeetingForm = this._unitOfWork.DoWork.FirstOrDefault(c => c.formId.Equals(Answer.FormId));
            var MeetingScore = this._ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.Participate.Email == Answer.Email && c.MeetingId == RegisteredMeetingForm.Id);
            MeetingScore.SubmitDate = Answer.SubmittedDate;
            MeetingScore.MeetingAdvanceAnswer1to1 = Answer.MeetingAdvanceAnswer1to1;
            MeetingScore.OtherMeetingAdvanceAnswer1to1 = Answer.OtherMeetingAdvanceAnswer1to1;
            MeetingScore.DoYouKnowMeetingKindAnswer1to1 = Answer.DoYouKnowMeetingKindAnswer1to1;
            MeetingScore.MeetingKindAnswer1to1 = Answer.MeetingKindAnswer1to1;
            MeetingScore.OtherMeetingKindAnswer1to1 = Answer.OtherMeetingKindAnswer1to1;
            MeetingScore.QuestionsNotAnswerAnswer1to1 = Answer.QuestionsNotAnswerAnswer1to1;
            MeetingScore.MissingMeetingAnswer = Answer.MissingAnswer;

            this._ParticipateMeetingunitOfWork.DoWork.Edit(MeetingScore);
            this._ParticipateMeetingunitOfWork.SaveResult();
            return true;
        }
        /// <summary>
        /// Recounts votes for every participant of the meeting: all ';'-separated tokens from each
        /// VoteRefId are pooled and grouped, and a participant's VoteResult is the size of the
        /// group whose key equals their Participate.Name, or 0 if none. With VoteRefIds "X;Y" and
        /// "X", the participant named X gets 2, Y gets 1 and everyone else 0. Matching is by name,
        /// so participants sharing a name receive the same count.
        /// </summary>
        void RecalculateRecognitionStreak(int MeetingId)
        {
            var vots = new List<string>();
            var AllParticpants = this._ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == MeetingId);
            foreach (var item in AllParticpants)
            {
                if (!String.IsNullOrEmpty(item.VoteRefId))
                {
                    vots.AddRange(item.VoteRefId.Split(';'));
                }
            }
            var votGroups = vots.GroupBy(c => c).ToList();

            foreach (var Particant in AllParticpants)
            {
                if (votGroups.Any(c => c.Key == Particant.Participate.Name))
                {
                    var VoteNumber = votGroups.Find(c => c.Key == Particant.Participate.Name).Count();
                    Particant.VoteResult = VoteNumber;
                }
                else
                {
                    Particant.VoteResult = 0;
                }
                this._ParticipateMeetingunitOfWork.DoWork.Edit(Particant);
                this._ParticipateMeetingunitOfWork.SaveResult();
            }
        }
        #endregion

        /// <summary>
        /// Builds the final report for the meeting with this form id. Completion divides
        /// submissions by required-role links (organizer or "Required", submitted or not) plus only
        /// the optional links that submitted. With an organizer, six required and three optional
        /// participants, and seven submissions of which two are optional, the base is 7 + 2 = 9 and
        /// completion is 700 / 9 = 77.8.
        /// </summary>
        public FinalResultModel GetFinalReportData(string formId)
        {
            FinalResultModel Result = new FinalResultModel();
            Result.Meeting = this._unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            
            var MeetingUserandScore = this._ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == Result.Meeting.Id);
            var AllsubmittedPrticpantAndScore = MeetingUserandScore.Where(c => c.SubmitDate.HasValue).Count();
            
            var NotThereCount = MeetingUserandScore.Count(c => c.IsMeetingStartOnTimeAnswer == "I wasn't there");
            var AllRequiredPrs = MeetingUserandScore.Count(c => (c.ParticpantRole == "Organizer" || c.ParticpantRole == "Required"));
            var AllOptionalPrs = MeetingUserandScore.Count(c => c.ParticpantRole == "Optional" && c.SubmitDate.HasValue);
            //Set Varables to be hold for the final Report.
            var SubmittedPrticpantAndScore = AllsubmittedPrticpantAndScore - NotThereCount;

            var TotalRequirmentPrs = AllRequiredPrs + AllOptionalPrs;
            Result.SubmittedParticpant = AllsubmittedPrticpantAndScore;
            Result.MeetingCompletion = Math.Round(((decimal)(Result.SubmittedParticpant * 100) / TotalRequirmentPrs), 1);
            
            // Compares against every link, including optional ones that never answered; with no
            // links at all it is true.
            Result.IsAllSubmitted = (MeetingUserandScore.Count() == AllsubmittedPrticpantAndScore);
            //Used to Bold or UCnder line participate name in final Mail.
            Result.TotalParticpant = MeetingUserandScore.Select(c => c.Participate).ToList();

            Result.TotalParticipates = MeetingUserandScore.Count();
            // The magic-wand share counts links with a non-blank MissingMeetingAnswer over all
            // links, formatted to two decimals: 3 of 8 gives "37.50". The text "0.00" then selects
            // the no-reflection message. HasMagicWand only checks for non-null, so a
            // whitespace-only answer makes it true while the share stays 0.00.
            var magicWandPercentage = (((double)MeetingUserandScore.Where(c => c.MissingMeetingAnswer != null && c.MissingMeetingAnswer.Trim().Length != 0).Count() / MeetingUserandScore.Count()) * 100).ToString("0.00");



            Result.HasMagicWand = MeetingUserandScore.Where(c => c.MissingMeetingAnswer != null).Count() != 0;
            if (magicWandPercentage == "0.00")
            {
                Result.MagicWand = "There were no magic wand reflection";
            }
            else
            {
                Result.MagicWand = magicWandPercentage+" % added Magic Wand reflections";
            }
            //Feelings values "Energized", "Curious", "Productive", "Fine", "Overwhelmed", "Stuck", "Disengaged"
            Result.Energized = GetMagicWands("Energized", Result.Meeting.Id);
            Result.Curious = GetMagicWands("Curious", Result.Meeting.Id);
            Result.Productive = GetMagicWands("Productive", Result.Meeting.Id);
            Result.Fine = GetMagicWands("Fine", Result.Meeting.Id);
            Result.Overwhelmed = GetMagicWands("Overwhelmed", Result.Meeting.Id);
            Result.Stuck = GetMagicWands("Stuck", Result.Meeting.Id);
            Result.Disengaged = GetMagicWands("Disengaged", Result.Meeting.Id);









            // The in-meeting submitted count is never reported as zero: 0 becomes 1.
            Result.ScoresParticpant = MeetingUserandScore.Where(c => c.IsInMeeting.Value).ToList();
            Result.ActualInMeetingParticpantCount = MeetingUserandScore.Where(c => c.IsInMeeting.Value && c.SubmitDate.HasValue).Count();
            Result.ActualInMeetingParticpantCount = Result.ActualInMeetingParticpantCount == 0 ? 1 : Result.ActualInMeetingParticpantCount;
            //get this Meeting participates scores
            //Start Caluclating Scores
            //Get there they need
            var lOverallGetTheyNeed = MeetingUserandScore.Count(c => c.EffectiveMeetingAnswer == "Yes" && c.SubmitDate.HasValue);
            // The base is clamped to at least 1 so the percentage is defined even when everyone
            // who submitted was not there; 5 "Yes" answers over a base of 6 give 83.3.
            int sub = SubmittedPrticpantAndScore;
            if (sub <= 0)
            {
                sub = 1;
            }
            Result.overallGetTheyNeed = Math.Round(((decimal)lOverallGetTheyNeed * 100) / sub, 1);
           //Get All MeetingUsers who answered Answer This Question And remove "I wasn't there"
            var StartOnTimeAnswerCount = MeetingUserandScore.Count(c => !String.IsNullOrEmpty(c.IsMeetingStartOnTimeAnswer) && c.IsMeetingStartOnTimeAnswer != "I wasn't there") ;
            
            if (StartOnTimeAnswerCount < 2)
            {
                Result.overallMeetingStartOnTime = -1;
            }
            else
            {
                var AllParsipantAnsweredYesAndInMeeting = MeetingUserandScore.Count(c => c.IsMeetingStartOnTimeAnswer == "Yes" && c.IsInMeeting.Value);
                Result.overallMeetingStartOnTime = Math.Round(((decimal)AllParsipantAnsweredYesAndInMeeting * 100) / SubmittedPrticpantAndScore, 1);
            }
            //Checkes If subbmitions Over all > 25 then 5+ otherwise 20%
            if (Result.TotalParticipates >= 25)
            {
                // With 25 or more links at least five submissions are needed; 10 to 24 need a rate
                // of at least 20%, so 2 of 12 (16.7) fails and 3 of 12 (25.0) passes. Below 10
                // links MeetingCanSendReport is not assigned here and keeps the model's initial
                // value.
                Result.MeetingCanSendReport = (Result.SubmittedParticpant >= 5);
            }
            else if(Result.TotalParticipates >= 10 && Result.TotalParticipates < 25)
            {
                var submitionrate= Math.Round((decimal)Result.SubmittedParticpant / Result.TotalParticipates * 100, 1);
                Result.MeetingCanSendReport = submitionrate >= 20;
            }
            return Result;
        }
        /// <summary>
        /// Collects the distinct participants whose feeling rows contain the given word as a
        /// substring, then appends each one's non-empty MissingMeetingAnswer, HTML-encoded and
        /// wrapped in single quotes, followed by "&lt;br&gt;". Distinct keeps a feeling stored
        /// twice from listing the same answer twice. Returns an empty string when nobody matches.
        /// </summary>
        protected string GetMagicWands(string emoji, int meetingid)
        {
            string result = "";
            var ids = this._EmojisunitOfWork.DoWork.List(c => c.MeetingId == meetingid).Where(c => c.Emoji.Contains(emoji)).Select(c => c.ParticpantId).ToList().Distinct().ToList();
            foreach (var particpntid in ids)
            {
                var particpnt = this._ParticipateMeetingunitOfWork.DoWork.FirstOrDefault(c => c.ParticipateId == particpntid && c.MeetingId == meetingid);
                if (!String.IsNullOrEmpty(particpnt.MissingMeetingAnswer ))
                {
                    result = result + "'" + System.Net.WebUtility.HtmlEncode(particpnt.MissingMeetingAnswer) + "' <br>";
                }
            }
            return result;
        }
        /// <summary>
        /// True when every participant link has a SubmitDate; a meeting with no links gives 0 == 0
        /// and so true.
        /// </summary>
        public bool IsAllParticpantSubmitted(string formId)
        {
            var Meeting = this._unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            var MeetingUserandScore = this._ParticipateMeetingunitOfWork.DoWork.List(c => c.MeetingId == Meeting.Id);
            var SubmittedParticipates = MeetingUserandScore.Where(c => c.SubmitDate.HasValue).Count();

            return (MeetingUserandScore.Count() == SubmittedParticipates);
        }
        /// <summary>
        /// True while finalcamaginId has no value; CloseMeeting and both campaign-id updates give
        /// it a value, so after any of them this returns false.
        /// </summary>
        public bool IsFinalReportNotSent(string formId)
        {
            var Meeting = this._unitOfWork.DoWork.FirstOrDefault(c => c.formId == formId);
            return !Meeting.finalcamaginId.HasValue;
        }
        /// <summary>
        /// Update Meeting Campaign Id when final Reponses are 
        ///  sendt to the manager after accumalting 3 Or more reports
        /// </summary>
        /// <param name="MeetingId"></param>
        /// <param name="campaginId"></param>
        public void UpdateFinalCampaginIdAndClose(int MeetingId, int campaginId)
        {
            // Same effect as UpdateFinalSendGridAndClose: only finalcamaginId is set before
            // saving.
            var Meeting = this._unitOfWork.DoWork.Find(MeetingId);
            Meeting.finalcamaginId = campaginId;
            this._unitOfWork.DoWork.Edit(Meeting);
            this._unitOfWork.SaveResult();
        }
        /// <summary>
        /// Closing overwrites form id, survey link and message id with "CLOSED" and zeroes both
        /// campaign ids; Status is untouched. Because formId becomes "CLOSED", lookups by the old
        /// form id no longer find this meeting.
        /// </summary>
        public void CloseMeeting(int MeetingId)
        {
           
            var Meeting = this._unitOfWork.DoWork.Find(MeetingId);
            Meeting.finalcamaginId = 0;
            Meeting.formId = "CLOSED";
            Meeting.SurvayLink = "CLOSED";
            Meeting.camaginId = 0;
            Meeting.SGMessageID = "CLOSED";

            this._unitOfWork.DoWork.Edit(Meeting);
            this._unitOfWork.SaveResult();
        }

        /// <summary>
        /// Stores the given template text on the meeting and saves.
        /// </summary>
        public void SaveTemplateInDB(int MeetingId,string Template)
        {
            var Meeting = this._unitOfWork.DoWork.Find(MeetingId);
            Meeting.TemplateSent = Template;

            this._unitOfWork.DoWork.Edit(Meeting);
            this._unitOfWork.SaveResult();
        }
        /// <summary>
        /// Cancelling only sets Status to "CANCELLED" and leaves form and campaign fields as they
        /// were, unlike CloseMeeting.
        /// </summary>
        public void CancelMeeting(int MeetingId)
        {
            
             var Meeting = this._unitOfWork.DoWork.Find(MeetingId);
            Meeting.Status = "CANCELLED";           
            this._unitOfWork.DoWork.Edit(Meeting);
            this._unitOfWork.SaveResult();
        }
        /// <summary>
        /// Holds one instant as UTC plus the zone it was given in. The constructor forces
        /// Unspecified kind so ConvertTimeToUtc reads the value as wall-clock time in that zone
        /// whatever its original Kind; 14:00 in a zone at UTC+2 gives 12:00 UTC, and LocalTime
        /// converts back to 14:00.
        /// </summary>
        public struct DateTimeWithZone
        {
            private readonly DateTime utcDateTime;
            private readonly TimeZoneInfo timeZone;

            public DateTimeWithZone(DateTime dateTime, TimeZoneInfo timeZone)
            {
                var unspecifiedDateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
                this.utcDateTime = TimeZoneInfo.ConvertTimeToUtc(unspecifiedDateTime, timeZone);
                this.timeZone = timeZone;
            }

            public DateTime UniversalTime
            {
                get { return utcDateTime; }
            }

            public TimeZoneInfo TimeZone
            {
                get { return timeZone; }
            }

            public DateTime LocalTime
            {
                get { return TimeZoneInfo.ConvertTime(utcDateTime, timeZone); }
            }
        }

        /// <summary>
        /// Opens a short-lived context, reads the first Settings row with this name, disposes the
        /// context and returns that row's Value.
        /// </summary>
        public static string GetSettingValue(string setting)
        {
            Entity e = new Entity(GetSqlConnectionString("Entity"));
            var settingRow = e.Settings.FirstOrDefault(c => c.Name == setting);
            e.Dispose();
            GC.Collect();
            return settingRow.Value;
        }
        /// <summary>
        /// Each log entry is written through its own unit of work and context and saved at once, so
        /// it is committed apart from any ManageData instance; LogDate is local server time.
        /// </summary>
        public static void WriteLog(string text)
        {
            DAL.UnitOfWork<Log> logUnitOfWork = new DAL.UnitOfWork<Log>(new Entity(GetSqlConnectionString("Entity")), "");
            logUnitOfWork.DoWork.Add(new Log() { LogDate = DateTime.Now, Text = text });
            logUnitOfWork.SaveResult();
            logUnitOfWork.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Releases all seven units of work; the instance should not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _unitOfWork.Dispose();
            _ParticipateunitOfWork.Dispose();
            _ParticipateMeetingunitOfWork.Dispose();
            _RecurrenceMeetingunitOfWork.Dispose();
            _CanceledMeetingOccuranceunitOfWork.Dispose();
            _MeetingTypeunitOfWork.Dispose();
            _EmojisunitOfWork.Dispose();
        }
    }
}
