/*
 * Reads unseen mail over IMAP and turns each message that carries a text/calendar part into an
 * Invitation. Receive logs in with the configured account and walks the inbox and a folder named
 * "Deleted Items". For each calendar message it extracts the mail fields and the first calendar
 * event, integrates by provider, handles single-occurrence cancellations or updates, and reads
 * recurrence details. Check then passes each collected invitation to ManageData.SaveInvitation.
 * Errors are logged rather than thrown, so a failed connection yields whatever invitations were
 * gathered before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MimeKit;

namespace Portals.Models
{
    public class ManageMail
    {
        /// <summary>
        /// The same account address is used to log in and to construct each Invitation.
        /// </summary>
        readonly string SYSMAIL;
        readonly string PASS;

        public ManageMail()
        {
            SYSMAIL = Configuration.Instance["EMAIL"];
            PASS = Configuration.Instance["EMAIL_PASSWORD"];
        }
        public void Check()
        {
            foreach (var item in Receive())
            {
                ManageData manageData = new ManageData();
                // The second argument is the invitation's EmailReception count plus one, so an
                // invitation with 2 receptions is saved with 3.
                manageData.SaveInvitation(item, item.EmailReception.Count+1);
            }
        }

        public List<Invitation> Receive()
        {
            List<Invitation> invitations = new List<Invitation>();
            try
            {
                using (var client = new MailKit.Net.Imap.ImapClient())
                {
                    // The port is parsed from configuration, and a non-numeric value throws into
                    // the outer catch, giving an empty list. SslOnConnect starts TLS as soon as
                    // the connection opens.
                    client.Connect(Configuration.Instance["IMAP_HOST"], int.Parse(Configuration.Instance["IMAP_PORT"]), MailKit.Security.SecureSocketOptions.SslOnConnect);

                    client.Authenticate(SYSMAIL, PASS);

                    var folders = new List<IMailFolder>() { client.Inbox};
                    folders.Add(client.GetFolder("Deleted Items"));
                    foreach (var folder in folders)
                    {
                        // Read-write access is needed because processed messages are flagged Seen
                        // below.
                        folder.Open(FolderAccess.ReadWrite);
                        // Only unseen UIDs are fetched, so a message flagged Seen on an earlier
                        // run is not read again.
                        foreach (var unreadMessageUID in folder.Search(MailKit.Search.SearchQuery.NotSeen))
                        {
                            var message = folder.GetMessage(unreadMessageUID);

                            // Messages without a calendar part become no invitation but are still
                            // flagged Seen further down.
                            if (message.BodyParts.Any(c => c.ContentType.MimeType == "text/calendar"))
                            {
                                try
                                {
                                    
                                    Invitation invitation =new Invitation(SYSMAIL);
                                    invitation.ExtractMailMessage(message);
                                    //get Event 
                                    var ev = GetEvent(message);
                                    invitation.ExtractEvent(ev);
                                    invitation.FolderName = folder.Name;


                                    // Provider checks run in order: a case-sensitive "Google
                                    // Calendar" match first, then a case-insensitive "microsoft"
                                    // match, otherwise Other. Only the Google branch copies the
                                    // mail subject.
                                    if (!string.IsNullOrEmpty(invitation.Provider) && invitation.Provider.Contains("Google Calendar"))
                                    {
                                        invitation.SubjectText=message.Subject;
                                        invitation.Integrate(ev, IntegrationType.Google);
                                    }
                                    else if(!string.IsNullOrEmpty(invitation.Provider) && invitation.Provider.ToLower().Contains("microsoft"))
                                    {
                                        invitation.Integrate(ev, IntegrationType.Microsoft);
                                    }
                                    else
                                    {
                                        invitation.Integrate(ev,IntegrationType.Other);
                                    }


                                    // A RecurrenceId means the event is one occurrence of a
                                    // series. A cancelled occurrence is removed, and any other
                                    // status marks the occurrence as updated.
                                    if (ev.RecurrenceId != null && ev.Status == "CANCELLED")
                                    {
                                        invitation.CancelOccurance(ev);
                                    }
                                    else
                                    {
                                        //no cancelation
                                        if (ev.RecurrenceId != null && ev.Status != "CANCELLED")
                                        {
                                            invitation.IsOccuranceUpdated = true;
                                        }

                                    }
                                    if (invitation.IsRecurring)
                                    {
                                        invitation.ExtractRecurringMeeting(ev);
                                    }

                                    invitations.Add(invitation);
                                }
                                catch (Exception ex)
                                {
                                    // A failure while extracting drops this message from the
                                    // result, logs it and flags it Seen so it is skipped on later
                                    // runs.
                                    ManageData.WriteLog("Issue" + ex.Message);
                                    folder.SetFlags(unreadMessageUID, MessageFlags.Seen, true);
                                }

                            }
                            // Every message that reaches this point is flagged Seen, whether or
                            // not it had a calendar part.
                            folder.SetFlags(unreadMessageUID, MessageFlags.Seen, true);
                        }
                    }
                    
                    
                }

            }
            catch(Exception ex)
            {
                ManageData.WriteLog("ERROR : " + ex.Message);
                
            }
            return invitations;
        }

        /// <summary>
        /// Takes the text of the first text/calendar part, parses it as iCalendar and returns its
        /// first event, or null when the calendar holds no events.
        /// </summary>
        Ical.Net.CalendarComponents.CalendarEvent GetEvent(MimeKit.MimeMessage message)
        {
            var text = (message.BodyParts.FirstOrDefault(c => c.ContentType.MimeType == "text/calendar") as TextPart).Text;

            return Ical.Net.Calendar.Load(text).Events.FirstOrDefault();
        }

    }
}
