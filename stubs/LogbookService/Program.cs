// Stand-in for the logbook web service that the client in TelbeTra.WebService calls, written
// from the client's calls: the paths under api/, the fields RestSharp sends (query string for GET
// and DELETE, form fields for POST and PUT, multipart for the picture) and the replies the
// client reads. State is kept in memory; each handled request prints one line to stdout.
// Run: dotnet run --project stubs/LogbookService -- --urls http://127.0.0.1:5080 [--latency <ms>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LogbookService;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

const string KeyPrefix = "BLWS key=";

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
// PascalCase names as the client's models have them; enums stay numbers.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var book = Logbook.Load(Path.Combine(AppContext.BaseDirectory, "logbook-data.json"));
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine(
    $"LogbookService listening on {string.Join(", ", app.Urls)}: {book.EventTypes.Count} event types, {book.Accounts.Count} account(s)"));

// The client starts each request before its caller attaches the callbacks, so an answer that
// comes back at once, as a local server's can, may arrive before them and be lost. The real
// service answers across a network; every answer is held back --latency ms (200 unless given).
var latency = app.Configuration.GetValue("latency", 200);
if (latency > 0)
    app.Use(async (context, next) =>
    {
        await Task.Delay(latency);
        await next(context);
    });

var api = app.MapGroup("/api");

api.MapPost("/Register", async (HttpRequest rq) =>
{
    var form = await ReadForm(rq);
    if (form == null)
        return NotAForm("POST Register");
    var missing = new[] { "FirstName", "LastName", "Email", "Password", "DeviceId" }
        .FirstOrDefault(name => string.IsNullOrWhiteSpace(form[name]));
    if (missing != null)
        return Refuse("POST Register", 400, missing + " is required", missing);
    var email = ((string)form["Email"]).Trim();
    var at = email.IndexOf('@');
    if (at < 1 || at == email.Length - 1 || email.Contains(' '))
        return Refuse("POST Register", 400, "Email is not a valid e-mail address", "Email", $"not an e-mail: '{email}'");
    lock (book)
    {
        if (book.FindAccount(email) != null)
            return Refuse("POST Register", 400, "Email is already registered", "Email", "already registered: " + email);
        var account = new Account { FirstName = form["FirstName"], LastName = form["LastName"], Email = email, Password = form["Password"] };
        book.Accounts.Add(account);
        var key = book.IssueKey(account);
        Console.WriteLine($"POST Register {email} ({account.FirstName} {account.LastName}, device {form["DeviceId"]}) registered, key {key}");
        return Results.Json(new { ActivationKey = key });
    }
});

api.MapPost("/Activate", async (HttpRequest rq) =>
{
    var form = await ReadForm(rq);
    if (form == null)
        return NotAForm("POST Activate");
    var missing = new[] { "Username", "Password", "DeviceId" }.FirstOrDefault(name => string.IsNullOrEmpty(form[name]));
    if (missing != null)
        return Refuse("POST Activate", 400, missing + " is required", missing);
    string email = form["Username"];
    lock (book)
    {
        var account = book.FindAccount(email);
        if (account == null || account.Password != form["Password"])
            return Refuse("POST Activate", 401, "Wrong e-mail address or password", null,
                (account == null ? "no account for " : "wrong password for ") + email);
        var key = book.IssueKey(account);
        Console.WriteLine($"POST Activate {account.Email} (device {form["DeviceId"]}) logged in, key {key}");
        return Results.Json(new { ActivationKey = key });
    }
});

// Everything else needs a key that Register or Activate issued.
var keyed = api.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    var rq = context.HttpContext.Request;
    var header = rq.Headers.Authorization.ToString();
    string email = null;
    if (header.StartsWith(KeyPrefix, StringComparison.Ordinal))
        lock (book)
            book.Keys.TryGetValue(header.Substring(KeyPrefix.Length), out email);
    if (email == null)
        return Refuse($"{rq.Method} {rq.Path.Value.Substring("/api/".Length)}", 401, "A valid activation key is required", null,
            header.Length == 0 ? "no Authorization header" : $"unknown key in '{header}'");
    context.HttpContext.Items["email"] = email;
    return await next(context);
});

