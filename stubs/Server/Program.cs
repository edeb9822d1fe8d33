// Stand-in for the app's web back end, which these machines don't have: serves the users, sessions,
// faculty and candidates of data.json over the seven paths that the app's Constants builds, on
// loopback (http://localhost:5080 unless --urls names another), and keeps changes in memory while it runs.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
{
    builder.WebHost.UseUrls("http://localhost:5080");
}
builder.Logging.ClearProviders();
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var gate = new object();

object SessionView(Session s)
{
    var faculty = data.Faculty.FirstOrDefault(f => f.Faculty_Id == s.Faculty_Id);
    return new
    {
        s.SessionID,
        ProgramInfo = $"{s.ProgramCode} - {s.ProgramName}",
        s.StartDate,
        s.EndDate,
        s.Duration,
        s.ProgramCode,
        s.ProgramName,
        s.User_Id,
        s.Faculty_Id,
        FacultyInfo = faculty?.FacultyName ?? "",
    };
}

// The app posts the user name and password as a form, so the password stays out of the URL.
app.MapPost("/api/Login", ([FromForm] string? UserName, [FromForm] string? Password) =>
{
    var user = data.Users.FirstOrDefault(u => u.UserName == UserName && u.Password == Password);
    return user == null ? Results.Text("null", "application/json") : Results.Json(new { user.User_Id, user.UserName, user.Agency_Id });
}).DisableAntiforgery();

app.MapGet("/api/ForgotPassword", (string? UserName) =>
    Results.Text(data.Users.Any(u => u.UserName == UserName) ? "1" : "0"));

app.MapGet("/api/Sessions", (int Agency_Id) =>
{
    lock (gate)
    {
        return Results.Json(data.Sessions.Where(s => s.Agency_Id == Agency_Id).Select(SessionView).ToList());
    }
});

app.MapGet("/api/Faculty", (int Agency_Id) =>
    Results.Json(data.Faculty.Where(f => f.Agency_Id == Agency_Id).Select(f => new { f.Faculty_Id, f.FacultyCode, f.FacultyName })));

app.MapPost("/api/UpdateFaculty", (JsonObject update) =>
{
    lock (gate)
    {
        var session = data.Sessions.FirstOrDefault(s => s.SessionID == (string?)update["SessionID"]);
        var faculty = data.Faculty.FirstOrDefault(f => f.Faculty_Id == (int?)update["Faculty_Id"] && f.Agency_Id == session?.Agency_Id);
        if (session == null || faculty == null)
        {
            return Results.Text("No such session or faculty");
        }
        session.Faculty_Id = faculty.Faculty_Id;
        return Results.Text($"Faculty of session {session.SessionID} set to {faculty.FacultyName}");
    }
});

app.MapGet("/api/Candidates", (string? SessionId) =>
{
    lock (gate)
    {
        var session = data.Sessions.FirstOrDefault(s => s.SessionID == SessionId);
        return Results.Json(data.Candidates.Where(c => c.SessionID == SessionId).Select(c => new
        {
            c.Name,
            c.MSPIN,
            c.IsPresent,
            session!.StartDate,
            session.EndDate,
            c.AgencyCode,
        }).ToList());
    }
});

// The rows name no session: each is matched by its MSPIN and its session's dates, which the app sends
// as DateTime.ToString() text in the culture that it shares with this machine.
app.MapPost("/api/UpdateAttendance", (JsonArray rows) =>
{
    var updated = 0;
    lock (gate)
    {
        foreach (var row in rows)
        {
            var start = DateTime.Parse((string)row!["StartDate"]!, CultureInfo.CurrentCulture);
            var end = DateTime.Parse((string)row["EndDate"]!, CultureInfo.CurrentCulture);
            foreach (var candidate in data.Candidates.Where(c => c.MSPIN == (string?)row["MSPIN"]))
            {
                var session = data.Sessions.First(s => s.SessionID == candidate.SessionID);
                if (session.StartDate == start && session.EndDate == end)
                {
                    candidate.IsPresent = (bool)row["IsPresent"]!;
                    updated++;
                }
            }
        }
    }
    return Results.Text($"Attendance saved for {updated} candidate(s)");
});

app.Run();

class Data
{
    public List<User> Users { get; set; } = new();
    public List<Faculty> Faculty { get; set; } = new();
    public List<Session> Sessions { get; set; } = new();
    public List<Candidate> Candidates { get; set; } = new();
}

record User(int User_Id, string UserName, string Password, int Agency_Id);

record Faculty(int Faculty_Id, int Agency_Id, string FacultyCode, string FacultyName);

class Session
{
    public string SessionID { get; set; } = "";
    public int Agency_Id { get; set; }
    public string ProgramCode { get; set; } = "";
    public string ProgramName { get; set; } = "";
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int Duration { get; set; }
    public int User_Id { get; set; }
    public int Faculty_Id { get; set; }
}

class Candidate
{
    public string SessionID { get; set; } = "";
    public string Name { get; set; } = "";
    public string MSPIN { get; set; } = "";
    public bool IsPresent { get; set; }
    public string AgencyCode { get; set; } = "";
}
