// Stand-in for the phone: a headless Xamarin.Forms host. It does the host's part and no more: the
// platform services and system resources that Xamarin.Forms asks for, the page life cycle that a
// phone's platform drives (shown pages are platform-enabled and get Appearing, covered ones
// Disappearing), and alerts, whose title and message go to standard output before their cancel
// button is pressed.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Host
    {
        static bool initialized;

        public static void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"{alert.Title}: {alert.Message}");
                alert.SetResult(false);
            });
        }

        /// <summary>
        /// Shows the app's main page, and each main page that it sets later.
        /// </summary>
        public static void Load(Application app)
        {
            var shown = app.MainPage;
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                {
                    shown?.SendDisappearing();
                    shown = app.MainPage;
                    Show(shown);
                }
            };
            Show(shown);
        }

        /// <summary>
        /// The page in front: a NavigationPage's current page, else the main page itself.
        /// </summary>
        public static Page ShownPage(Application app)
        {
            return (app.MainPage as NavigationPage)?.CurrentPage ?? app.MainPage;
        }

        static void Show(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    stack[stack.Count - 2].SendDisappearing();
                    Appear(e.Page);
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    Appear(navigation.CurrentPage);
                };
                Enable(page);
                Appear(navigation.CurrentPage);
            }
            else
            {
                Appear(page);
            }
        }

        static void Appear(Page page)
        {
            Enable(page);
            page.SendAppearing();
        }

        static void Enable(VisualElement element)
        {
            typeof(VisualElement).GetProperty(nameof(VisualElement.IsPlatformEnabled)).SetValue(element, true);
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;

        public string RuntimePlatform => "FormsHost";

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            // Runs the action at once on the calling thread, unlike a phone's platform, which
            // queues it for the UI thread.
            action();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            // The callback runs on thread-pool threads, not on the UI thread where a phone's
            // platform runs Device.StartTimer callbacks.
            timer = new Timer(_ =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, null, interval, interval);
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 16;
            }
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every view measures as zero size here, whereas a phone's renderer measures its
            // native control.
            return new SizeRequest(new Size(0, 0));
        }

        public Ticker CreateTicker()
        {
            // A phone's platform supplies a ticker, so any animation started here throws instead
            // of running.
            throw new NotSupportedException("No animations on a headless host.");
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            throw new NotSupportedException("No network images on a headless host.");
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            throw new NotSupportedException("No isolated storage on a headless host.");
        }

        public void OpenUriAction(Uri uri)
        {
            throw new NotSupportedException("No browser on a headless host.");
        }

        public void QuitApplication()
        {
        }
    }
}