keyed.MapGet("/EventType", (HttpRequest rq) =>
{
    string flag = rq.Query["includeM2M"];
    var include = false;
    if (flag != null && !bool.TryParse(flag, out include))
        return Refuse("GET EventType", 400, "includeM2M must be true or false", "includeM2M", $"includeM2M '{flag}' is neither true nor false");
    var types = book.EventTypes.Where(t => include || t.EventCategory != TelbeTra.WebService.EventCategoryType.M2M).ToList();
    Console.WriteLine($"GET EventType includeM2M={flag}: {types.Count} event types sent");
    return Results.Json(types);
});

keyed.MapPost("/Event", (HttpRequest rq) => SaveEvent(rq, null));
keyed.MapPut("/Event/{key:long}", (HttpRequest rq, long key) => SaveEvent(rq, key));

keyed.MapDelete("/Event/{key:long}", (HttpContext ctx, long key) =>
{
    lock (book)
    {
        if (!book.Events.TryGetValue(key, out var evt) || evt.Owner != Owner(ctx))
            return Refuse($"DELETE Event {key}", 404, "No event with key " + key, "EventKey", "no such event");
        book.Events.Remove(key);
        Console.WriteLine($"DELETE Event {key} '{evt.EventTypeId}' deleted");
        return Results.Json(true);
    }
});

keyed.MapPost("/Picture", async (HttpContext ctx) =>
{
    var form = await ReadForm(ctx.Request);
    if (form == null)
        return NotAForm("POST Picture");
    var file = form.Files["Picture"];
    if (file == null || file.Length == 0)
        return Refuse("POST Picture", 400, "Picture file is required", "Picture", "no file in field Picture");
    string lat = form["Latitude"], lng = form["Longitude"], time = form["Timestamp"];
    var bad = BadPlace(lat, lng, time);
    if (bad != null)
        return Refuse("POST Picture", 400, bad + " is missing or not valid", bad, $"{bad} '{form[bad]}' not valid");
    using var bytes = new MemoryStream();
    await file.CopyToAsync(bytes);
    var id = Guid.NewGuid();
    lock (book)
        book.Pictures[id] = new PictureRecord(Owner(ctx), bytes.ToArray(), lat, lng, time);
    Console.WriteLine($"POST Picture {id} {bytes.Length} bytes ({file.ContentType}) {lat},{lng} at {time} stored");
    return Results.Json(new { PictureId = id });
});

keyed.MapDelete("/Picture/{id:guid}", (HttpContext ctx, Guid id) =>
{
    lock (book)
    {
        if (!book.Pictures.TryGetValue(id, out var picture) || picture.Owner != Owner(ctx))
            return Refuse($"DELETE Picture {id}", 404, "No picture with id " + id, "PictureId", "no such picture");
        book.Pictures.Remove(id);
        Console.WriteLine($"DELETE Picture {id} deleted");
        return Results.Json(true);
    }
});

// positions "lat,lng|lat,lng..." and times "t|t..." are paired by index.
keyed.MapPost("/Positions", async (HttpContext ctx) =>
{
    var form = await ReadForm(ctx.Request);
    if (form == null)
        return NotAForm("POST Positions");
    string positions = form["positions"];
    if (positions == null)
        return Refuse("POST Positions", 400, "positions is required", "positions");
    var entries = positions.Length == 0 ? new string[0] : positions.Split('|');
    var times = ((string)form["times"] ?? "").Split('|');
    var fixes = new List<Fix>();
    var failed = new List<string>();
    for (var i = 0; i < entries.Length; i++)
    {
        var latLng = entries[i].Split(',');
        var lat = latLng.Length == 2 ? Logbook.Coordinate(latLng[0], 90) : null;
        var lng = latLng.Length == 2 ? Logbook.Coordinate(latLng[1], 180) : null;
        var time = i < times.Length ? Logbook.Time(times[i]) : null;
        if (lat != null && lng != null && time != null)
            fixes.Add(new Fix(Owner(ctx), lat.Value, lng.Value, time.Value));
        else
            failed.Add($"'{entries[i]}' at '{(i < times.Length ? times[i] : "")}'");
    }
    lock (book)
        book.Positions.AddRange(fixes);
    Console.WriteLine($"POST Positions {fixes.Count} stored, {failed.Count} failed" + (failed.Count > 0 ? ": " + string.Join(", ", failed) : ""));
    return Results.Json(new { FailEntries = failed.Count });
});

