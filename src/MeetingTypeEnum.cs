/*
 * Meeting kinds numbered explicitly from one, so zero matches no member.
 */
namespace Portals.Models
{
    public enum MeetingTypeEnum
    {
        OneToOne = 1,
        GroupMeeting = 2,
        BigMeeting = 3
    }

}
