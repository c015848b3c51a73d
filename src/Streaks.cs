/*
 * Records per-participant streak counters after a meeting. For each participant and streak kind it
 * reads the newest stored row and computes the next value: the previous value plus one when the
 * participant met that kind's condition, otherwise zero. It then inserts the result as a new row.
 * Build sets the group-meeting flag first and then runs the recognition and wrap-up rules for each
 * participant. The static GetLastStreakValue reads the current value through a short-lived
 * instance.
 */
using DAL;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Portals.Models
{
    public abstract class BaseManageStreak
    {
        /// <summary>
        /// All streak reads and writes go through this unit of work; each of the three units gets
        /// its own Entity context built from the same connection string.
        /// </summary>
        private readonly IUnitOfWork<Streak> _unitOfWork;
        private readonly IUnitOfWork<Participate> _ParticipateunitOfWork;
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork;
        /// <summary>
        /// Must be set before the Add methods run: when false, AddRecognationStreaks writes nothing
        /// and AddWrapUpStreaks skips the answer check.
        /// </summary>
        public bool IsGroupMeetingType { get; set; }
        public BaseManageStreak()
        {
            _unitOfWork = new UnitOfWork<Streak>(new Entity(ManageData.GetSqlConnectionString("Entity")));
            _ParticipateunitOfWork = new UnitOfWork<Participate>(new Entity(ManageData.GetSqlConnectionString("Entity")));
            _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new Entity(ManageData.GetSqlConnectionString("Entity")));
        }
        public void AddRecognationStreaks(MeetingUser meetingParticpate)
        {
            try
            {
                if (!IsGroupMeetingType)
                    return;

                var type = streaksType.Recognation;
               // With no earlier row the value counts as 0, so a first qualifying meeting stores
               // 1. ParticipateId.Value throws when the id is null; here the catch logs it, while
               // the other Add methods let it propagate.
               var streakValue = (GetLast(meetingParticpate.ParticipateId.Value, type)?.Value ?? 0);
                // A positive vote extends the run and anything else (null, 0, negative) resets it;
                // e.g. last value 3 with VoteResult 2 stores 4.
                var value = ((meetingParticpate.VoteResult != null && meetingParticpate.VoteResult>0) ? streakValue + 1 : 0);
                AddStreak(meetingParticpate, type, value);
            }
            catch (Exception ex)
            {
                ManageData.WriteLog("Error in Build Streaks" + ex.Message);
            }

        }

        public void AddOrganiserStreaks(MeetingUser meetingParticpate)
        {
            var type = streaksType.Organiser;
            var streakValue = (GetLast(meetingParticpate.ParticipateId.Value, type)?.Value??0);
            var value = meetingParticpate.IsOrganizer ? streakValue + 1 : 0;
            AddStreak(meetingParticpate, type,value);
        }
        public void AddWrapUpStreaks(MeetingUser meetingParticpate)
        {
            var type = streaksType.Wrapup;
            var streakValue = (GetLast(meetingParticpate.ParticipateId.Value, type)?.Value??0);
            var IsSubmit = IsGroupMeetingType ? !String.IsNullOrEmpty(meetingParticpate.IsMeetingStartOnTimeAnswer) &&  !meetingParticpate.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") : true;
            var value = meetingParticpate.SubmitDate != null && IsSubmit  ? streakValue + 1 : 0;
            AddStreak(meetingParticpate, type,value);
        }

        /// <summary>
        /// Always inserts a new row rather than updating the previous one, and saves at once, so a
        /// participant's history for a type is its rows ordered by StreakDate.
        /// </summary>
        public void AddStreak(MeetingUser meetingParticpate,streaksType type,int Value)
        {
            var streak = new global::Models.Streak()
            {
                Description = type.ToString(),
                isActive = true,
                ParticipateId = meetingParticpate.ParticipateId,
                MeetingId = meetingParticpate.MeetingId,
                StreakDate = DateTime.Now,
                TypeId = (int)type,
                Value = Value
            };
            _unitOfWork.DoWork.Add(streak);
            _unitOfWork.SaveResult();

        }

        public Streak GetLast(int particpateId, streaksType type)
        {
            // Loads every row for the participant and type and picks the newest by StreakDate;
            // returns null when none exist, which callers turn into 0.
            return this._unitOfWork.DoWork.List(c => c.ParticipateId == particpateId && c.TypeId == (int)type).OrderByDescending(c=>c.StreakDate).FirstOrDefault();
        }

       

        public void Dispose()
        {
            _unitOfWork.Dispose();
            _ParticipateunitOfWork.Dispose();
            _ParticipateMeetingunitOfWork.Dispose();
        }
    }
  

    public class ManageStreak : BaseManageStreak, IManageStreak, IDisposable
    {


        /// <summary>
        /// Returns "0" when the participant has no streak of that type. The manager created here is
        /// disposed afterwards, so its contexts are closed.
        /// </summary>
        public static string GetLastStreakValue(int particpateId, streaksType type)
        {

            using (var _manageStreak = new ManageStreak())
                return (_manageStreak.GetLast(particpateId,type)?.Value ?? 0).ToString() ;
        }

        /// <summary>
        /// Runs recognition before wrap-up for each participant and writes no organiser streaks; an
        /// empty list writes nothing but still sets the flag.
        /// </summary>
        public void Build(List<MeetingUser> meetingParticpates, bool IsGroupMeeting)
        {
            IsGroupMeetingType = IsGroupMeeting;
            foreach (var meetingParticpate in meetingParticpates)
            {
                AddRecognationStreaks(meetingParticpate);
                AddWrapUpStreaks(meetingParticpate);
            }
        }

       
    }
}