keyed.MapGet("/YachtProperties", (HttpContext ctx) =>
{
    TelbeTra.WebService.YachtPropertiesGetResponseModel yacht;
    lock (book)
        yacht = book.FindAccount(Owner(ctx)).Yacht;
    Console.WriteLine($"GET YachtProperties {Owner(ctx)}: '{yacht.YachtName}' sent");
    return Results.Json(yacht);
});

app.MapFallback((HttpRequest rq) => Refuse($"{rq.Method} {rq.Path}", 404, "No such endpoint"));

app.Run();

// POST Event stores a new event; PUT Event/{key} replaces the fields of the caller's event.
async Task<IResult> SaveEvent(HttpRequest rq, long? key)
{
    var request = key == null ? "POST Event" : $"PUT Event {key}";
    var form = await ReadForm(rq);
    if (form == null)
        return NotAForm(request);
    string typeId = form["EventTypeId"], lat = form["Latitude"], lng = form["Longitude"], time = form["Timestamp"], value = form["Value"];
    var type = book.EventTypes.Find(t => t.EventTypeId == typeId);
    if (type == null)
        return Refuse(request, 400, "Unknown event type", "EventTypeId", $"unknown event type '{typeId}'");
    var bad = BadPlace(lat, lng, time);
    if (bad != null)
        return Refuse(request, 400, bad + " is missing or not valid", bad, $"{bad} '{form[bad]}' not valid");
    lock (book)
    {
        EventRecord evt;
        if (key == null)
            book.Events[++book.LastEventKey] = evt = new EventRecord { EventKey = book.LastEventKey, Owner = Owner(rq.HttpContext) };
        else if (!book.Events.TryGetValue(key.Value, out evt) || evt.Owner != Owner(rq.HttpContext))
            return Refuse(request, 404, "No event with key " + key, "EventKey", "no such event");
        evt.EventTypeId = typeId;
        evt.Latitude = lat;
        evt.Longitude = lng;
        evt.Timestamp = time;
        evt.Value = value;
        Console.WriteLine($"{rq.Method} Event {evt.EventKey} '{typeId}' {lat},{lng} at {time} value '{value}' {(key == null ? "stored" : "updated")}");
        return Results.Json(evt);
    }
}

// The first of Latitude, Longitude, Timestamp that is missing or unreadable, else null.
static string BadPlace(string lat, string lng, string time) =>
    Logbook.Coordinate(lat, 90) == null ? "Latitude"
    : Logbook.Coordinate(lng, 180) == null ? "Longitude"
    : Logbook.Time(time) == null ? "Timestamp"
    : null;

static string Owner(HttpContext ctx) => (string)ctx.Items["email"];

static async Task<IFormCollection> ReadForm(HttpRequest rq) => rq.HasFormContentType ? await rq.ReadFormAsync() : null;

static IResult NotAForm(string request) => Refuse(request, 400, "Expected form fields", null, "no form fields");

// A refusal: one printed line, and the client's ErrorMessage shape with a 4xx status.
static IResult Refuse(string request, int status, string message, string field = null, string detail = null)
{
    Console.WriteLine($"{request} refused: {detail ?? message}" + (field != null ? $" ({field})" : ""));
    return Results.Json(new { Message = message, FieldName = field, ErrorCode = status }, statusCode: status);
}
