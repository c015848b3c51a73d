/*
 * Static helpers that register mail addresses as participants through a disposable
 * ManageParticpant used as IManageParticpant. Any address for which IsUnsubscribe returns true is
 * skipped. One variant handles a list of addresses for a meeting, one handles a single address for
 * a meeting, and one records a participant without linking it to any meeting.
 */
using System.Collections.Generic;
using Models;

namespace Portals.Models
{
    public class ManageParticpant : BaseManageParticpant
    {

        internal static void RegisterParticpants(int meetingId, List<MailAddress> Addresses)
        {
            // A single instance serves the whole list and is disposed after the loop.
            using (IManageParticpant manageParticpant = new ManageParticpant())
            {
                foreach (var item in Addresses)
                {
                    if (!manageParticpant.IsUnsubscribe(item.Address))
                    {
                        var participate = manageParticpant.RegisterParticipate(item);
                        // The link to the meeting carries the address's own Role together with a
                        // false flag.
                        manageParticpant.RegisterParticipateToMeeting(participate, meetingId, false, item.Role);
                    }

                }
            }
        }
        internal static void RegisterParticpant(int meetingId, MailAddress Address)
        {
            using (IManageParticpant manageParticpant = new ManageParticpant())
            {
                if (!manageParticpant.IsUnsubscribe(Address.Address))
                {
                    var participate = manageParticpant.RegisterParticipate(Address);
                    manageParticpant.RegisterParticipateToMeeting(participate, meetingId, false, Address.Role);
                }
            }
        }

        /// <summary>
        /// Only registers the participant record. No meeting link is created.
        /// </summary>
        internal static void RegisterParticpant(MailAddress Address)
        {
            using (IManageParticpant manageParticpant = new ManageParticpant())
            {
                if (!manageParticpant.IsUnsubscribe(Address.Address))
                {
                    manageParticpant.RegisterParticipate(Address);
                }
            }
        }
    }
}
