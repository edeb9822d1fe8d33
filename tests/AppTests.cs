/*
 * Drives the MIVOTOR app end to end through Phone, a headless host pointed at the local back end
 * that BackEnd starts once for the "App" collection. Each test builds a fresh Phone, types, clicks
 * and taps by element name, then calls Phone.WaitUntil so the app's queued awaits can finish. Only
 * then does it assert on the shown page, the alerts, the list contents and the server's data, read
 * back over HTTP. The back end keeps changes for the whole collection, so an attendance or faculty
 * change made in one test stays for the tests after it. The collection runs without parallelism
 * because Constants.BASE_URL and CurrentUser are shared statics that each Phone resets.
 */
using System.Collections.Generic;
using System.Linq;
using MIVOTOR;
using MIVOTOR.Common;
using MIVOTOR.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

/// <summary>
/// Joins the collection whose BackEnd fixture the constructor receives, so every test here shares
/// one back-end process.
/// </summary>
[Collection("App")]
public class AppTests
{
    readonly BackEnd backEnd;

    public AppTests(BackEnd backEnd)
    {
        this.backEnd = backEnd;
    }

    [Fact]
    public void SignInOpensTheMenuOnceBothFieldsHaveText()
    {
        var phone = new Phone(backEnd.Url);
        Assert.IsType<SignInPage>(phone.Shown);
        phone.Type("editUserName", "asha");
        // The button stays disabled until both fields have text, and only the user name is filled
        // so far.
        Assert.False(phone.Find<Button>("btnSignIn").IsEnabled);
        phone.Type("editPassword", "asha@123");
        Assert.True(phone.Find<Button>("btnSignIn").IsEnabled);
        phone.Click("btnSignIn");
        Phone.WaitUntil(() => phone.Shown is MenuPage);
        // Agency 101 is this user's agency in the back end's data; the later session reads use it
        // too.
        Assert.Equal(101, Constants.getInstance().CurrentUser.Agency_Id);
    }

    [Theory]
    [InlineData("", "wrong", "Warning: Invalid Username or Password")]
    [InlineData("nowhere/", "asha@123", "Warning: Please check your internet connection")]
    [InlineData(null, "asha@123", "Warning:    at System.Net.Http.")]
    public void SignInFailsWithAWarningAndStays(string path, string password, string alert)
    {
        // Three failures: a wrong password on the real back end, a base URL under a path the back
        // end does not serve, and port 9 on loopback, where no server is expected, so the request
        // itself fails.
        var phone = new Phone(path == null ? "http://127.0.0.1:9/" : backEnd.Url + path);
        phone.Type("editUserName", "asha");
        phone.Type("editPassword", password);
        phone.Click("btnSignIn");
        // Unreachable, the page shows the exception's stack trace, whose frames start with "   at ";
        // the other two warnings are fixed messages, matched whole.
        Phone.WaitUntil(() => phone.Alerts.Any(a => path == null ? a.StartsWith(alert) : a == alert));
        Assert.IsType<SignInPage>(phone.Shown);
        // A failed sign-in must leave CurrentUser null, as the Phone constructor set it.
        Assert.Null(Constants.getInstance().CurrentUser);
    }

    [Fact]
    public void ForgottenPasswordIsSentForAKnownUserOnly()
    {
        var phone = new Phone(backEnd.Url);
        // btnSignIn2 opens the forgot page; there btnSignIn1 submits and btnSignIn5 goes back, as
        // the steps below show.
        phone.Click("btnSignIn2");
        var forgot = Assert.IsType<ForgotPage>(phone.Shown);
        Assert.False(phone.Find<Button>("btnSignIn1").IsEnabled);
        phone.Type("editUserName1", "nobody");
        Assert.True(phone.Find<Button>("btnSignIn1").IsEnabled);
        phone.Click("btnSignIn1");
        phone.WaitForAlert("Warning: You have entered the wrong Username");
        // After an unknown name the app shows a new ForgotPage instance with an empty field, not
        // the same page cleared.
        Phone.WaitUntil(() => phone.Shown is ForgotPage && phone.Shown != forgot);
        Assert.Equal("", phone.Find<Entry>("editUserName1").Text);
        phone.Type("editUserName1", "asha");
        phone.Click("btnSignIn1");
        phone.WaitForAlert("Alert: Password shared on registered email id");
        Phone.WaitUntil(() => phone.Shown is SignInPage);
        phone.Click("btnSignIn2");
        // Opening the forgot page again and pressing btnSignIn5 returns to sign-in at once, with
        // no wait needed.
        phone.Click("btnSignIn5");
        Assert.IsType<SignInPage>(phone.Shown);
    }

