using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FormsHost;
using MIVOTOR;
using MIVOTOR.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection : ICollectionFixture<BackEnd>
{
}

/// <summary>
/// The back-end stand-in, started on a free loopback port for the tests of the collection.
/// </summary>
public sealed class BackEnd : IDisposable
{
    readonly Process process;
    readonly HttpClient client = new HttpClient();

    public string Url { get; }

    public BackEnd()
    {
        Url = FreeUrl();
        process = Process.Start(new ProcessStartInfo("dotnet", $"Server.dll --urls {Url}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
        });
        Phone.WaitUntil(() =>
        {
            try { return Get("api/ForgotPassword?UserName=") == "0"; }
            catch (HttpRequestException) { return false; }
        }, 60);
    }

    static string FreeUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        return url;
    }

    /// <summary>
    /// Starts a server on a free loopback port that answers every request with 200 OK and an empty
    /// body, and returns its address.
    /// </summary>
    public static string EmptyReplies()
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(FreeUrl());
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                (await listener.GetContextAsync()).Response.Close();
            }
        });
        return listener.Prefixes.Single();
    }

    public string Get(string path) => client.GetStringAsync(Url + path).GetAwaiter().GetResult();

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
    }
}

/// <summary>
/// The app started on the headless host, pointed at the back end, with a user's hands on it.
/// </summary>
public class Phone
{
    static readonly List<string> alerts = new List<string>();

    /// <summary>
    /// The alerts shown since the app started, as "title: message".
    /// </summary>
    public List<string> Alerts => alerts;

    public App App { get; }

    static Phone()
    {
        Host.Init();
        MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
        {
            alerts.Add($"{alert.Title}: {alert.Message}");
        });
    }

    public Phone(string baseUrl)
    {
        SynchronizationContext.SetSynchronizationContext(new MainThread());
        alerts.Clear();
        Constants.BASE_URL = baseUrl;
        Constants.getInstance().CurrentUser = null;
        App = new App();
        Host.Load(App);
    }

    public Page Shown => Host.ShownPage(App);

    public T Find<T>(string name) => Shown.FindByName<T>(name);

    public void Type(string entry, string text) => Find<Entry>(entry).Text = text;

    public void Click(string button) => Find<Button>(button).SendClicked();

    public void Tap(string name) => Tap(Find<View>(name));

    public static void Tap(View view)
    {
        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>())
        {
            recognizer.SendTapped(view);
        }
    }

    public void SignIn()
    {
        Type("editUserName", "asha");
        Type("editPassword", "asha@123");
        Click("btnSignIn");
        WaitUntil(() => Shown is MenuPage);
    }

    public void WaitForAlert(string alert) => WaitUntil(() => Alerts.Contains(alert));

    /// <summary>
    /// The views of a list's rows, made as a phone makes them to show the rows.
    /// </summary>
    public static List<View> Rows(ListView list) =>
        ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<ViewCell>().Select(cell => cell.View).ToList();

    public static IEnumerable<T> Within<T>(Element element) where T : Element =>
        ((IElementController)element).LogicalChildren.SelectMany(child => Within<Element>(child).Concat(new[] { child })).OfType<T>();

    /// <summary>
    /// Waits, running meanwhile what the app has queued for its main thread.
    /// </summary>
    public static void WaitUntil(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "waited too long");
            if (SynchronizationContext.Current is MainThread mainThread)
            {
                mainThread.RunNext();
            }
            else
            {
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// The test's thread as the app's main thread: the app's awaits continue on it, one at a time,
    /// when the test waits, as they would on a phone's main thread.
    /// </summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

        public void RunNext()
        {
            if (queue.TryTake(out var work, 20))
            {
                work();
            }
        }
    }
}
