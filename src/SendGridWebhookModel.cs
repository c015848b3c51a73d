/*
 * Holds one event record posted back by the mail service: recipient, event name, request details,
 * content type, message and event ids, and an integer timestamp.
 */
namespace Portals.Models
{
    public class SendGridWebhookModel
    {
        public string email { get; set; }
        public string @event { get; set; }

        public string ip { get; set; }
        public string sg_content_type { get; set; }
        public string sg_event_id { get; set; }
        public string sg_message_id { get; set; }

        public int timestamp { get; set; }
        public string useragent { get; set; }
    }
}
