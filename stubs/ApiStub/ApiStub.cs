// ApiStub: a stand-in for the Typeform API and the SendGrid v3 mail/send API, written for this project.
// It serves on a loopback address only the endpoints Portals.Models calls (create, replace, delete and list
// forms, put a form's webhook, list a form's responses; SendGrid mail/send), keeps what it is sent in memory
// and writes forms, webhooks and sent mail into a data folder (each mail as an .html or .txt file a person
// can open: to, from, subject, body). Malformed JSON is refused with 400. One extra endpoint,
// POST /forms/{id}/responses, records a respondent's answer so that the form has responses to list.
// Start: dotnet run --project stubs/ApiStub -- [data folder] [address]
//        (defaults: apistub-data and http://127.0.0.1:5080/); tests call ApiStub.Stub.Start in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace ApiStub
{
    public record Mail(string MessageId, string[] To, string From, string Subject, string Type, string Body);

    public class Stub : IDisposable
    {
        public readonly Dictionary<string, JsonObject> Forms = new Dictionary<string, JsonObject>();
        /// <summary>Keyed "formId/tag".</summary>
        public readonly Dictionary<string, JsonObject> Webhooks = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, List<JsonObject>> Responses = new Dictionary<string, List<JsonObject>>();
        public readonly List<Mail> Mails = new List<Mail>();

        static readonly JsonSerializerOptions Readable = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly HttpListener listener = new HttpListener();
        readonly string prefix, data;

        public static void Main(string[] args)
        {
            using (var stub = Start(args.Length > 0 ? args[0] : "apistub-data", args.Length > 1 ? args[1] : "http://127.0.0.1:5080/"))
            {
                Console.WriteLine($"Typeform + SendGrid stand-in on {stub.prefix}, data in {Path.GetFullPath(stub.data)} (Ctrl+C ends it)");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public static Stub Start(string dataFolder, string prefix = "http://127.0.0.1:5080/")
        {
            var stub = new Stub(dataFolder, prefix);
            stub.listener.Prefixes.Add(prefix);
            stub.listener.Start();
            new Thread(stub.Serve) { IsBackground = true }.Start();
            return stub;
        }

        Stub(string dataFolder, string prefix)
        {
            this.prefix = prefix;
            data = dataFolder;
            foreach (var dir in new[] { "forms", "webhooks", "mails" })
                Directory.CreateDirectory(Path.Combine(data, dir));
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try
                {
                    lock (this)
                        Handle(ctx, ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.Trim('/').Split('/'));
                }
                catch (Exception e)
                {
                    // Malformed JSON, or JSON of the wrong shape, is the client's fault.
                    bool bad = e is JsonException || e is InvalidOperationException;
                    Reply(ctx, bad ? 400 : 500, new JsonObject { ["code"] = bad ? "VALIDATION_ERROR" : "INTERNAL_ERROR", ["description"] = e.Message });
                }
            }
        }

        void Handle(HttpListenerContext ctx, string method, string[] path)
        {
            switch (method, path)
            {
                case ("POST", ["v3", "mail", "send"]):
                    SendMail(ctx);
                    break;
                // No route here reads the Authorization header, so form calls succeed without a
                // token; Typeform answers 401 to a call without a valid personal access token.
                case ("POST", ["forms"]):
                    {
                        var form = Body(ctx);
                        Text(form["title"], "title");
                        string id = Guid.NewGuid().ToString("N").Substring(0, 8);
                        form["id"] = id;
                        form["_links"] = new JsonObject { ["display"] = $"{prefix}to/{id}" };
                        SaveForm(id, form);
                        Reply(ctx, 201, form);
                        break;
                    }
                case ("GET", ["forms"]):
                    {
                        string ws = ctx.Request.QueryString["workspace_id"];
                        // Only page_size is read: the page parameter is ignored and the first page
                        // is always served, while Typeform returns the page that parameter asks
                        // for.
                        int size = int.TryParse(ctx.Request.QueryString["page_size"], out int n) ? n : 10;
                        var all = Forms.Values.Where(f => ws == null || WorkspaceOf(f) == ws).ToList();
                        var items = all.Take(size).Select(f => (JsonNode)new JsonObject
                        {
                            ["id"] = f["id"].DeepClone(),
                            ["title"] = f["title"].DeepClone(),
                            ["_links"] = f["_links"].DeepClone()
                        });
                        Reply(ctx, 200, Page(all.Count, (all.Count + size - 1) / Math.Max(size, 1), items));
                        break;
                    }
                case (_, ["forms", var id, ..]) when !Forms.ContainsKey(id):
                    Reply(ctx, 404, new JsonObject { ["code"] = "FORM_NOT_FOUND", ["description"] = $"form {id} not found" });
                    break;
                case ("PUT", ["forms", var id]):
                    {
                        var form = Body(ctx);
                        Text(form["title"], "title");
                        form["id"] = id;
                        form["_links"] = Forms[id]["_links"].DeepClone();
                        if (form["workspace"] == null && Forms[id]["workspace"] != null)
                            form["workspace"] = Forms[id]["workspace"].DeepClone();
                        SaveForm(id, form);
                        Reply(ctx, 200, form);
                        break;
                    }
                case ("DELETE", ["forms", var id]):
                    Forms.Remove(id);
                    Responses.Remove(id);
                    File.Delete(Path.Combine(data, "forms", id + ".json"));
                    foreach (var key in Webhooks.Keys.Where(k => k.StartsWith(id + "/")).ToList())
                    {
                        Webhooks.Remove(key);
                        File.Delete(Path.Combine(data, "webhooks", key.Replace('/', '-') + ".json"));
                    }
                    Reply(ctx, 204);
                    break;
                case ("PUT", ["forms", var id, "webhooks", var tag]):
                    {
                        var hook = Body(ctx);
                        var webhook = new JsonObject
                        {
                            ["form_id"] = id,
                            ["tag"] = tag,
                            ["url"] = Text(hook["url"], "url"),
                            ["enabled"] = hook["enabled"]?.GetValue<bool>() ?? false
                        };
                        Webhooks[id + "/" + tag] = webhook;
                        File.WriteAllText(Path.Combine(data, "webhooks", $"{id}-{tag}.json"), webhook.ToJsonString(Readable));
                        Reply(ctx, 200, webhook);
                        break;
                    }
                case ("GET", ["forms", var id, "responses"]):
                    {
                        // Every response comes back in one page; page_size, since, until and the
                        // other filters Typeform applies on this endpoint are ignored here.
                        var items = Responses.GetValueOrDefault(id, new List<JsonObject>());
                        Reply(ctx, 200, Page(items.Count, 1, items.Select(r => r.DeepClone())));
                        break;
                    }
                case ("POST", ["forms", var id, "responses"]):
                    {
                        // A respondent's answer ({"hidden": {...}, "answers": [...]}), stamped as Typeform would.
                        var answer = Body(ctx);
                        answer["token"] = Guid.NewGuid().ToString("N");
                        string now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                        answer["landed_at"] = now;
                        answer["submitted_at"] = now;
                        answer["metadata"] = new JsonObject
                        {
                            ["user_agent"] = ctx.Request.UserAgent,
                            ["network_id"] = Convert.ToHexString(BitConverter.GetBytes(ctx.Request.RemoteEndPoint.Address.ToString().GetHashCode())).ToLower()
                        };
                        if (!Responses.ContainsKey(id))
                            Responses[id] = new List<JsonObject>();
                        Responses[id].Add(answer);
                        Reply(ctx, 201, answer.DeepClone());
                        break;
                    }
                default:
                    Reply(ctx, 404, new JsonObject { ["code"] = "NOT_FOUND", ["description"] = $"{method} /{string.Join("/", path)} is not served" });
                    break;
            }
        }

        void SendMail(HttpListenerContext ctx)
        {
            string auth = ctx.Request.Headers["Authorization"];
            // Any non-empty token after "Bearer " passes, whereas SendGrid answers 401 to a key it
            // does not know.
            if (auth == null || !auth.StartsWith("Bearer ") || auth.Trim().Length <= "Bearer".Length)
            {
                Reply(ctx, 401, new JsonObject { ["errors"] = new JsonArray(new JsonObject { ["message"] = "authorization required" }) });
                return;
            }
            var mail = Body(ctx);
            // Only the to addresses are read: cc and bcc in a personalization are dropped, though
            // SendGrid delivers to them too.
            var to = (mail["personalizations"] as JsonArray ?? throw new JsonException("personalizations is required"))
                .SelectMany(p => p?["to"] as JsonArray ?? throw new JsonException("personalizations.to is required"))
                .Select(t => t?["name"] is JsonValue name ? $"{name} <{Text(t["email"], "to.email")}>" : Text(t?["email"], "to.email")).ToArray();
            if (to.Length == 0)
                throw new JsonException("personalizations.to is required");
            // Only the first content entry is kept; SendGrid sends every entry, such as a
            // text/plain part together with a text/html one.
            var content = (mail["content"] as JsonArray)?.FirstOrDefault() ?? throw new JsonException("content is required");
            string from = Text(mail["from"]?["email"], "from.email"), subject = Text(mail["subject"], "subject");
            string type = Text(content["type"], "content.type"), body = Text(content["value"], "content.value");
            var sent = new Mail(Guid.NewGuid().ToString("N"), to, from, subject, type, body);
            Mails.Add(sent);
            string file = Path.Combine(data, "mails", $"{DateTime.Now:yyyyMMdd-HHmmss}-{sent.MessageId}");
            if (type == "text/html")
                File.WriteAllText(file + ".html", $"<p>To: {WebUtility.HtmlEncode(string.Join(", ", to))}<br>From: {WebUtility.HtmlEncode(from)}<br>Subject: {WebUtility.HtmlEncode(subject)}</p><hr>\n{body}");
            else
                File.WriteAllText(file + ".txt", $"To: {string.Join(", ", to)}\nFrom: {from}\nSubject: {subject}\n\n{body}");
            ctx.Response.Headers["X-Message-Id"] = sent.MessageId;
            Reply(ctx, 202);
        }

        void SaveForm(string id, JsonObject form)
        {
            Forms[id] = form;
            File.WriteAllText(Path.Combine(data, "forms", id + ".json"), form.ToJsonString(Readable));
        }

        static string WorkspaceOf(JsonObject form)
        {
            return (form["workspace"]?["href"] as JsonValue)?.GetValue<string>().TrimEnd('/').Split('/').Last();
        }

        static JsonObject Page(int total, int pages, IEnumerable<JsonNode> items)
        {
            return new JsonObject { ["total_items"] = total, ["page_count"] = pages, ["items"] = new JsonArray(items.ToArray()) };
        }

        static string Text(JsonNode node, string name)
        {
            return node is JsonValue value && value.TryGetValue(out string text) && text != "" ? text : throw new JsonException(name + " is required");
        }

        static JsonObject Body(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                return JsonNode.Parse(reader.ReadToEnd()) as JsonObject ?? throw new JsonException("a JSON object is required");
        }

        static void Reply(HttpListenerContext ctx, int status, JsonNode body = null)
        {
            ctx.Response.StatusCode = status;
            if (body != null)
            {
                ctx.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            ctx.Response.Close();
        }
    }
}
