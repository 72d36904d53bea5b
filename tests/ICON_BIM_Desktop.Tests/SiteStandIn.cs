using GalaSoft.MvvmLight.Threading;
using ICON_BIM_Desktop.ViewModel;
using ICON_BIM_Desktop.Web;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ICON_BIM_Desktop.Tests
{
    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteStandIn>
    {
    }

    /// <summary>
    /// Builds and starts stubs/Site on a free local port for the tests of one run.
    /// </summary>
    public sealed class SiteStandIn : IDisposable
    {
        public const string Email = "user@example.com";
        public const string Password = "library-pass";
        private readonly Process process;

        public SiteStandIn()
        {
            string project = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(project, "stubs", "Site")))
            {
                project = Path.GetDirectoryName(project);
            }
            project = Path.Combine(project, "stubs", "Site");
            Dotnet("build \"" + project + "\" -c Release -o \"" + Path.Combine(project, "bin", "tests") + "\"").WaitForExit();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            process = Dotnet("\"" + Path.Combine(project, "bin", "tests", "Site.dll") + "\" --urls " + Url);
            // What the App's resources do at start: register the view models.
            new ViewModelLocator();
            using (var client = new HttpClient())
            {
                for (int i = 0; ; i++)
                {
                    try
                    {
                        client.GetAsync(Url + "feedback").Result.EnsureSuccessStatusCode();
                        return;
                    }
                    catch (Exception) when (i < 300)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
        }

        public string Url { get; }

        private static Process Dotnet(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("dotnet", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public void Dispose()
        {
            process.Kill();
        }

        /// <summary>
        /// A MainViewModel started with its library and search-results folders in a new temporary
        /// folder, which Library names.
        /// </summary>
        public MainViewModel NewViewModel()
        {
            Library = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Properties.Settings.Default.LocalLibrary = Path.Combine(Library, "Local Library");
            Properties.Settings.Default.SearchResults = Path.Combine(Library, "Search Results");
            return new MainViewModel();
        }

        public string Library { get; private set; }

        /// <summary>
        /// Signs in as the program does once DoSignIn has succeeded: the site's API, then
        /// PostLoginSetup (DoSignIn itself sets App.IsSignedIn, and App is WPF).
        /// </summary>
        public async Task SignIn(MainViewModel vm)
        {
            vm.Site = Url;
            vm.Email = Email;
            vm.Password = Password;
            Queries.SetUris(Url);
            Assert.True(await ICONAPI.SignIn(Email, Password));
            await (Task)typeof(MainViewModel).GetMethod("PostLoginSetup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);
        }
    }

    /// <summary>
    /// Stands in for the WPF message loop: test bodies run on one thread, the one DispatcherHelper
    /// was initialised on, and every await comes back to it, as in the program.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Exception unhandled;

        static UiThread()
        {
            new Thread(() =>
            {
                SetSynchronizationContext(new UiThread());
                DispatcherHelper.Initialize();
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        unhandled = e;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Add(() => d(state));
        }

        public static Task Run(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            queue.Add(async () =>
            {
                try
                {
                    await body();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits for what a command started to finish, as the user waits for the window to change.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (int i = 0; !condition(); i++)
            {
                if (unhandled != null || i > 500)
                {
                    throw new Exception("The command did not finish", unhandled);
                }
                await Task.Delay(20);
            }
        }
    }
}