    [Theory]
    [InlineData("btnAttendance", typeof(AttendancePage))]
    [InlineData("btnTrainer", typeof(TrainerPage))]
    public void MenuOpensEachManagementPageAndTheBackArrowReturns(string button, System.Type page)
    {
        var phone = new Phone(backEnd.Url);
        phone.SignIn();
        // Tap, not Click: these are views with tap gesture recognizers rather than Buttons, and
        // Phone.Tap fires each of them.
        phone.Tap(button);
        Assert.IsType(page, phone.Shown);
        phone.Tap("btnBack");
        Assert.IsType<MenuPage>(phone.Shown);
    }

    [Fact]
    public void AttendanceListsTheAgencysSessionsFiltersThemAndOpensOne()
    {
        var phone = OpenAttendance();
        var list = phone.Find<ListView>("listView");
        // The four sessions of agency 101, in the order the back end returns them.
        Assert.Equal(new[] { "S1001", "S1002", "S1003", "S1004" }, Sessions(list).Select(s => s.SessionID));
        // The assertion that follows needs no WaitUntil, so the filter works on the sessions
        // already loaded rather than on a new request.
        Phone.Within<SearchBar>(phone.Shown).Single().Text = "Engine";
        var session = Assert.Single(Sessions(list));
        // Stands in for a finger on row 0 of the filtered list, which is now S1002.
        list.NotifyRowTapped(0, null);
        Assert.IsType<AttendanceDetailPage>(phone.Shown);
        Assert.Equal("S1002", phone.Find<Label>("lblSessionID").Text);
        Assert.Equal(session.ProgramInfo, phone.Find<Label>("lblProgInfo").Text);
        // Dates appear as a two-digit day, a short month name and a four-digit year.
        Assert.Equal("09 Nov 2026", phone.Find<Label>("lblStartDate").Text);
        Assert.Equal("13 Nov 2026", phone.Find<Label>("lblEndDate").Text);
        // Coming back keeps the filtered list rather than loading it again.
        phone.Tap("btnBack");
        Assert.False(phone.Find<ContentView>("frameBusy").IsVisible);
        Assert.Equal(new[] { session }, Sessions(list));
    }

    [Fact]
    public void AttendanceHidesTheBusyOverlayWhenTheSessionsComeBackEmpty()
    {
        var phone = new Phone(backEnd.Url);
        phone.SignIn();
        // Pointing BASE_URL at a server that answers 200 with an empty body after sign-in makes
        // the sessions request get nothing back.
        Constants.BASE_URL = BackEnd.EmptyReplies();
        phone.Tap("btnAttendance");
        // The overlay is up before any reply can be handled, because the app's continuations run
        // only while the test is inside WaitUntil.
        Assert.True(phone.Find<ContentView>("frameBusy").IsVisible);
        Phone.WaitUntil(() => !phone.Find<ContentView>("frameBusy").IsVisible);
        Assert.Empty(phone.Alerts);
    }

