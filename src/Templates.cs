/*
 * Builds HTML fragments for notification and wrapup emails as plain concatenated strings. These
 * include table cells, a name-bubble image, subscription status messages and a meeting summary
 * table. Subscription links combine the configured SITE_DOMAIN with an encrypted copy of the
 * recipient address, so the receiving page can identify the user. The two summary overloads
 * produce the same four-row table. One computes rates from raw per-user answers; the other formats
 * figures already stored on a result model. Both count the top two emojis the same way, splitting
 * semicolon-separated feeling answers.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Net;
using System.Net.Mail;
using DAL;
using Models;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using MimeKit;
using DayOfWeek = System.DayOfWeek;

namespace Portals.Models
{
    public class Templates
    {
        public static string TdTemplateGenerator(string content, bool isCenter,string wrongMessage)
        {
            // Centered cells show wrongMessage inside a rounded box.
            if (isCenter)
            {
                 if (content == "myMagic")
                {
                    return "<td align='center'><div class='box box-rad mb-45'>"+ wrongMessage+ "</div></td>";
                }
                else
                 return "<td align='center'><div class='box box-rad mb-45'>"+ wrongMessage+"</div></td>";
            }
            else
            {
                // The value "emoji" switches to a list layout: content is placed inside a ul, so
                // callers pass li items, and the marker cell stays empty.
                if (wrongMessage == "emoji")
                {
                    return "<td><table class='full-width box box-rad' style='border-collapse: collapse; margin-bottom: 45px;  margin-top: 10px;'><tbody><tr><td style='font-size: 8px; padding-left: 30px; width: 8px; padding-right: 10px; padding-top: 23px; vertical-align: top;'></td><td style='padding-top: 15px; padding-bottom: 15px; padding-right: 30px;'><ul style='display: contents;'>" + content + "</ul></td></tr></tbody></table></td>";
                }
              
                // The default layout puts a marker entity in a narrow left cell and the raw
                // content in the right cell.
                return "<td><table class='full-width box' style='border-collapse: collapse; margin-bottom: 45px;  margin-top: 10px;'><tbody><tr><td style='font-size: 8px; padding-left: 30px; width: 8px; padding-right: 10px; padding-top: 23px; vertical-align: top;'>&#11044;</td><td style='padding-top: 15px; padding-bottom: 15px; padding-right: 30px;'>" + content + "</td></tr></tbody></table></td>";
            }
            
           
        }
        /// <summary>
        /// Both branches emit the same image tag; when isShow is false it is kept in the markup but
        /// hidden with display:none.
        /// </summary>
        public static string Like(bool isShow)
        {
            if (isShow)
            {
                return "<img src='https://app-host.example/images/numbers/noNumber.png' alt='name initial' class='img name-bubble-img' width='51' />";
            }
            else
                return "<img style='display:none'; src='https://app-host.example/images/numbers/noNumber.png' alt='name initial' class='img name-bubble-img' width='51' />";

        }
        /// <summary>
        /// Tells the user to send "subscribe" in the subject to the address held in the EMAIL
        /// setting.
        /// </summary>
        public static string UnSubscribeTemplate(MailAddress Address)
        {
            return @"<p>
                    You are Unsubscribed from STRETCH to subscribe again send subscribe in subject  To "+ Configuration.Instance["EMAIL"] +"</p>";
        }
        /// <summary>
        /// The link uses type=2, while UnSubscribNotifications uses type=1 for the same page.
        /// SITE_DOMAIN is prefixed directly, so it must end with a path separator.
        /// </summary>
        public static string UnSubscribeWrapUp(MailAddress Address)
        {
            return @"<p> You are now unsubscribed from STRETCH notifications.  Your data will be kept in case you want to resubscribe.  Click here to  <a href='" + Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id="+Crypto.encrypt(Address.Address)+"&&type=2'>resubscribe</a> </p>";
        }
        public static string UnSubscribNotifications(MailAddress Address)
        {
            return @"<p> You are now unsubscribed from STRETCH notifications.  Your data will be kept in case you want to resubscribe.  Click here to  <a href='" + Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + Crypto.encrypt(Address.Address) + "&&type=1'>resubscribe</a> </p>";
        }

        public static string SubscribNotifications()
        {
            return @"<p> You are subscribed to STRETCH  Notifications </p>";
        }
        /// <summary>
        /// The pref=true link opens the same subscription page for changing preferences.
        /// </summary>
        public static string StretchSubscription(MailAddress Address)
        {
            return @"<p> You are now successfully subscribed to STRETCH to Change your preference please click on this <a href='" + Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + Crypto.encrypt(Address.Address) + "&&pref=true'> Link </a> </p>";
        }
        public static string SubscribeWrapUp()
        {
            return @"<p> You are subscribed to STRETCH  Wrapup and Report </p>";
        }





        public static string RecurringLastOccuranceSummryTable(List<MeetingUser> meetingusers)
        {



            string html = string.Empty;
            // An empty list returns an empty string, which also prevents the divisions below from
            // dividing by zero.
            if (meetingusers.Count == 0)
            {
                return html;
            }
            // The cast to decimal comes before the division so integer division does not truncate.
            // For example, 3 of 4 submitted gives 0.75 * 100 = 75.
            decimal WrapupComplationRate = (decimal)meetingusers.Count(c => c.SubmitDate.HasValue) / meetingusers.Count * 100;
            // Only the exact string "Yes" counts toward this rate and the next one.
            decimal MeetingStartOnTime = (decimal)meetingusers.Count(c => c.IsMeetingStartOnTimeAnswer == "Yes") / meetingusers.Count * 100;
            decimal MeetingIsEffective = (decimal)meetingusers.Count(c => c.EffectiveMeetingAnswer == "Yes") / meetingusers.Count * 100;
            IEnumerable<string> feelingAnswers = meetingusers.Where(c => !string.IsNullOrEmpty(c.MeetingFeelingAnswer)).Select(c => c.MeetingFeelingAnswer);
            // Answers may hold several emojis separated by semicolons, so they are joined and
            // re-split to count each one. For example, "a;b" and "a" give a:2 and b:1, so the
            // result is [a, b]. Ties keep their first-seen order. If there are no answers, the
            // result is one empty string.
            List<string> topEmojis = string.Join(";", feelingAnswers).Split(';').GroupBy(c => c).OrderByDescending(c => c.Count()).Select(c => c.Key).Take(2).ToList();


            html = "<table style='border: 1px solid black;'><tbody>";
            // Math.Round with no mode rounds midpoints to even. For example, 2 of 3 gives 66.666…
            // and shows as 66.7.
            html += string.Format("<tr><td>Wrapup Complation Rate</td><td>{0}%</td></tr>", Math.Round(WrapupComplationRate, 1));
            html += string.Format("<tr><td>On Time </td><td>{0}%</td></tr>", Math.Round(MeetingStartOnTime, 1));
            html += string.Format("<tr><td>Got What They Need</td><td>{0}%</td></tr>", Math.Round(MeetingIsEffective, 1));

            // Emojis come from user answers, so they are HTML-encoded before being inserted.
            html += "<tr><td>Top 2 Emoji</td><td>" + string.Join(",", topEmojis.Select(WebUtility.HtmlEncode)) + "</td></tr>";


            html += "</table>";



            return html;
        }


        public static string RecurringLastOccuranceSummryTable(FinalResultModel model)
        {



            string html = string.Empty;
       
            string WrapupComplationRate =  model.MeetingCompletion.ToString();
            // Decimal.MinusOne marks too few responses. Only real values get a % suffix here,
            // which is why the On Time row format has none.
            string MeetingStartOnTime = model.overallMeetingStartOnTime == Decimal.MinusOne?"Not Enough Response": model.overallMeetingStartOnTime.ToString()+"%";
            string  MeetingIsEffective = model.overallGetTheyNeed.ToString();
            // Top emojis are tallied the same way as in the list overload, over ScoresParticpant.
            IEnumerable<string> feelingAnswers = model.ScoresParticpant.Where(c => !string.IsNullOrEmpty(c.MeetingFeelingAnswer)).Select(c => c.MeetingFeelingAnswer);
            List<string> topEmojis = string.Join(";", feelingAnswers).Split(';').GroupBy(c => c).OrderByDescending(c => c.Count()).Select(c => c.Key).Take(2).ToList();


            html = "<table style='border: 1px solid black;'><tbody>";
            html += string.Format("<tr><td>Wrapup Complation Rate</td><td>{0}%</td></tr>", WrapupComplationRate);
            html += string.Format("<tr><td>On Time </td><td>{0}</td></tr>", MeetingStartOnTime);
            html += string.Format("<tr><td>Got What They Need</td><td>{0}%</td></tr>", MeetingIsEffective);

            html += "<tr><td>Top 2 Emoji</td><td>" + string.Join(",", topEmojis.Select(WebUtility.HtmlEncode)) + "</td></tr>";


            html += "</table>";



            return html;
        }




    }
}
