/*
 * Drives the launcher's main window through its real startup on the test thread. WithForm installs
 * a WinForms synchronization context, shows the form and reads its private view by reflection. It
 * then pumps messages until the patch check has failed and the start button reads Retry, runs the
 * test body, and always closes the window and restores the previous context. The site is either
 * not answering, answering JSON from a TestServer, or answering 500 to everything. Pump never
 * fails by itself, so the assertions that follow each wait report a timeout.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Metin2Launcher.Localization;
using Metin2Launcher.UI;
using Xunit;

// The window's tests pump WinForms messages on their own thread; other tests' forms on other
// threads at the same time would share Mono's one X11 connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Metin2Launcher.Tests
{
    // The launcher's window as Program starts it, against a site on the port the tests'
    // App.config names (18765). No manifest is ever served, so nothing is patched or started.
    public class MainFormTests
    {
        private const int Port = 18765;

        /// <summary>
        /// Reads a private instance field by name; a misspelt name makes GetField return null, and
        /// the GetValue call then throws NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs DoEvents so queued awaits and timers on this thread progress, sleeping 20 ms
        /// between checks, and gives up silently after 20 seconds.
        /// </summary>
        private static void Pump(Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        // xunit's own context would send the form's awaits to other threads, and WinForms only
        // installs its context where there is none.
        private static void WithForm(Action<MainForm, LauncherView> test)
        {
            // Kept so the finally block can hand the thread back to the context xunit had before,
            // for the tests that run on it next.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new MainForm();
            try
            {
                form.Show();
                // The view is a private field of MainForm, hence the reflection read.
                LauncherView view = Field<LauncherView>(form, "view");
                // The patch check ends last: the manifest fails, and the start button offers Retry.
                Pump(() => view.BtnStart.Text == LocalizationManager.Get("Retry"));
                // The test body starts only once the patch check has settled; site replies may
                // still be arriving, so bodies pump again for what they need.
                test(form, view);
            }
            finally
            {
                // Close and Dispose run even when an assertion throws, so no window outlives its
                // test.
                form.Close();
                form.Dispose();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Waits for the empty-news line first, because the news call can fail after Retry already
        /// shows; the form must still be open and visible afterwards.
        /// </summary>
        private static void AssertSiteLeftOut(MainForm form, LauncherView view)
        {
            Pump(() => Field<TextWidget>(view, "_emptyNews").Visible);
            Assert.False(form.IsDisposed);
            Assert.True(form.Visible);
            TextWidget empty = Field<TextWidget>(view, "_emptyNews");
            Assert.True(empty.Visible);
            Assert.Equal(LocalizationManager.Get("NoNews"), empty.Text);
            Assert.Empty(view.NewsRows.Children);
            // No events reply: the panel stays as built, without rows or the NoEvents line.
            Assert.Empty(view.EventRows.Children);
        }

        [Fact]
        public void Start_WithNothingAnswering_ShowsTheTextsAndOffersRetry()
        {
            WithForm((form, view) =>
            {
                Assert.Equal(LocalizationManager.Get("NavHome"), view.NavHome.Text);
                Assert.Equal(LocalizationManager.Get("NavSupport"), view.NavSupport.Text);
                Assert.Equal(LocalizationManager.Get("News"), view.PanelNews.Heading);
                Assert.Equal(LocalizationManager.Get("Events"), view.PanelEvents.Heading);
                Assert.Equal(LocalizationManager.Get("PlayersInGame"), view.FactOnline.Caption);
                Assert.Equal(LocalizationManager.Get("Characters"), view.FactCharacters.Caption);
                // Either value passes because the status call may not have failed yet when Retry
                // appears.
                Assert.Contains(view.FactServer.Value, new[] { "…", LocalizationManager.Get("ServerClosed") });
                Assert.Equal(LocalizationManager.Get("Retry"), view.BtnStart.Text);
                Assert.True(view.BtnStart.Enabled);
                AssertSiteLeftOut(form, view);
            });
        }

        [Fact]
        public void Site_FillsNewsFactsEventsAndTheLaunchCountdown()
        {
            // Round-trip format with the local offset, two hours ahead, so the countdown begins at
            // about 01:59 and still starts with "01:5" after the waits below.
            string at = DateTimeOffset.Now.AddHours(2).ToString("o");
            // Istanbul is ahead of UTC: a late-evening time without an offset keeps its own day.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Clearing the cached data makes TimeZoneInfo.Local read TZ again, so the form parses
            // dates as Istanbul time. Worked case: "2025-06-01 22:30:00" taken as UTC would become
            // 01:30 on 2 June (+3), but it must show as 01.06.2025.
            Environment.SetEnvironmentVariable("TZ", "Europe/Istanbul");
            TimeZoneInfo.ClearCachedData();
            try
            {
                // The fixed port is the one the form reads from App.config, so this server is the
                // site the window calls.
                using (var server = new TestServer(Port))
                {
                    server.Handle = path =>
                    {
                        if (path.StartsWith("/api/news"))
                            return TestServer.Text("[{\"title\":\"Patch 2\",\"slug\":\"p2\",\"category\":\"yama\",\"created_at\":\"2025-06-03T10:00:00Z\"},"
                                + "{\"title\":\"Summer event\",\"slug\":\"se\",\"category\":\"etkinlik\",\"created_at\":\"2025-06-02T10:00:00Z\"},"
                                + "{\"title\":\"Welcome\",\"slug\":\"w\",\"category\":\"duyuru\",\"created_at\":\"2025-06-01 22:30:00\"}]");
                        // Visibility flags decide the facts: accounts hidden shows "—" instead of
                        // 700, characters shown gives "310", card_online gives the online total
                        // "42".
                        if (path == "/api/status")
                            return TestServer.Text("{\"server_online\":true,\"online\":{\"total\":42},\"accounts\":700,\"characters\":310,"
                                + "\"visibility\":{\"card_online\":true,\"accounts\":false,\"characters\":true}}");
                        if (path == "/api/info")
                            return TestServer.Text("{\"tagline\":\"Ride again\",\"socials\":{\"discord\":\"discord.gg/melberen\"},"
                                + "\"launch\":{\"enabled\":true,\"at\":\"" + at + "\",\"title\":\"OPENING\"}}");
                        // With "now" at 12:00 on 1 June, Double drop (10:00 to 14:00) is running
                        // and must come first and be active. Boss rush on 2 June comes second and
                        // inactive, although the JSON lists it first.
                        if (path == "/api/events")
                            return TestServer.Text("{\"now\":\"2025-06-01 12:00:00\",\"events\":["
                                + "{\"name\":\"Boss rush\",\"start\":\"2025-06-02 20:00:00\",\"end\":\"2025-06-02 22:00:00\"},"
                                + "{\"name\":\"Double drop\",\"start\":\"2025-06-01 10:00:00\",\"end\":\"2025-06-01 14:00:00\"}]}");
                        // Everything else, including the manifest, gets 404, so patching still
                        // ends on Retry.
                        return TestServer.Text("", 404);
                    };

                    WithForm((form, view) =>
                    {
                        // The four site calls finish independently, so the wait covers all of
                        // their effects together.
                        Pump(() => view.NewsRows.Children.Count == 3 && view.EventRows.Children.Count == 2
                            && view.FactServer.Value == LocalizationManager.Get("ServerOpen") && view.Launch.Visible);

                        Assert.Equal(new[] { "Patch 2", "Summer event", "Welcome" },
                            view.NewsRows.Children.Cast<NewsRow>().Select(r => r.Text));
                        Assert.Equal("01.06.2025", view.NewsRows.Children.Cast<NewsRow>().Last().When);
                        // The feature shows the newest item, the first one the site returned.
                        Assert.Equal("Patch 2", Field<string>(view.Feature, "_title"));

                        Assert.Equal("42", view.FactOnline.Value);
                        Assert.Equal("—", view.FactAccounts.Value);
                        Assert.Equal("310", view.FactCharacters.Value);
                        Assert.Equal("Ride again", view.Tagline.Text);
                        Assert.False(view.BtnDiscord.Visible);

                        EventRow[] events = view.EventRows.Children.Cast<EventRow>().ToArray();
                        Assert.True(events[0].Active);
                        Assert.Equal("Double drop", events[0].Text);
                        Assert.False(events[1].Active);
                        Assert.Equal("Boss rush", events[1].Text);

                        Assert.Equal("OPENING", view.Launch.Title);
                        string time = view.Launch.Time;
                        Assert.StartsWith("01:5", time);
                        // The countdown must tick on its own; waiting until the text changes
                        // proves a timer keeps updating it.
                        Pump(() => view.Launch.Time != time);
                        Assert.NotEqual(time, view.Launch.Time);
                    });
                }
            }
            finally
            {
                // Putting back a null value removes TZ again; the cache is cleared once more so
                // later tests see the original zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void SiteAnswering500_LeavesTheWindowUpWithoutNewsOrEvents()
        {
            using (var server = new TestServer(Port))
            {
                // Every path answers 500, the manifest included.
                server.Handle = path => TestServer.Text("", 500);
                WithForm((form, view) =>
                {
                    // Every call (the four site ones and the manifest) has been answered.
                    Pump(() => server.Requests >= 5);
                    AssertSiteLeftOut(form, view);
                });
            }
        }
    }
}