    [Fact]
    public void SubmittedAttendanceIsStoredAndShown()
    {
        var phone = OpenAttendance();
        // Row 0 is S1001; the detail page has its own listView for candidates, so the name is
        // looked up again on the new page.
        phone.Find<ListView>("listView").NotifyRowTapped(0, null);
        var list = phone.Find<ListView>("listView");
        // Waits until the candidates have arrived as a List<Candidate>.
        Phone.WaitUntil(() => list.ItemsSource is List<Candidate>);
        var rows = Phone.Rows(list);
        Assert.Equal(new[] { "MS4001", "MS4002" }, Candidates(list).Select(c => c.MSPIN));
        // Marks the second candidate present by toggling the one Switch in its row view.
        Phone.Within<Switch>(rows[1]).Single().IsToggled = true;
        phone.Click("btnSubmit");
        Phone.WaitUntil(() => phone.Alerts.Any(a => a.StartsWith("Attendance Update: ")));
        // Reads the server's data directly: MS4001 stays absent and MS4002 is now stored as
        // present.
        var stored = JsonConvert.DeserializeObject<List<Candidate>>(backEnd.Get("api/Candidates?SessionId=S1001"));
        Assert.Equal(new[] { false, true }, stored.Select(c => c.IsPresent));
        Assert.Equal(new[] { false, true }, Candidates(list).Select(c => c.IsPresent));
        // After submitting, the present row no longer shows its switch.
        Assert.False(Phone.Within<Switch>(Phone.Rows(list)[1]).Single().IsVisible);
    }

    [Fact]
    public void SubmittingWithTheBackEndGoneWarns()
    {
        var phone = OpenAttendance();
        // Row 1 is S1002 in the unfiltered list.
        phone.Find<ListView>("listView").NotifyRowTapped(1, null);
        Phone.WaitUntil(() => phone.Find<ListView>("listView").ItemsSource != null);
        // Port 9 on loopback, where no server is expected, so the submit request fails.
        Constants.BASE_URL = "http://127.0.0.1:9/";
        phone.Click("btnSubmit");
        phone.WaitForAlert("Warning: Please check your internet connection");
    }

    [Fact]
    public void TrainerAssignsAnotherFacultyToASession()
    {
        var phone = OpenTrainer();
        var list = phone.Find<ListView>("listView");
        Phone.Within<SearchBar>(phone.Shown).Single().Text = "Engine";
        Assert.Equal("S1002", Assert.Single(Sessions(list)).SessionID);
        var radios = OpenPicker(phone, list);
        // In each faculty row, Children[0] is shown only for the session's current faculty (the
        // second of three), and Children[1] for every other row.
        Assert.Equal(new[] { false, true, false }, radios.Select(r => r.Children[0].IsVisible));
        Assert.Equal(new[] { true, false, true }, radios.Select(r => r.Children[1].IsVisible));
        // Tapping the third row moves the mark to it before anything is sent.
        Phone.Tap(radios[2]);
        Assert.Equal(new[] { false, false, true }, radios.Select(r => r.Children[0].IsVisible));
        phone.Tap("btnOk");
        // The picker closes at once, and the update's result arrives later as an alert.
        Assert.False(phone.Find<ContentView>("facultyWindow").IsVisible);
        Phone.WaitUntil(() => phone.Alerts.Any(a => a.StartsWith("Facutly Update: ")));
        var session = Assert.Single(Sessions(list));
        // The list entry is updated in place with the new faculty's name, and the server now
        // stores 13 as its Faculty_Id.
        Assert.Equal("John Dsouza", session.FacultyInfo);
        var stored = JsonConvert.DeserializeObject<List<Session>>(backEnd.Get("api/Sessions?Agency_Id=101"));
        Assert.Equal(13, stored.Single(s => s.SessionID == "S1002").Faculty_Id);
    }

