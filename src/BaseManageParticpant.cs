/*
 * Keeps each participant's subscription state through one Participate unit of work, looking rows
 * up by lower-cased email with the private Find. Unsubscripe turns a link key back into an address
 * with Crypto.decrypt and sets the flag. Subscribe first calls RegisterParticipate, which creates
 * and saves the row when none exists, then clears the flag, saves again and keeps the row in
 * RegisteredParticpant. Each change is saved as soon as it is made, with no batching across calls.
 */
using System.Collections.Generic;
using Models;

namespace Portals.Models
{
    /// <summary>
    /// Registers participants and keeps their subscription. Linking participants to meetings
    /// comes from ManageData.
    /// </summary>
    public abstract class BaseManageParticpant : ManageData, IManageParticpant
    {
        readonly DAL.IUnitOfWork<Participate> _participateUnitOfWork = new DAL.UnitOfWork<Participate>();

        public Participate RegisteredParticpant { get; set; }

        /// <summary>
        /// The key is the encrypted address carried by the mails' links.
        /// </summary>
        public bool Unsubscripe(string key)
        {
            // A key that is not valid Base64 makes Crypto.decrypt throw before this lookup runs. A
            // key that decrypts to an unknown address ends in false.
            var participate = Find(Crypto.decrypt(key));
            if (participate == null)
            {
                return false;
            }
            // Edit marks the whole row Modified, so SaveResult writes every column of the loaded
            // row, not just this flag.
            participate.IsUnsubscribed = true;
            _participateUnitOfWork.DoWork.Edit(participate);
            _participateUnitOfWork.SaveResult();
            return true;
        }

        public bool IsUnsubscribe(string address)
        {
            var participate = Find(address);
            return participate != null && participate.IsUnsubscribed;
        }

        /// <summary>
        /// Registers the address, subscribed again if it had unsubscribed, and keeps it in
        /// RegisteredParticpant.
        /// </summary>
        public bool Subscribe(MailAddress address)
        {
            // A new row has already been saved inside RegisterParticipate, so this is its second
            // save. For an existing row this is the only save.
            var participate = RegisterParticipate(address);
            participate.IsUnsubscribed = false;
            _participateUnitOfWork.DoWork.Edit(participate);
            _participateUnitOfWork.SaveResult();
            RegisteredParticpant = participate;
            return true;
        }

        public Participate RegisterParticipate(MailAddress address)
        {
            var participate = Find(address.Address);
            if (participate == null)
            {
                // A new participant starts with all three notify flags on. The name falls back to
                // the address when the invitation gave none.
                participate = new Participate()
                {
                    Email = address.Address.ToLower(),
                    Name = string.IsNullOrEmpty(address.Name) ? address.Address : address.Name,
                    WrapUpNotify = true,
                    ReportNotify = true,
                    ReportNoticeNotify = true
                };
                _participateUnitOfWork.DoWork.Add(participate);
                _participateUnitOfWork.SaveResult();
            }
            return participate;
        }

        public void RegisterParticpants(int meetingId, List<MailAddress> Addresses)
        {
            ManageParticpant.RegisterParticpants(meetingId, Addresses);
        }

        /// <summary>
        /// ToLower on a null address throws, so callers must pass an address.
        /// </summary>
        Participate Find(string address)
        {
            var email = address.ToLower();
            return _participateUnitOfWork.DoWork.FirstOrDefault(c => c.Email == email);
        }
    }
}
