// Stand-in for the web service the app and its web clients share sessions through: the state hub
// (SignalR, api/states/hub), the sessions' state and menus over REST, the API version and the
// update downloads, read from the folder StateServer:DownloadsFolder names. Sessions live in memory.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using StateServer;
using Zenvolin.VRC.OSCLink.Shared;
using Zenvolin.VRC.OSCLink.Unity;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddProblemDetails();
builder.Services.AddSingleton<Sessions>();
builder.Services.AddSingleton<StateHub.Notifier>();
var app = builder.Build();

// The session link the app copies opens the web clients' page: here the app's Connect page, and the
// browser keeps the link's #<session id> across the redirect.
app.MapGet("/", () => Results.Redirect(app.Configuration["StateServer:ClientPage"] ?? "http://127.0.0.1:5190/"));
app.MapHub<StateHub>("/api/states/hub", options => options.AllowStatefulReconnects = true);

app.MapGet("/api/states/{id}", (string id, Sessions sessions)
    => sessions.Find(id) is { } session ? Results.Ok(session.State) : NotFound(id));

app.MapPut("/api/states/{id}", async (string id, StateUpdateModel update, Sessions sessions, StateHub.Notifier hub) =>
{
    if (sessions.Find(id) is not { } session)
        return NotFound(id);
    session.State = update.State;
    session.AvatarId = update.AvatarId;
    session.HasMenu = update.HasMenu;
    await hub.Group(session, exceptOwner: true).OnStateUpdated(false);
    return Results.Ok();
});

app.MapGet("/api/states/{id}/menu", (string id, Sessions sessions)
    => sessions.Find(id) is { } session ? session.Menu is { } menu ? Results.Ok(menu) : Results.NoContent() : NotFound(id));

app.MapPut("/api/states/{id}/menu", async (string id, MenuDescriptor menu, Sessions sessions, StateHub.Notifier hub) =>
{
    if (sessions.Find(id) is not { } session)
        return NotFound(id);
    session.Menu = menu;
    await hub.Group(session, exceptOwner: false).OnMenuUpdated();
    return Results.Ok();
});

app.MapGet("/api/samples/menu", () => Results.File(Path.Join(AppContext.BaseDirectory, "samples", "menu.json"), "application/json"));

app.MapGet("/api/status/ApiVersion", () => SharedConstants.ApiVersion);

// The update package is the newest zip of the downloads folder; its name carries the version,
// e.g. OSCLink-1.2.3+abcdef0.zip.
FileInfo? Package() => new DirectoryInfo(Path.GetFullPath(app.Configuration["StateServer:DownloadsFolder"] ?? "downloads", app.Environment.ContentRootPath)) is { Exists: true } folder
    ? folder.EnumerateFiles("*.zip").MaxBy(x => x.LastWriteTimeUtc)
    : null;

app.MapGet("/downloads/windows/info", () =>
{
    var file = Package();
    var version = file is null ? null : Regex.Match(file.Name, @"(\d+(\.\d+){1,3})(\+(\w+))?\.zip$");
    return new DownloadInfo
    {
        Exists = file is not null,
        Url = "downloads/windows",
        Name = file?.Name,
        Size = file?.Length,
        Timestamp = file?.LastWriteTimeUtc,
        Version = version is { Success: true } ? Version.Parse(version.Groups[1].Value) : null,
        Build = version is { Success: true } && version.Groups[4].Success ? version.Groups[4].Value : null,
    };
});

app.MapGet("/downloads/windows", () => Package() is { } file
    ? Results.File(file.FullName, "application/zip", file.Name)
    : Results.Problem(statusCode: 404, title: "No update package"));

app.Run();

static IResult NotFound(string id) => Results.Problem(statusCode: 404, title: "Session not found", detail: $"There is no session '{id}'.");

public partial class Program;
