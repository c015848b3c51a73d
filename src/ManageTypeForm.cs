/*
 * Creates a post-meeting survey form for each ended meeting that lacks one, then emails the
 * participants a link to it. Check goes through the ended meetings and closes those with no
 * participants. For the rest it calls BuildForm, which fills the configured form JSON with the
 * meeting title and one choice per participant, creates the form through TypeFormAPI, stores the
 * form id and display link on the meeting, and registers a webhook. BuildTemplate then fills the
 * configured HTML template and sends one message per eligible participant, recording each send
 * result. ReSend repeats the sending for a meeting that already has a form.
 */
using ManagmentLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Models;
using DAL;
using System.Data.Entity;
using ManagmentLibrary.Repository.Helper;

namespace Portals.Models
{
    public class ManageTypeForm:ManageMeetings,IManageTypeForm
    {
        const string TOKEN = "YOUR_TYPEFORM_TOKEN";
        
        private String MY_SYS_MAIL;
        public ManageTypeForm():base()
        {
            MY_SYS_MAIL = Configuration.Instance["EMAIL"];
        }

        /// <summary>
        /// Removes text from the first Start marker through the end of the first End marker.
        /// Example: "abXcdYef" with X and Y gives startIndex 2 and length 5-2=3, so 3+1 characters
        /// go and "abef" is left.
        /// </summary>
        private string DeleteStringRange(string content, string Start, string End)
        {
            int startIndex = content.IndexOf(Start);
            int length = content.IndexOf(End) - startIndex;
            return content.Remove(startIndex, length + End.Length);
        }

        string GetChoices(List<Participate> participates)
        { 
            // Each participant becomes one choice labelled with its name and given a new random
            // ref, so the refs differ on every call.
            return JsonConvert.SerializeObject( participates.Select(c => new Choice { label = c.Name, @ref=Guid.NewGuid().ToString() }).
                ToList());
        }

        /// <summary>
        /// Check any meeting which ended and doesn't has a surveys
        /// </summary>
        public void Check()
        {
            // With a threshold of zero, a meeting with no participants is closed and any other
            // meeting is considered for a form.
            int NoOfPartipants = 0;
            foreach (var meetingObject in GetEndedMeetingWithoutServay())
            {
                try
                {
                    List<Participate> _Participants = _unitOfWorkParticpantMeeting.DoWork.
                   List(c => c.MeetingId == meetingObject.Id).Select(c => c.Participate).ToList();

                    if (_Participants.Count <= NoOfPartipants)
                    {
                        CloseMeeting(meetingObject.Id);
                    }
                    // BuildForm runs only when formId is null, and mail goes out only when it
                    // returns a result; BuildForm may itself close the meeting and return null.
                    if (_Participants.Count > NoOfPartipants && meetingObject.formId == null && BuildForm(meetingObject.Id) != null)
                    {
                        BuildTemplate(meetingObject, _Participants);
                    }
                }
                catch(Exception ex)
                {
                    // Errors are logged per meeting, so one failing meeting does not stop the
                    // others.
                    ManageData.WriteLog("Error in survey Check of meeting " + meetingObject.Id + " : " + ex.Message);
                }
            }
        }

        void BuildTemplate( Meeting _meetingObject,IEnumerable<Participate> _Participants,string IndividualParticpant="")
        {
            // Tags are filled once for all recipients; per-recipient placeholders are filled later
            // in PrepareMe.
            string bodyContent = Configuration.Instance["SURVEY_HTML_TEMPLATE"];

            Dictionary<string, string> dicTags = GetTags(_meetingObject, _Participants.Count());
            bodyContent = bodyContent.ParseTags(dicTags);
            // When an email is given, only the participant with that address, compared
            // case-insensitively, is kept.
            _Participants = string.IsNullOrEmpty(IndividualParticpant) ? _Participants : _Participants.Where(c => c.Email.ToLower() == IndividualParticpant.ToLower());

            // Only participants that pass IsValid and have WrapUpNotify set are mailed, and each
            // gets its own model, so recipients never pile up in one message.
            foreach (Participate _Participant in _Participants.Where(c=>c.IsValid() && c.WrapUpNotify))
            {
                SendGridModel model = new SendGridModel(TemplateType.survey);
                model.PrepareMe(_meetingObject, _Participant, bodyContent);
                string sendingResult = SendGridAPI.SendEmailBySendGrid(model);

                // The send result is stored against this participant and meeting.
                UpdateSGWrapUpMessageIdToUser(_Participant.Id, _meetingObject.Id, sendingResult);
            }
        }


