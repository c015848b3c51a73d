/*
 * Wraps calls to the forms REST API through RestSharp. The calls create a form from JSON, attach a
 * webhook, delete forms, replace a form with a filled expiry template and look up one submitted
 * response. Each method builds its own client from the configured base URL and sends
 * bearer-authorized JSON requests. Only BuildNew and ExtraTypeFormData check the returned status
 * code.
 */
using Microsoft.AspNet.Identity;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

namespace Portals.Models
{
    public class TypeFormAPI
    {
        const string StretchToken = "<TYPEFORM_PERSONAL_TOKEN>";

        public static TypeFormModelResult BuildNew(string Json_Data)
        {
            TypeFormModelResult model = null;

            var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms");
            // These ServicePointManager settings are process-wide, so they affect every later HTTP
            // connection in the application, not just this client.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Authorization", $"Bearer {StretchToken}");
            request.AddParameter("application/json", Json_Data,ParameterType.RequestBody);
            var response = client.Execute(request);
            // Only 201 Created yields a result; any other status returns null, so callers must
            // handle a null model.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                model = JsonConvert.DeserializeObject<TypeFormModelResult>(response.Content);
            }

            return model;
        }
        public static void BuildWebHook(string formId,bool is1_1Meeting)
        {
            // The hook target depends on the meeting kind: one-to-one meetings use
            // 1_TYPEFORM_HOOK_URL, all others use TYPEFORM_HOOK_URL.
            var url = is1_1Meeting? Configuration.Instance["1_TYPEFORM_HOOK_URL"]:Configuration.Instance["TYPEFORM_HOOK_URL"];
            var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms/{formId}/webhooks/WEBHooK");
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.DefaultConnectionLimit = 9999;
            client.Timeout = -1;
            var request = new RestRequest(Method.PUT);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer <TYPEFORM_API_TOKEN>");
            request.AddHeader("Cookie", "__cfduid=<CLOUDFLARE_COOKIE>; device_view=full");
            // The body sets the hook URL and marks the hook enabled.
            var webHookModel = new WebHookBuilderModel()
            {
                url = url,
                enabled = true
            };
            var body = JsonConvert.SerializeObject(webHookModel);
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            // The status code is not checked; only exceptions thrown by Execute are caught and
            // logged.
            try
            {
                client.Execute(request);
            }
            catch (Exception ex)
            {
                ManageData.WriteLog("ERROR : TypeForm WebHook :" + ex.Message);
            }
        }
        public static dynamic GetFormsByWorkspaceId(string wsId)
        {
            // Asks for up to 200 forms of the workspace in one page, and only that page is read.
            var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms?page_size=200&workspace_id={wsId}");
            client.Timeout = -1;
            var request = new RestRequest(Method.GET);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer <TYPEFORM_API_TOKEN>");
            request.AddHeader("Cookie", "__cfduid=<CLOUDFLARE_COOKIE>; device_view=full");
            request.AddParameter("application/json", "", ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            var res = JsonConvert.DeserializeObject<dynamic>(response.Content);
            // Each listed form is deleted by its id before the list is returned, so the returned
            // items describe forms that have just been removed.
            foreach (dynamic item  in res.items)
            {
                TypeFormAPI.DeleteTypeForm(item.id.Value);
            }

            return res.items;
        }
        public static void DeleteTypeForm(string formId)
        {
            var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms/{formId}");
            client.Timeout = -1;
            var request = new RestRequest(Method.DELETE);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "application/json");
            request.AddHeader("Authorization", "Bearer <TYPEFORM_API_TOKEN>");
            request.AddHeader("Cookie", "__cfduid=<CLOUDFLARE_COOKIE>; device_view=full");
            request.AddParameter("application/json", "", ParameterType.RequestBody);
            client.Execute(request);
        }
        public static void ExpireTypeForm(Meeting Meeting)
        {
            
                // The configured template is filled by plain string replacement of the [DATE],
                // [SUBJECT] and [EXPIREDMINUTES] markers.
                var block = Configuration.Instance["EXPIRE_TYPEFORM"];
                // StartDate.Value throws when StartDate is null. The format gives
                // month/day/two-digit year and a 12-hour time, with the AM/PM text taken from the
                // current culture.
                block = block.Replace("[DATE]", Meeting.StartDate.Value.ToString("MM/dd/yy , hh:mm tt"));
                // JavaScriptStringEncode escapes quotes and backslashes in the subject before it
                // is placed into the JSON body.
                block = block.Replace("[SUBJECT]", HttpUtility.JavaScriptStringEncode(Meeting.Subject));
                // The minutes shown come from the meeting type's timeout; MeetingtypeId.Value
                // throws when the id is null.
                var expireminutes = ManageMeetings.MeetingTimeOut((MeetingTypeEnum)Meeting.MeetingtypeId.Value);
                block = block.Replace("[EXPIREDMINUTES]", expireminutes.ToString());
                var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms/{Meeting.formId}");
                client.Timeout = -1;
                var request = new RestRequest(Method.PUT);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Authorization", "Bearer <TYPEFORM_API_TOKEN>");
                request.AddHeader("Cookie", "__cfduid=<CLOUDFLARE_COOKIE>; device_view=full");
                // The filled template is sent as the whole PUT body for the form.
                request.AddParameter("application/json", block, ParameterType.RequestBody);
                client.Execute(request);
        }

        public static dynamic ExtraTypeFormData(string formId,string token)
        {
            // Any exception is logged and turned into a null result.
            try
            {
                var client = new RestClient($"{Configuration.Instance["TYPEFORM_API_URL"]}/forms/{formId}/responses");
                client.Timeout = -1;
                var request = new RestRequest(Method.GET);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "application/json");
                request.AddHeader("Authorization", "Bearer <TYPEFORM_API_TOKEN>");
                request.AddHeader("Cookie", "__cfduid=<CLOUDFLARE_COOKIE>; device_view=full");
                request.AddParameter("application/json", "", ParameterType.RequestBody);
                IRestResponse response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var body = JsonConvert.DeserializeObject<dynamic>(response.Content);
                    // Only the items in this single response are searched. The first one whose
                    // token equals the given token is returned, or null when none matches.
                    var responses = (IEnumerable<dynamic>)body.items;
                    return responses.FirstOrDefault(p => p.token == token);
                }
                
                // A non-200 status also yields null, so callers cannot tell "no match" from
                // "request failed".
                return null;
            }
            catch (Exception ex)
            {
                ManageData.WriteLog(ex.Message);
                return null;
            }
        }

    }
}
