// Stand-in for dNav's servers, on this machine: the global registry (/registry/), the backend
// (/backend/) and the SaaS titration service (/saas/). Users, pushed prescriptions and glucose,
// PIN resets, scenarios and version requirements come from the data file handed at start
// (--data FILE); what the app sends is kept in memory and answered from. Installing is a licence
// check, and this licence server always refuses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Backend;
using dNav.Common;
using dNav.Common.Models;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Lanvilor.dNav.Interfaces.General;
using Lanvilor.dNav.Interfaces.UpdateDosage;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
string dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
BackendData data = JsonConvert.DeserializeObject<BackendData>(File.ReadAllText(dataFile));
object gate = new object();

IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

async Task<T> Body<T>(HttpRequest req)
{
    string text = await new StreamReader(req.Body).ReadToEndAsync();
    Console.WriteLine($"{req.Method} {req.Path}{req.QueryString} {(text.Length > 4000 ? text.Substring(0, 4000) + "..." : text)}");
    return JsonConvert.DeserializeObject<T>(text);
}

// A user of the data file whose licence key and confirmation code the request carries.
IResult Authorize(HttpRequest req, int id, bool saas, out UserData user)
{
    if (req.Method == "GET") Console.WriteLine($"GET {req.Path}{req.QueryString}");
    user = data.Users.FirstOrDefault(u => u.User.LanvilorID == id);
    if (user == null) return Results.NotFound();
    string header = req.Headers.Authorization.ToString();
    string pair = header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) : "";
    string expected = saas ? $"{user.User.LicenseKey}{user.User.ConfirmationCode}:{user.User.SharableUniqueIDForSAASUser}" : $"{user.User.LicenseKey}:{user.User.ConfirmationCode}";
    return pair == expected ? null : Results.Unauthorized();
}

// R1: the registry's configurations, their own URLs pointing at this server.
app.MapPost("/registry/ServiceRegistry/GetList", async (HttpRequest req) =>
{
    await Body<object>(req);
    string self = $"{req.Scheme}://{req.Host}";
    return Results.Content(JsonConvert.SerializeObject(data.Configurations).Replace("{self}", self), "application/json");
});

// B1, B2: the licence server refuses every install.
app.MapPost("/backend/users/install", async (HttpRequest req) =>
{
    await Body<object>(req);
    return Results.StatusCode(StatusCodes.Status423Locked);
});

// B12, and R2 (the registry-time heartbeat): the user, and each pushed item once.
app.MapGet("/backend/users/{id:int}/Heartbeat/{**rest}", (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    lock (gate)
    {
        var beat = new HeartbeatDTO
        {
            userDTO = user.User,
            pushPrescriptionDTO = user.PushPrescriptions.FirstOrDefault(),
            pushGlucoseDTO = user.PushGlucose.FirstOrDefault(),
            runScenarioDTO = user.RunScenario,
            AppVersionReqs = data.AppVersionReqs
        };
        if (beat.pushPrescriptionDTO != null) user.PushPrescriptions.RemoveAt(0);
        if (beat.pushGlucoseDTO != null) user.PushGlucose.RemoveAt(0);
        user.RunScenario = null;
        return Json(beat);
    }
});

app.MapGet("/backend/users/{id:int}", (HttpRequest req, int id) => Authorize(req, id, false, out UserData user) ?? Json(user.User));

app.MapGet("/backend/users/{id:int}/prescription/new", (HttpRequest req, int id) =>
    Authorize(req, id, false, out UserData user) ?? (user.NewPrescription == null ? Results.NotFound() : Json(user.NewPrescription)));

app.MapGet("/backend/users/{id:int}/prescription", (HttpRequest req, int id) => Authorize(req, id, false, out UserData user) ?? Json(user.Prescriptions));

// B7: a pushed prescription accepted or rejected, or a prescription synced from the phone.
app.MapPost("/backend/users/{id:int}/prescription/{push1up:int}", async (HttpRequest req, int id, int push1up) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    var answer = await Body<PushPrescriptionDTO>(req);
    lock (gate) user.AnsweredPrescriptions.Add(answer);
    return Results.Ok();
});

app.MapGet("/backend/users/{id:int}/glucose", (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    lock (gate) return Json(user.Glucose.ToList());
});