        /// <summary>
        /// Sends without checking for a form. When isIndividual is set, only the first
        /// participant's email is used as the filter; any exception gives false.
        /// </summary>
        public bool ReSend(IEnumerable<MeetingUser> MeetingParticpants, Meeting meetingObject,bool isIndividual)
        {
            try
            {
                IEnumerable<Participate> participates = MeetingParticpants.Select(c => c.Participate);
                string email = isIndividual ? participates.FirstOrDefault().Email : "";
                BuildTemplate(meetingObject, participates,email);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool ReSend(int id,bool isIndividual)
        {
            try
            {
                // Filters on the record's own Id, not on the meeting id; an empty result makes
                // FirstOrDefault null, and the exception is caught below and gives false.
                IEnumerable<MeetingUser> MeetingParticpants = _unitOfWorkParticpantMeeting.DoWork.List(c => c.Id == id);
                Meeting meetingObject = _unitOfWork.DoWork.Find(MeetingParticpants.FirstOrDefault().MeetingId);
                // Resending is refused while the meeting has no form.
                if (!string.IsNullOrEmpty(meetingObject.formId))
                {
                    IEnumerable<Participate> participates = MeetingParticpants.Select(c => c.Participate);
                    string email = isIndividual ? participates.FirstOrDefault().Email : "";
                    BuildTemplate(meetingObject, participates,email);
                    return true;
                }else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        TypeFormModelResult BuildForm(int id)
        {
            Meeting meetingObject = _unitOfWork.DoWork.Find(id);
            // Meetings flagged as having few participants use a separate form template; a null
            // flag throws here.
            string Json=meetingObject.isFewParticpants.Value? Configuration.Instance["1_TYPEFORM_JSON"]: Configuration.Instance["TYPEFORM_JSON"];
            List<Participate> _Participants = _unitOfWorkParticpantMeeting.DoWork.
               List(c => c.MeetingId == meetingObject.Id).Select(c => c.Participate).ToList();
            // The system mailbox is taken out of the choices; when it is absent, Remove gets null
            // and leaves the list unchanged.
            _Participants.Remove(_Participants.Find(c => c.Email == "meetings@mail.example"));
            if (_Participants.Count <= 0)
            {
                CloseMeeting(id);
                return null;
            }
            
            string choices=GetChoices(_Participants);

            Json = Json.Replace("<CHOICES>" , choices);
            // The subject is escaped for a JavaScript string literal because it lands inside JSON;
            // an empty subject falls back to "Meeting".
            Json = Json.Replace("<TITLE>", string.IsNullOrEmpty(meetingObject.Subject)? "Meeting" : HttpUtility.JavaScriptStringEncode(meetingObject.Subject));

            if (meetingObject.isFewParticpants.Value)
            {
                Json = Json.Replace("<MeetingInfo>", "It's time to wrap-up  the " + HttpUtility.JavaScriptStringEncode(meetingObject.Subject) + ".");
            }
            else
            {
                Json = Json.Replace("<MeetingInfo>", "It's time to wrap-up  the " + HttpUtility.JavaScriptStringEncode(meetingObject.Subject) + ".");
                // Above 12 participants, the per-participant question block and its logic block
                // are cut out; otherwise only the marker strings are stripped and both blocks
                // stay.
                if (_Participants.Count > 12)
                {
                    Json = DeleteStringRange(Json, "[PARTICPANTQUESTIONSTART]", "[PARTICPANTQUESTIONEND]");
                    Json = DeleteStringRange(Json, "[LOGICSTART]", "[LOGICEND]");
                }
                else
                {
                    Json=Json.Remove(new string[] { "[PARTICPANTQUESTIONSTART]", "[PARTICPANTQUESTIONEND]", "[LOGICSTART]", "[LOGICEND]" });
                }
            }
            var result=TypeFormAPI.BuildNew(Json);
            // Only a result with an id is stored, and the webhook is registered after the meeting
            // has been saved.
            if (result.IsNotNull()&&!string.IsNullOrEmpty(result.id))
            {
                meetingObject.SurvayLink = result._links.display;
                meetingObject.formId = result.id;
                _unitOfWork.DoWork.Edit(meetingObject);
                _unitOfWork.SaveResult();
                TypeFormAPI.BuildWebHook(result.id, meetingObject.isFewParticpants??false);
            }
            // A non-null result without an id still counts as success in Check, which then sends
            // mail.
            return result;
        }

    } 
}
