// Stand-in for the enterprise scan server, which can't be had. It keeps projects, sources, scans,
// reports and notifications in memory for its lifetime, and serves the HTTP calls of the stand-in
// client library in stubs/Client. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AI.Enterprise.Contracts;
using AI.Enterprise.Contracts.ApiException;
using AI.Enterprise.StubServer;
using Messages.DataContracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
var settings = app.Configuration.GetSection("Stub");
var state = new StubState(settings);

// Any access token that is not blank is accepted: sign-in is not part of this stand-in.
app.Use(async (context, next) =>
{
    var authorization = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path.StartsWithSegments("/api") && (!authorization.StartsWith("Bearer ") || string.IsNullOrWhiteSpace(authorization.Substring(7))))
    {
        await Error(StatusCodes.Status401Unauthorized, ApiErrorType.Unauthorized, "An access token is required.").ExecuteAsync(context);
        return;
    }
    await next();
});

app.MapGet("/api/patterns", () => Json(settings.GetSection("PmPatterns").GetChildren().ToDictionary(x => x.Key, x => x.Value)));

app.MapGet("/api/projects", (string name) =>
    state.FindProject(name) is ProjectEntry project ? Json(project.Project) : ProjectNotFound());

app.MapPost("/api/projects", async (HttpRequest request) =>
{
    var body = await Read<CreateProjectRequest>(request);
    return string.IsNullOrWhiteSpace(body?.Name)
        ? Error(StatusCodes.Status400BadRequest, ApiErrorType.InvalidRequest, "A project name is required.")
        : Json(state.CreateProject(body.Name, body.Settings ?? new ScanSettings()).Project);
});

app.MapGet("/api/projects/{id:guid}/settings/{settingsId:guid}", (Guid id, Guid settingsId) =>
    state.GetProject(id) is ProjectEntry project && project.Project.SettingsId == settingsId ? Json(project.Settings) : ProjectNotFound());

app.MapPut("/api/projects/{id:guid}/settings", async (Guid id, HttpRequest request) =>
{
    var body = await Read<ScanSettings>(request);
    return state.Update(id, project => project.Settings = body) ? Json(true) : ProjectNotFound();
});

app.MapPut("/api/projects/{id:guid}/policies", async (Guid id, HttpRequest request) =>
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    return state.Update(id, project => project.Policies = text) ? Json(true) : ProjectNotFound();
});

app.MapGet("/api/projects/{id:guid}/policies", (Guid id) =>
    state.GetProject(id) is ProjectEntry project ? Results.Content(project.Policies ?? "", "application/json") : ProjectNotFound());

app.MapPost("/api/projects/{id:guid}/sources", async (Guid id, HttpRequest request) =>
{
    if (state.GetProject(id) is not ProjectEntry project)
        return ProjectNotFound();

    var zip = new MemoryStream();
    await request.Body.CopyToAsync(zip);
    state.StoreSources(project, zip);
    return Json(true);
});

app.MapPost("/api/projects/{id:guid}/repository", async (Guid id, HttpRequest request) =>
{
    var body = await Read<SourceControlSettings>(request);
    if (state.GetProject(id) is not ProjectEntry project)
        return ProjectNotFound();
    if (string.IsNullOrWhiteSpace(body?.Url))
        return Error(StatusCodes.Status400BadRequest, ApiErrorType.InvalidRequest, "A repository Url is required.");

    var (steps, error) = await state.PullRepositoryAsync(project, body.Url);
    return error == null ? Json(steps) : Error(StatusCodes.Status400BadRequest, ApiErrorType.RepositoryPullFailed, error);
});

app.MapPost("/api/projects/{id:guid}/scans", async (Guid id, HttpRequest request) =>
{
    var body = await Read<StartScanRequest>(request);
    if (state.GetProject(id) is not ProjectEntry project)
        return ProjectNotFound();
    if (settings.GetValue<int>("ScanAgents") <= 0)
        return Error(StatusCodes.Status409Conflict, ApiErrorType.NoActiveScanAgents, "No active scan agents.");

    return Json(state.StartScan(project, body.Type, body.Parameters ?? new Dictionary<string, string>()).Id);
});

app.MapGet("/api/scans", () => Json(state.ListScans()));

app.MapDelete("/api/scans/{id:guid}", (Guid id) =>
    state.RemoveScan(id) ? Json(true) : Error(StatusCodes.Status404NotFound, ApiErrorType.ScanNotFound, "Scan not found."));

app.MapGet("/api/projects/{id:guid}/scans/{scanId:guid}/reports", (Guid id, Guid scanId) =>
    state.GetReports(id, scanId) is Dictionary<string, byte[]> reports ? Json(reports.Keys) : ScanNotFound());

app.MapGet("/api/projects/{id:guid}/scans/{scanId:guid}/reports/{name}", (Guid id, Guid scanId, string name) =>
    state.GetReports(id, scanId) is Dictionary<string, byte[]> reports && reports.TryGetValue(name, out var report)
        ? Results.Bytes(report, "application/octet-stream")
        : ScanNotFound());

app.MapGet("/api/notifications", (long after) =>
    settings.GetValue("NotificationsEnabled", true)
        ? Json(state.GetNotifications(after))
        : Error(StatusCodes.Status503ServiceUnavailable, ApiErrorType.Unknown, "Notifications are switched off."));

// A newer release exists when the configured latest version of the product is above the one given.
app.MapGet("/api/updates/{product}/has-new", (string product, string version) =>
    Json(Version.TryParse(settings[$"LatestVersions:{product}"], out var latest) && Version.TryParse(version, out var current) && latest > current));

app.Run();

static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

static IResult Error(int status, ApiErrorType code, string message) =>
    Results.Content(JsonConvert.SerializeObject(new ErrorModel { ErrorCode = code, Message = message }), "application/json", null, status);

static IResult ProjectNotFound() => Error(StatusCodes.Status404NotFound, ApiErrorType.ProjectNotFound, "Project not found.");

static IResult ScanNotFound() => Error(StatusCodes.Status404NotFound, ApiErrorType.ScanNotFound, "Scan not found.");

static async Task<T> Read<T>(HttpRequest request) => JsonConvert.DeserializeObject<T>(await new StreamReader(request.Body).ReadToEndAsync());
