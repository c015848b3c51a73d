/*
 * Two disposable contracts over mail addresses. The internal one registers participants and
 * attaches them to meetings by id, and it can clear a meeting's participants. The public one
 * subscribes, unsubscribes by key and checks status and existence.
 */
using Models;
using System;
using System.Collections.Generic;

namespace Portals.Models
{
    internal interface IManageParticpant : IDisposable
    {
        bool Unsubscripe(string key);
        bool IsUnsubscribe(string address);
        bool Subscribe(MailAddress address);
        void RemoveAllParticpantFromMeeting(int MeetingId);
        Participate RegisterParticipate(MailAddress address);
        Participate RegisteredParticpant { get; set; }
        void RegisterParticpants(int meetingId, List<MailAddress> Addresses);
        /// <summary>
        /// When omitted, isOrganizer is false and Role is an empty string.
        /// </summary>
        void RegisterParticipateToMeeting(Participate Participate, int MeetingId,
         bool isOrganizer = false, string Role = "");
    }
    public interface ISubsribe : IDisposable
    {
        bool Unsubscripe(string key);
        bool IsUnsubscribe(string address);
        bool Subscribe(MailAddress address);
        bool Exist(MailAddress address);
        MailAddress Particpant { get; set; }
        Participate RegisteredParticpant { get; set; }
    }
}
