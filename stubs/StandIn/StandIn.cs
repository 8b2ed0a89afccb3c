// Stand-in for the session manager API and the notification (mail) service, which can't be had here.
// POST /session keeps a session and answers its new id, GET /session/{id} gives it back; POST /notification takes the SOAP call
// INotificationSenderService.SendNotification and writes each mail as a file into the folder that the setting Outbox names.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIn
{
    public static class StandIn
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.Create(args);
            var outbox = Directory.CreateDirectory(app.Configuration["Outbox"] ?? "outbox").FullName;
            var sessions = new ConcurrentDictionary<string, JsonElement>();

            app.MapPost("/session", (JsonElement session) =>
            {
                var sessionId = Guid.NewGuid().ToString();
                sessions[sessionId] = session;
                return Results.Created("/session/" + sessionId, new { Response = new { SessionId = sessionId } });
            });

            app.MapGet("/session/{sessionId}", (string sessionId) =>
                sessions.TryGetValue(sessionId, out var session) ? Results.Ok(session) : Results.NotFound());

            app.MapPost("/notification", async (HttpRequest request) =>
            {
                var call = (await XDocument.LoadAsync(request.Body, LoadOptions.None, default)).Descendants()
                    .First(e => e.Name.LocalName == "SendNotification");
                string Argument(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

                var file = Path.Combine(outbox, Guid.NewGuid() + ".eml");
                await File.WriteAllTextAsync(file, $"To: {Argument("receiver")}\nBcc: {Argument("bccTo")}\n" +
                    $"Subject: {Argument("subject")}\n\n{Argument("body")}");
                Console.WriteLine($"Mail to {Argument("receiver")}: {Argument("subject")} ({file})");

                return Results.Content("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    $"<SendNotificationResponse xmlns=\"{call.Name.NamespaceName}\"/></s:Body></s:Envelope>", "text/xml; charset=utf-8");
            });

            return app;
        }
    }
}
