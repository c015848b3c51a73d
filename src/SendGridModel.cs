/*
 * Builds the request body for one outgoing email: sender, reply-to, subject, recipients and an
 * HTML body. PrepareMe fills per-recipient placeholders in a given template, including unsubscribe
 * and preference links that carry the encrypted lower-cased address. The template type set at
 * construction decides the subject line and whether report filling runs. Report filling needs the
 * result model that only the three-argument constructor supplies. Each PrepareMe call appends to
 * the recipient and content lists, so calling it twice on one instance gives two recipients and
 * two bodies.
 */
using DAL;
using ManagmentLibrary.Repository.Helper;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Portals.Models
{
    public class SendGridModel
    {
        TemplateType _templatetype;
        FinalResultModel _resultModel;
        /// <summary>
        /// Counts feeling categories that had no quoted answers; GetMagicWandByEmoji reads it.
        /// </summary>
        int NoEmoji;

        protected IUnitOfWork<MeetingUser> _unitOfWorkParticpantMeeting;
        protected IUnitOfWork<EMOJIAnswer> _unitOfWorkEMOJIAnswer;

        public SendGridModel()
        {
            personalizations = new List<Personalization>();
            from = new From();
            reply_to = new ReplyTo();
            content = new List<Content>();
            _unitOfWorkParticpantMeeting = new UnitOfWork<MeetingUser>(new global::Models.Entity(ManageData.GetSqlConnectionString("Entity")), "");
            _unitOfWorkEMOJIAnswer = new UnitOfWork<EMOJIAnswer>(new global::Models.Entity(ManageData.GetSqlConnectionString("Entity")), "");
        }
        public SendGridModel(TemplateType templatetype) : this()
        {
            _templatetype = templatetype;
        }
        public SendGridModel(TemplateType templatetype,FinalResultModel resultModel) : this()
        {
            _templatetype = templatetype;
            _resultModel = resultModel;
        }

        public List<Personalization> personalizations { get; set; }
        public From from { get; set; }
        public ReplyTo reply_to { get; set; }
        public string subject { get; set; }
        public List<Content> content { get; set; }

        public string GetMagicWands(string emoji,int meetingid,int ParticipantId)
        {
            // Distinct ids of participants whose feeling answer contains the given word, found by
            // a substring test.
            List<int?> ParticpantIds = _resultModel.emojiAnswers.Where(c => c.Emoji.Contains(emoji)).Select(c=>c.ParticpantId)
                .Distinct().ToList();
            string result = "";
            foreach (int? particpntid in ParticpantIds)
            {
                // Participants with no record for this meeting are skipped.
                MeetingUser meetingUser = _resultModel.AllInMeetingParticpants.Where(c => c.ParticipateId == particpntid && c.MeetingId == meetingid).FirstOrDefault();
                if (meetingUser is null)
                    continue;
                // Only non-blank answers are quoted, HTML-encoded, as list items.
                if (!string.IsNullOrEmpty(meetingUser.MissingMeetingAnswer?.Trim()))
                {
                    result += "<li style=''>\"" + WebUtility.HtmlEncode(meetingUser.MissingMeetingAnswer) + "\"</li>";
                }
            }
            // An empty result adds one to NoEmoji and yields a blank cell instead of a list.
            if (string.IsNullOrEmpty(result) )
            {
                NoEmoji++;
                result = Templates.TdTemplateGenerator(" ", true, "");
            }
               
            else
                result = Templates.TdTemplateGenerator(result,false,"emoji");
            return result;
        }

        public string GetMagicWandByEmoji(string Content,int ParticipantId)
        {
            // Each category's cell is also stored on the shared result model.
            _resultModel.Energized = GetMagicWands("Energized", _resultModel.Meeting.Id, ParticipantId);
            _resultModel.Curious = GetMagicWands("Curious",_resultModel.Meeting.Id, ParticipantId);
            _resultModel.Productive = GetMagicWands("Productive", _resultModel.Meeting.Id, ParticipantId);
            _resultModel.Fine = GetMagicWands("Fine",_resultModel.Meeting.Id, ParticipantId);
            _resultModel.Overwhelmed = GetMagicWands("Overwhelmed",_resultModel.Meeting.Id, ParticipantId);
            _resultModel.Stuck = GetMagicWands("Stuck",_resultModel.Meeting.Id, ParticipantId);
            _resultModel.Disengaged = GetMagicWands("Disengaged",_resultModel.Meeting.Id, ParticipantId);
            // Seven categories are looked up, so on an instance whose counter starts at zero, a
            // count above 6 means every category came back empty and the whole emoji section
            // between the markers is removed. The counter is reset only here.
            if (NoEmoji > 6)
            {
                Content = Content.RemoveRange("[STARTEMOJIS]", "[ENDEMOJIS]");
                NoEmoji = 0;
            }
            else
            {
                // Otherwise only the markers are stripped, and each placeholder gets its
                // category's cell.
                Content = Content.Remove(new string[] { "[STARTEMOJIS]", "[ENDEMOJIS]" });
                Content = Content.Replace("[MAGICWANDENERGIZED]", _resultModel.Energized);
                Content = Content.Replace("[MAGICWANDPRODUCTIVE]", _resultModel.Productive);
                Content = Content.Replace("[MAGICWANDCURIOUS]", _resultModel.Curious);
                Content = Content.Replace("[MAGICWANDFINE]", _resultModel.Fine);
                Content = Content.Replace("[MAGICWANDSTUCK]", _resultModel.Stuck);
                Content = Content.Replace("[MAGICWANDOVERWHELMED]", _resultModel.Overwhelmed);
                Content = Content.Replace("[MAGICWANDDISENGAGED]", _resultModel.Disengaged);
            }
            return Content;
        }
        public string QuickStats(string Content)
        {
            // Recurring meetings keep the quick-stats block and fill it, while other meetings lose
            // the whole block; a null flag throws.
            if (_resultModel.Meeting.RecurringMeeting.Value)
            {
                Content = Content.Remove(new string[] { "[QUICKSTATSSTART]", "[QUICKSTATSEND]" });
                Content = Content.Replace("[ONTIMEQUICKSTATS]", _resultModel.MeetingTimeRecuring);
                Content = Content.Replace("[EMOJIQUICKSTATS]", _resultModel.FeelingRecuringMeeting);
                Content = Content.Replace("[WHATTHEYNEEDED]", _resultModel.WhatTheyNeeded);
            }
            else
            {
                Content = Content.RemoveRange("[QUICKSTATSSTART]", "[QUICKSTATSEND]");
            }
            return Content;
        }
        public SendGridModel PrepareMe(Meeting meetingObject,Participate _Participant,string Content)
        {
            // The lower-cased address is encrypted once and reused in both subscription links.
            string encrypted = Crypto.encrypt(_Participant.Email.ToLower());
            List<To> to = new List<To>();

            Content = Content.Replace("%EMAIL%", _Participant.Email);
            // Matches the form-id placeholder in its URL-encoded form.
            Content = Content.Replace("%5BFORMID%5D", meetingObject.formId);
            Content = Content.Replace("[UNSUBSCRIBE_LINK]", Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + encrypted);
            Content = Content.Replace("[EDIT_PREF_LINK]", Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + encrypted + "&pref=true");

            // Each FinalReportFields call takes only the participant id, so the fields object
            // carries the text from step to step; GetMagicWandByEmoji and QuickStats then work on
            // its last output. This branch needs _resultModel to be set.
            if (_templatetype == TemplateType.finalReport)
            {
                FinalReportFields fields = new FinalReportFields(Content, _resultModel);
                Content = fields.GetSelfReflectionForParticipant(_Participant.Id);
                Content = fields.GetMagicWandForParticipant(_Participant.Id);
                Content = fields.GetDurationForParticipant(_Participant.Id);
                Content = fields.GetMostUseEmojiParticipant(_Participant.Id);
                Content = fields.GetTeamEffectivenessParticipant(_Participant.Id);
                Content = fields.AppendWordcloudImage(_Participant.Id);
                Content = fields.QuickStatsNonRecuring(_Participant.Id);
                Content = fields.recognizeMySelf(_Participant.Id);
                Content = fields.checkOrganizer(_Participant.Id);
                Content = fields.WhoIRecognizedMost(_Participant.Id);
                Content = fields.PutMyLike(_Participant.Id);
                Content = GetMagicWandByEmoji(Content, _Participant.Id);
                Content = QuickStats(Content);
            }
           

            to.Add(new To { email = _Participant.Email, name = _Participant.Name });
            // Gives the date as two-digit month/day/year and the time as 12-hour hh:mm with an
            // AM/PM designator, both in the current culture; StartDate must have a value.
            string date = meetingObject.StartDate.Value.ToString("MM/dd/yy");
            string time = meetingObject.StartDate.Value.ToString("hh:mmtt");
            // Survey mails put the meeting subject, date and time in the subject line; every other
            // type gets a report subject with the date and then the meeting subject.
            subject = _templatetype == TemplateType.survey ? "STRETCH Wrap-Up :  " + meetingObject.Subject + " on " + date + " at " + time : 
                " STRETCH Report :  " + date + " "+ meetingObject.Subject;
            personalizations.Add(new Personalization(to));
            reply_to.email=Configuration.Instance["EMAIL"];
            reply_to.name="STRETCH Meetings";
            from.email = Configuration.Instance["EMAIL"];
            from.name = "STRETCH Meetings";
            content.Add(new Content { type = "text/html", value = Content });
            return this;
        }

        /// <summary>
        /// Variant with a caller-given subject. It fills the subscription links, the meeting date,
        /// the time with its time zone, and the HTML-encoded name, with no template-type handling.
        /// </summary>
        public SendGridModel PrepareMe(string Subject, Participate _Participant, string Content,Meeting meetingObject)
        {
            string encrypted = Crypto.encrypt(_Participant.Email.ToLower());
            List<To> to = new List<To>();

            Content = Content.Replace("[UNSUBSCRIBE_LINK]", Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + encrypted);
            Content = Content.Replace("[EDIT_PREF_LINK]", Configuration.Instance["SITE_DOMAIN"] + "Subscription/Index?id=" + encrypted + "&pref=true");

            Content = Content.Replace("[MEETINGDATE]", meetingObject.StartDate.Value.ToString("MMMM dd, yyyy"));
            // The time-zone text follows the 12-hour time in parentheses.
            Content = Content.Replace("[MEETINGTIME]", meetingObject.StartDate.Value.ToString("hh:mmtt") +" ( "+meetingObject.timeZone+" )");
            Content = Content.Replace("[MEETINGNAME]", WebUtility.HtmlEncode(meetingObject.Subject));
            to.Add(new To { email = _Participant.Email, name = _Participant.Name });
            subject = Subject;
            personalizations.Add(new Personalization(to));
            reply_to.email = Configuration.Instance["EMAIL"];
            reply_to.name = "STRETCH Meetings";
            from.email = Configuration.Instance["EMAIL"];
            from.name = "STRETCH Meetings";
            content.Add(new Content { type = "text/html", value = Content });
            return this;
        }
    }
}
