/*
 * Disposable streak builder fed meeting participants and a group flag, plus a streak-kind enum
 * numbered from one.
 */
using Models;
using System;
using System.Collections.Generic;

namespace Portals.Models
{
    public interface IManageStreak : IDisposable
    {
        void Build(List<MeetingUser> meetingParticpates, bool IsGroupMeeting);
    }

    /// <summary>
    /// Numbering starts at one, so default(streaksType) is zero and matches no named member.
    /// </summary>
    public enum streaksType
    {
        Recognation = 1,
        Organiser = 2,
        Wrapup = 3
    }

}
