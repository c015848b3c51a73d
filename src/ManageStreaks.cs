/*
 * Records per-participant streak counters after a meeting. Build goes through the meeting's
 * participants and, for each one, adds a recognition entry (group meetings only) and then a
 * wrap-up entry. Each entry's value is the participant's latest value of that type plus one when
 * the condition holds, or zero, which breaks the streak. Each call adds a new row rather than
 * updating an old one, saves it at once, and later reads take the newest row by StreakDate.
 * GetLastStreakValue exposes that latest value as a string.
 */
using DAL;
using Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Portals.Models
{
    public class ManageStreaks
    {
        /// <summary>
        /// Build sets this, and the recognition and wrap-up rules read it, so those rules depend on
        /// Build assigning it first.
        /// </summary>
        bool isgroupMeeting;
        private readonly IUnitOfWork<Streak> _unitOfWork = new UnitOfWork<Streak>(new global::Models.Entity("Entity"), "");
        private readonly IUnitOfWork<Participate> _ParticipateunitOfWork = new UnitOfWork<Participate>(new global::Models.Entity("Entity"), "");
        private readonly IUnitOfWork<MeetingUser> _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new global::Models.Entity("Entity"), "");
        /// <summary>
        /// Replaces the field initialisers with contexts built from the configured connection
        /// string; each unit of work gets its own context.
        /// </summary>
        public ManageStreaks()
        {
            _unitOfWork = new UnitOfWork<Streak>(new global::Models.Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _ParticipateunitOfWork = new UnitOfWork<Participate>(new global::Models.Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _ParticipateMeetingunitOfWork = new UnitOfWork<MeetingUser>(new global::Models.Entity(ManageData.GetSqlConnectionString("Entity")), "");
        }
        public void Build(List<MeetingUser> meetingParticpates,bool IsGroupMeeting)
        {
            isgroupMeeting = IsGroupMeeting; 
            foreach (MeetingUser meetingParticpate in meetingParticpates)
            {
                AddRecognationStreaks(meetingParticpate);
                AddWrapUpStreaks(meetingParticpate);
            }
        }

        /// <summary>
        /// Makes a fresh instance for each call and returns "0" when the participant has no entry
        /// of that type.
        /// </summary>
        public static string GetLastStreakValue(int particpateId, streaksType type)
        {
            ManageStreaks manageStreaks = new ManageStreaks();
            return (manageStreaks.GetLast(particpateId, type)?.Value ?? 0).ToString();
        }

        void AddRecognationStreaks(MeetingUser meetingParticpate)
        {
            try
            {
                // One-to-one meetings keep no recognition streak, so nothing is written for them.
                if (!isgroupMeeting)
                    return;

                streaksType streakType = streaksType.Recognation;
                int lastValue = GetLast(meetingParticpate.ParticipateId.Value,streakType)?.Value ?? 0;
                // Example: a last value of 3 with a VoteResult of 2 gives 4; a null or zero
                // VoteResult resets the value to 0.
                int Value = meetingParticpate.VoteResult.HasValue && meetingParticpate.VoteResult.Value > 0 ? lastValue + 1 : 0;

                AddStreak(meetingParticpate, streakType, Value);
            }
            catch(Exception ex)
            {
                // The failure is logged and swallowed, so Build still goes on to the wrap-up
                // streak and the remaining participants.
                ManageData.WriteLog("Error in Build Streaks"+ex.Message);
            }
        }

        void AddOrganiserStreaks(MeetingUser meetingParticpate)
        {
            streaksType streakType = streaksType.Organiser;
            int lastValue = GetLast(meetingParticpate.ParticipateId.Value, streakType)?.Value ?? 0;
            int Value = meetingParticpate.IsOrganizer ? lastValue + 1 : 0;

            AddStreak(meetingParticpate, streakType, Value);
        }

        void AddWrapUpStreaks(MeetingUser meetingParticpate)
        {
            streaksType streakType = streaksType.Wrapup;
            int lastValue = GetLast(meetingParticpate.ParticipateId.Value, streakType)?.Value ?? 0;
            bool answered = isgroupMeeting ? !string.IsNullOrEmpty(meetingParticpate.IsMeetingStartOnTimeAnswer) && !meetingParticpate.IsMeetingStartOnTimeAnswer.Equals("I wasn't there") : true;
            // A null SubmitDate resets the streak to 0, whatever the answer.
            int Value = meetingParticpate.SubmitDate != null && answered ? lastValue + 1 : 0;

            AddStreak(meetingParticpate, streakType, Value);
        } 

        void AddStreak(MeetingUser meetingParticpate,streaksType type,int Value)
        {
            Streak streak = new Streak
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
            // Saved straight away, so the next GetLast for this participant and type reads this
            // row as the latest.
            _unitOfWork.SaveResult(); 
        }

        Streak GetLast(int particpateId, streaksType type)
        {
            // The row with the newest StreakDate wins; null means there is none, which callers
            // treat as 0.
            return _unitOfWork.DoWork.List(c => c.ParticipateId == particpateId && c.TypeId == (int)type)
                .OrderByDescending(c => c.StreakDate).FirstOrDefault();
        }
    }
}