    [Fact]
    public void TrainerCancelClosesThePickerAndChangesNothing()
    {
        var phone = OpenTrainer();
        var list = phone.Find<ListView>("listView");
        // A snapshot of the raw JSON, so any server change made through the cancelled picker would
        // show as a difference.
        var before = backEnd.Get("api/Sessions?Agency_Id=101");
        var radios = OpenPicker(phone, list);
        Phone.Tap(radios[1]);
        phone.Tap("btnCancel");
        Assert.False(phone.Find<ContentView>("facultyWindow").IsVisible);
        Assert.False(phone.Find<ContentView>("frameBusy").IsVisible);
        Assert.Empty(phone.Alerts);
        Assert.Equal(before, backEnd.Get("api/Sessions?Agency_Id=101"));
    }

    [Fact]
    public void TrainerCarriesNoFacultyOverToASessionThatHasNone()
    {
        var phone = OpenTrainer();
        var list = phone.Find<ListView>("listView");
        // Picks the third faculty for S1001 but cancels, to check that the choice is not carried
        // over to the next session opened.
        Phone.Tap(OpenPicker(phone, list)[2]);
        phone.Tap("btnCancel");
        Phone.Within<SearchBar>(phone.Shown).Single().Text = "Brake";
        Assert.Equal("S1004", Assert.Single(Sessions(list)).SessionID);
        // S1004 has no faculty, so no row is marked; pressing OK with nothing marked must leave
        // the overlay hidden and the stored Faculty_Id at 0.
        Assert.All(OpenPicker(phone, list), radio => Assert.False(radio.Children[0].IsVisible));
        phone.Tap("btnOk");
        Assert.False(phone.Find<ContentView>("frameBusy").IsVisible);
        var stored = JsonConvert.DeserializeObject<List<Session>>(backEnd.Get("api/Sessions?Agency_Id=101"));
        Assert.Equal(0, stored.Single(s => s.SessionID == "S1004").Faculty_Id);
    }

    /// <summary>
    /// Signs in, opens attendance and waits until the sessions have loaded.
    /// </summary>
    Phone OpenAttendance()
    {
        var phone = new Phone(backEnd.Url);
        phone.SignIn();
        phone.Tap("btnAttendance");
        Phone.WaitUntil(() => Sessions(phone.Find<ListView>("listView")).Any());
        return phone;
    }

    Phone OpenTrainer()
    {
        var phone = new Phone(backEnd.Url);
        phone.SignIn();
        phone.Tap("btnTrainer");
        // The trainer page loads the sessions and the faculty list separately, and both must be in
        // before a picker can be opened.
        Phone.WaitUntil(() => Sessions(phone.Find<ListView>("listView")).Any()
            && phone.Find<ListView>("facultyListView").ItemsSource != null);
        Assert.Equal(new[] { "S1001", "S1002", "S1003", "S1004" }, Sessions(phone.Find<ListView>("listView")).Select(s => s.SessionID));
        return phone;
    }

    /// <summary>
    /// Taps the first shown session's Faculty and returns the picker's rows.
    /// </summary>
    static List<AbsoluteLayout> OpenPicker(Phone phone, ListView list)
    {
        // The first StackLayout in the row that has a gesture recognizer is taken as the faculty
        // area.
        var faculty = Phone.Within<StackLayout>(Phone.Rows(list)[0]).First(s => s.GestureRecognizers.Any());
        Phone.Tap(faculty);
        Assert.True(phone.Find<ContentView>("facultyWindow").IsVisible);
        // Each faculty row's view is expected to be an AbsoluteLayout; the cast throws if it is
        // not.
        return Phone.Rows(phone.Find<ListView>("facultyListView")).Cast<AbsoluteLayout>().ToList();
    }

    /// <summary>
    /// Treats a list with no ItemsSource yet as empty, so waits can poll it before loading.
    /// </summary>
    static IEnumerable<Session> Sessions(ListView list) => (list.ItemsSource ?? new Session[0]).Cast<Session>();

    /// <summary>
    /// Unlike Sessions, this throws on a null ItemsSource, so it is called only after the
    /// candidates have loaded.
    /// </summary>
    static IEnumerable<Candidate> Candidates(ListView list) => list.ItemsSource.Cast<Candidate>();
}
