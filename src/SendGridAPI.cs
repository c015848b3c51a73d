using Newtonsoft.Json;
using RestSharp;
using System;
using System.Linq;

namespace Portals.Models
{
    /// <summary>
    /// Sends mail through the SendGrid v3 mail/send API (address and key from the settings).
    /// </summary>
    public class SendGridAPI
    {
        /// <summary>
        /// Returns the X-Message-Id SendGrid answers with, or null when it answers without one.
        /// </summary>
        public static string SendEmailBySendGrid(SendGridModel model)
        {
            return Send(model);
        }

        public static void SendIndividualMessage(string subject, string message, MailAddress to)
        {
            Send(new
            {
                personalizations = new[] { new { to = new[] { new { email = to.Address, name = to.Name } } } },
                from = new { email = Configuration.Instance["EMAIL"], name = "STRETCH Meetings" },
                subject,
                content = new[] { new { type = "text/plain", value = message } }
            });
        }

        static string Send(object mail)
        {
            var client = new RestClient($"{Configuration.Instance["SENDGRID_API_URL"]}/v3/mail/send");
            client.Timeout = -1;
            var request = new RestRequest(Method.POST);
            request.AddHeader("Authorization", $"Bearer {Configuration.Instance["SENDGRID_API_KEY"]}");
            var body = JsonConvert.SerializeObject(mail, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);
            // A send that never reached SendGrid throws, so no message id is stored for it.
            if (response.ErrorException != null)
                throw response.ErrorException;
            return response.Headers.FirstOrDefault(h => string.Equals(h.Name, "X-Message-Id", StringComparison.OrdinalIgnoreCase))?.Value?.ToString();
        }
    }
}