// B9: a reading from the phone, kept with the user's glucose history.
app.MapPost("/backend/users/{id:int}/glucose", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    var reading = await Body<GlucoseEventDTO>(req);
    lock (gate)
    {
        user.Glucose.RemoveAll(g => g.GlucoseEventDtm == reading.GlucoseEventDtm && g.PushGlucose1up == reading.PushGlucose1up);
        user.Glucose.Add(reading);
    }
    return Results.Ok();
});

app.MapPost("/backend/users/{id:int}/pushedBGAlreadyHandled2", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    var handled = await Body<BGwithOptPHEDTO>(req);
    lock (gate) user.HandledPushedGlucose.Add(handled);
    return Results.Ok();
});

app.MapPost("/backend/users/{id:int}/DebugDumpDB/{fp:long}", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    var dump = await Body<object>(req);
    lock (gate) user.DatabaseDumps.Add(JsonConvert.SerializeObject(dump));
    return Results.Ok();
});

app.MapPost("/backend/users/{id:int}/device/register", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    var device = await Body<DeviceDTO>(req);
    lock (gate) user.Devices.Add(device);
    return Results.Ok();
});

app.MapGet("/backend/users/{id:int}/pinreset", (HttpRequest req, int id) => Authorize(req, id, false, out UserData user) ?? Json(user.PinReset));

// B16: the phone did the reset, so the flag is cleared.
app.MapPost("/backend/users/{id:int}/pinreset", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, false, out UserData user) is IResult refused) return refused;
    await Body<bool>(req);
    user.PinReset = false;
    return Results.Ok();
});

app.MapGet("/backend/scenarios/level/{level:int}", (int level) =>
{
    Console.WriteLine($"GET /backend/scenarios/level/{level}");
    return Json(data.ScenariosByLevel.TryGetValue(level, out var scenarios) ? scenarios : new List<ScenarioDTO>());
});

// B17-B19: what a server-run test scenario reports.
app.MapPost("/backend/scenarios/{scenario1up:int}/run/{run1up:int}/result", async (HttpRequest req) => { await Body<ResultDTO>(req); return Results.Ok(); });
app.MapPost("/backend/scenarios/run/{run1up:int}/finish", async (HttpRequest req) => { await Body<object>(req); return Results.Ok(); });
app.MapPost("/backend/scenarios/run/{run1up:int}/config", async (HttpRequest req) => { await Body<PhoneConfigDTO>(req); return Results.Ok(); });

// S1: the SaaS side's state of a user is replaced by the phone's.
app.MapPost("/saas/Config/ResetState/{id:int}", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, true, out UserData user) is IResult refused) return refused;
    var state = await Body<NewStateDTO>(req);
    lock (gate)
    {
        user.SaasIdfs = state.IDFs ?? new List<IdfDTOSaaS>();
        user.SaasPhes = state.PHEs ?? new List<PheDTOSaaS>();
    }
    return Results.Ok();
});

// S2: a reading titrated by the same library the phone uses.
app.MapPost("/saas/PHEs", async (HttpRequest req, int id) =>
{
    if (Authorize(req, id, true, out UserData user) is IResult refused) return refused;
    var reading = await Body<PheDTOSaaS>(req);
    lock (gate)
    {
        user.SaasPhes.Add(reading);
        return Json(Saas.Titrate(data.Drugs, user, reading));
    }
});

// S4: the service and its drugs.
app.MapGet("/saas/", (HttpRequest req, int id) => Authorize(req, id, true, out UserData user) ?? Json(new APIInfoDTO
{
    APIInfo = new APIInfo { Name = "dNav SaaS stand-in", Description = "Titration on this machine", Version = "1.3", Deployed = "2026-12-13" },
    LongActingDrugs = data.Drugs.Basal.Select(d => new BasalDrugInfo { Type = d, BasalType = d, Name = $"Basal {d}" }).ToList(),
    ShortActingDrugs = data.Drugs.Bolus.Select(d => new BolusDrugInfo { Type = d, BolusType = d, Name = $"Bolus {d}" }).ToList(),
    PremixedDrugs = data.Drugs.Premixed.Select(d => new PremixedDrugInfo { Type = d, PremixedType = d, Name = $"Premixed {d}" }).ToList()
}));

app.Run();
