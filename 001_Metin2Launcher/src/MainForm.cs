/*
 * Runs the launcher window. On load it starts the site queries for info, news, status and events
 * without awaiting them, starts a 30-second refresh timer, and then awaits the patch run. The
 * patch result picks a StartButtonMode, and BtnStart_Click dispatches on that mode; Play mode also
 * starts an auto-start countdown that launches the game. _news and _slideIndex are shared by the
 * news rows, the slider timer and the feature click. _patching gates the repair button and the
 * scene animation, and the speed fields carry a smoothed download rate from one progress report to
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Metin2Launcher.Config;
using Metin2Launcher.Localization;
using Metin2Launcher.Logging;
using Metin2Launcher.Models;
using Metin2Launcher.Services;
using Metin2Launcher.UI;

namespace Metin2Launcher
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Used only by ApplyWindowCorners to ask the desktop window manager for small rounded
        /// corners on the borderless window.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_ROUNDSMALL = 3;

        /// <summary>
        /// OR-ed into the class style in CreateParams so that the borderless form still gets a
        /// shadow.
        /// </summary>
        private const int CS_DROPSHADOW = 0x00020000;

        private readonly LauncherSettings _settings;
        private readonly PatchOrchestrator _orchestrator;
        private readonly SiteApiService _site;
        private readonly GameLauncherService _gameLauncher = new GameLauncherService();
        /// <summary>
        /// Holds "key|first argument" strings that AppendLog has already written. It is cleared at
        /// the start of every patch run, so each run logs each entry once.
        /// </summary>
        private readonly HashSet<string> _loggedEntries = new HashSet<string>();

        /// <summary>
        /// Replaced as a whole by LoadNewsAsync. Slide indexes and news row indexes both point into
        /// this list.
        /// </summary>
        private List<SiteNewsItem> _news = new List<SiteNewsItem>();
        /// <summary>
        /// Keyed by news slug, with "" used for a null slug. A key holding null means the image is
        /// being fetched or came back empty, so ShowSlide does not request it again.
        /// </summary>
        private readonly Dictionary<string, Image> _newsImages = new Dictionary<string, Image>();
        /// <summary>
        /// Advances the feature slide every 6 s. ShowSlide restarts it, so a manually chosen slide
        /// also stays up for the full interval.
        /// </summary>
        private readonly System.Windows.Forms.Timer _sliderTimer = new System.Windows.Forms.Timer { Interval = 6000 };
        /// <summary>
        /// Fires every 30 s. RefreshTimer_Tick reloads status on every tick and reloads the slower
        /// data on every tenth tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer _refreshTimer = new System.Windows.Forms.Timer { Interval = 30000 };
        private readonly System.Windows.Forms.Timer _countdownTimer = new System.Windows.Forms.Timer { Interval = 1000 };
        /// <summary>
        /// Runs only while the launch card is visible. UpdateLaunchCard turns it on and off itself.
        /// </summary>
        private readonly System.Windows.Forms.Timer _launchTimer = new System.Windows.Forms.Timer { Interval = 1000 };
        /// <summary>
        /// Measures the time between speed samples in SampleSpeed.
        /// </summary>
        private readonly Stopwatch _speedWatch = new Stopwatch();

        /// <summary>
        /// Starts as Busy. BtnStart_Click has no Busy case, so clicks before the first patch result
        /// do nothing.
        /// </summary>
        private StartButtonMode _startButtonMode = StartButtonMode.Busy;
        private int _slideIndex;
        private int _refreshTicks;
        private int _countdown;
        /// <summary>
        /// True for the whole of RunPatchCheckAsync. It keeps the scene animating and blocks
        /// BtnRepair_Click.
        /// </summary>
        private bool _patching;
        private bool _active;
        private string _discordUrl;
        /// <summary>
        /// Null when the site reports no enabled launch or its time cannot be parsed. In that case
        /// the launch card stays hidden.
        /// </summary>
        private DateTimeOffset? _launchAt;
        /// <summary>
        /// Completed-byte count at the previous speed sample. SampleSpeed subtracts it from the
        /// next count.
        /// </summary>
        private long _speedSampleBytes;
        /// <summary>
        /// Smoothed download rate. A value of 0 or less means no sample has been taken yet;
        /// FormatSpeed then shows a dash and TimeLeft returns null.
        /// </summary>
        private double _bytesPerSecond;

        public MainForm()
        {
            // Must run first, because every line below uses view or notifyIcon.
            InitializeComponent();

            new SelfUpdateService().CleanupPreviousVersion();

            _settings = new LauncherSettings();
            _orchestrator = new PatchOrchestrator(_settings);
            _site = new SiteApiService(_settings.SiteUrl, TimeSpan.FromSeconds(15));

            // If extraction fails, the form keeps its default icon, and the tray icon copies
            // whichever icon the form has.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
            notifyIcon.Icon = Icon;

            ApplyTexts();
            ShowPlaceholderSlide();

            // Clicking a pager dot jumps straight to that slide.
            view.Feature.DotClicked += index => ShowSlide(index);
            view.Feature.Click += (s, e) =>
            {
                // A click on a dot is handled by HandleDots. Any other click opens the current
                // item. While _news is empty, the index check passes null, and OpenNews then opens
                // the general news page.
                if (!view.Feature.HandleDots(view.Scene.PointToClient(Cursor.Position)))
                    OpenNews(_news.Count > _slideIndex ? _news[_slideIndex] : null);
            };
            // Wraps around, so with 3 items the order is 0, 1, 2, 0. Math.Max avoids a modulo by
            // zero when _news is empty; ShowSlide then returns at once.
            _sliderTimer.Tick += (s, e) => ShowSlide((_slideIndex + 1) % Math.Max(1, _news.Count));
            _refreshTimer.Tick += RefreshTimer_Tick;
            _countdownTimer.Tick += CountdownTimer_Tick;
            _launchTimer.Tick += (s, e) => UpdateLaunchCard();

            // Animation is re-evaluated on every change of focus, visibility or size.
            Activated += (s, e) => { _active = true; UpdateAnimation(); };
            Deactivate += (s, e) => { _active = false; UpdateAnimation(); };
            VisibleChanged += (s, e) => UpdateAnimation();
            Resize += (s, e) => UpdateAnimation();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                // Adds the drop-shadow class style on top of the base parameters.
                CreateParams cp = base.CreateParams;
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        private void UpdateAnimation()
        {
            // Animates only while the window is shown and not minimized, and only when a patch is
            // running or the window has focus.
            view.Scene.Animate = Visible && WindowState != FormWindowState.Minimized && (_patching || _active);
        }

        /// <summary>
        /// Turkish maps to tr-TR and every other language to en-US. This culture drives number
        /// grouping, decimal marks and weekday names.
        /// </summary>
        private CultureInfo Culture => LocalizationManager.Current == Language.Turkish
            ? CultureInfo.GetCultureInfo("tr-TR")
            : CultureInfo.GetCultureInfo("en-US");

        /// <summary>
        /// Shorthand for a localized, formatted string.
        /// </summary>
        private static string T(string key, params object[] args)
        {
            return LocalizationManager.Get(key, args);
        }

        /// <summary>
        /// Fills every caption from the localization table and the server display name. The tagline
        /// may later be replaced by LoadSiteInfoAsync.
        /// </summary>
        private void ApplyTexts()
        {
            string name = _settings.ServerDisplayName;
            Text = name;
            view.Logo.Text = name.ToUpperInvariant();
            view.HeroEyebrow.Text = T("HeroEyebrow");
            view.Tagline.Text = T("HeroTagline");

            view.NavHome.Text = T("NavHome");
            view.NavRegister.Text = T("NavRegister");
            view.NavEvents.Text = T("NavEvents");
            view.NavRanking.Text = T("NavRanking");
            view.NavEp.Text = T("NavEp");
            view.NavSupport.Text = T("NavSupport");
            // Nav layout is recomputed after all six captions have been assigned.
            view.LayoutNav();

            view.BtnPresentation.Subtitle = T("PresentationHint");
            view.BtnPresentation.Title = T("Presentation");
            view.BtnDiscord.Title = "Discord";

            view.PanelNews.Heading = T("News");
            view.LnkAllNews.Text = T("AllNews");
            view.PanelEvents.Heading = T("Events");
            view.FactOnline.Caption = T("PlayersInGame");
            view.FactAccounts.Caption = T("Accounts");
            view.FactCharacters.Caption = T("Characters");
            view.FactServer.Caption = T("Server");
            // Null puts the server pill in its pending "…" state until the first status reply
            // arrives.
            SetServerPill(null);

            view.LblReady.Text = T("GameUpToDate");

            view.BtnMinimize.Tip = T("Minimize");
            view.BtnClose.Tip = T("Close");
            view.BtnConfig.Tip = T("GameSettings");
            view.BtnRepair.Tip = T("RepairFiles");

            // The server name is passed as a format argument to the tray "open" caption.
            miTrayOpen.Text = T("TrayOpen", name);
            miTrayExit.Text = T("TrayExit");
            notifyIcon.Text = name;
        }

        /// <summary>
        /// Any failure is swallowed, and the window then keeps the system's default corners.
        /// </summary>
        private void ApplyWindowCorners()
        {
            try
            {
                int pref = DWMWCP_ROUNDSMALL;
                DwmSetWindowAttribute(Handle, DWMWA_WINDOW_CORNER_PREFERENCE, ref pref, sizeof(int));
            }
            catch
            {
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Program.ShowWindowMessage brings the window back and is not passed on to the base
            // handler.
            if (m.Msg == Program.ShowWindowMessage)
            {
                ShowFromTray();
                return;
            }

            base.WndProc(ref m);
        }

        private void BtnMinimize_Click(object sender, EventArgs e) => WindowState = FormWindowState.Minimized;
        private void BtnClose_Click(object sender, EventArgs e) => ExitApplication();

        /// <summary>
        /// Stops the timers and the animation and hides the tray icon, so the icon does not stay in
        /// the tray after the window has closed.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            _countdownTimer.Stop();
            _launchTimer.Stop();
            view.Scene.Animate = false;
            notifyIcon.Visible = false;
        }

        private void ShowFromTray()
        {
            // A tray click, balloon click or window message can still arrive after the form is
            // disposed; in that case nothing happens.
            if (IsDisposed) return;
            Show();
            // Show alone does not restore a minimized window, so the window state is reset
            // explicitly.
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate();
            BringToFront();
        }

        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) ShowFromTray();
        }

        /// <summary>
        /// Stops the auto-start countdown and hides the tray icon before the form closes.
        /// </summary>
        private void ExitApplication()
        {
            _countdownTimer.Stop();
            notifyIcon.Visible = false;
            Close();
        }

        private void AppendLog(string key, params object[] args)
        {
            // The dedup key uses only the key and the first argument. Repeated "Downloading"
            // reports for the same file are therefore written once per run. Reports that differ
            // only in later arguments are collapsed into one entry, and a null first argument
            // becomes empty text.
            string entry = key + "|" + (args != null && args.Length > 0 ? args[0] : string.Empty);
            if (!_loggedEntries.Add(entry)) return;
            FileLogger.Log(LocalizationManager.Get(key, args));
        }

        /// <summary>
        /// The four site loads are not awaited. Each updates the view whenever it completes, in any
        /// order, while the patch check is awaited.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            ApplyWindowCorners();
            notifyIcon.Visible = true;

            LoadSiteInfoAsync();
            LoadNewsAsync();
            LoadStatusAsync();
            LoadEventsAsync();
            _refreshTimer.Start();

            await RunPatchCheckAsync();
        }

        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            // At 30 s per tick, status refreshes every 30 s, and events and site info refresh on
            // every tenth tick, which is every 300 s. News is loaded only once.
            _refreshTicks++;
            LoadStatusAsync();
            if (_refreshTicks % 10 == 0)
            {
                LoadEventsAsync();
                LoadSiteInfoAsync();
            }
        }

        private void OpenUrl(string url)
        {
            // Empty URLs, such as the Discord URL when none was provided, are ignored. A failure
            // to start the shell is swallowed.
            if (string.IsNullOrEmpty(url)) return;
            try { Process.Start(url); } catch { }
        }

        // ===================== NEWS =====================

        private void ShowPlaceholderSlide()
        {
            // Shows a slide count of 0 so that no pager dots appear before news arrives.
            view.Feature.SetSlide(null, null, Theme.BronzeFill, Theme.BronzeHi,
                _settings.ServerDisplayName, T("LoadingContent"), 0, 0);
        }

        private async Task LoadNewsAsync()
        {
            // Replaces the list used by the slider and the feature click. The code reads Count
            // directly, so it relies on the service returning a list rather than null.
            _news = await _site.GetNewsAsync(4);
            view.NewsRows.ClearChildren();

            if (_news.Count == 0)
            {
                // With no news, the empty-state text and a tagline slide are shown, and the slider
                // timer is not started.
                view.LayoutEmptyNews(T("NoNews"));
                view.Feature.SetSlide(null, null, Theme.BronzeFill, Theme.BronzeHi,
                    _settings.ServerDisplayName, T("HeroTagline"), 0, 0);
                return;
            }

            view.LayoutEmptyNews(null);
            // Rows start at the feature's top edge and are stacked to its right, 34 px tall with a
            // 2 px gap. Their tops are at y, y+36, y+72 and so on.
            const int rowH = 34;
            const int gap = 2;
            int y = view.Feature.Bounds.Y;

            int rowX = view.Feature.Bounds.Right + 6;
            // Each row ends 10 px inside the right edge of the news panel.
            int rowWidth = view.PanelNews.Bounds.Right - 10 - rowX;

            foreach (SiteNewsItem item in _news)
            {
                var look = CategoryLook(item.Category);
                NewsRow row = new NewsRow
                {
                    Text = item.Title,
                    Category = look.label,
                    CategoryFill = look.fill,
                    CategoryText = look.text,
                    When = RelativeTime(item.CreatedAt),
                    Bounds = new Rectangle(rowX, y, rowWidth, rowH),
                };
                // A per-item copy, so each row's click handler opens its own item.
                SiteNewsItem captured = item;
                row.Click += (s, e) => OpenNews(captured);
                view.NewsRows.Add(row);
                y += rowH + gap;
            }

            ShowSlide(0);
            // The slider only cycles when there is more than one item.
            if (_news.Count > 1) _sliderTimer.Start();
        }

        /// <summary>
        /// Selects the matching row, shows the slide at once with any cached image, and then
        /// fetches the cover image if it has never been requested. This is async void, so calls can
        /// overlap while an image downloads.
        /// </summary>
        private async void ShowSlide(int index)
        {
            if (_news.Count == 0) return;
            _slideIndex = index;
            SiteNewsItem item = _news[index];

            for (int i = 0; i < view.NewsRows.Children.Count; i++)
            {
                ((NewsRow)view.NewsRows.Children[i]).Selected = i == index;
            }

            Image cached;
            var look = CategoryLook(item.Category);
            string label = look.label;
            Color fill = look.fill;
            Color text = look.text;

            // cached stays null both when the slug is unknown and when it holds the in-flight null
            // marker.
            _newsImages.TryGetValue(item.Slug ?? "", out cached);
            view.Feature.SetSlide(cached, label, fill, text, item.Title, item.Summary, _news.Count, index);

            if (cached == null && !string.IsNullOrEmpty(item.CoverImage) && !_newsImages.ContainsKey(item.Slug ?? ""))
            {
                // The null marker is stored before the await, so a second call for the same slug
                // skips the download.
                _newsImages[item.Slug ?? ""] = null;
                Image image = await _site.GetImageAsync(item.CoverImage);
                _newsImages[item.Slug ?? ""] = image;
                // The slide is repainted only if the user or the timer has not moved on to another
                // slide during the download.
                if (image != null && _slideIndex == index)
                    view.Feature.SetSlide(image, label, fill, text, item.Title, item.Summary, _news.Count, index);
            }

            // Restarting gives the newly shown slide a full 6 s, whether it was chosen by a click
            // or by the timer.
            if (_sliderTimer.Enabled)
            {
                _sliderTimer.Stop();
                _sliderTimer.Start();
            }
        }

        /// <summary>
        /// Falls back to the news index when there is no item or no slug. Otherwise the slug is
        /// escaped into a path segment, so "yeni sezon" becomes NewsUrl + "/yeni%20sezon".
        /// </summary>
        private void OpenNews(SiteNewsItem item)
        {
            if (item == null || string.IsNullOrEmpty(item.Slug))
            {
                OpenUrl(_settings.NewsUrl);
                return;
            }
            OpenUrl($"{_settings.NewsUrl}/{Uri.EscapeDataString(item.Slug)}");
        }

        /// <summary>
        /// Only three category strings are recognized. Any other value, including null, is styled
        /// as an announcement.
        /// </summary>
        private static (string label, Color fill, Color text) CategoryLook(string category)
        {
            switch (category)
            {
                case "yama": return (T("CatPatch"), Theme.SkyFill, Theme.SkyText);
                case "etkinlik": return (T("CatEvent"), Theme.EmeraldFill, Theme.EmeraldText);
                case "itemshop": return (T("CatShop"), Theme.AmberFill, Theme.AmberText);
                default: return (T("CatAnnouncement"), Theme.BronzeFill, Theme.BronzeHi);
            }
        }

        /// <summary>
        /// Converts to UTC before subtracting, so a value of Unspecified kind is treated as local
        /// time. For example, 90 minutes gives HoursAgo 1 and 45 hours gives DaysAgo 1.
        /// </summary>
        private static string RelativeTime(DateTime? createdAt)
        {
            if (createdAt == null) return "";
            DateTime created = createdAt.Value.ToUniversalTime();
            TimeSpan diff = DateTime.UtcNow - created;
            if (diff.TotalMinutes < 1) return T("JustNow");
            if (diff.TotalHours < 1) return T("MinutesAgo", (int)diff.TotalMinutes);
            if (diff.TotalDays < 1) return T("HoursAgo", (int)diff.TotalHours);
            // Items 30 days old or more show a date instead of a day count: the local day of the
            // same instant the difference was taken from.
            if (diff.TotalDays < 30) return T("DaysAgo", (int)diff.TotalDays);
            return created.ToLocalTime().ToString("dd.MM.yyyy");
        }

        // ===================== STATUS =====================

        private async Task LoadStatusAsync()
        {
            // A null status leaves the previously shown facts in place.
            SiteStatus status = await _site.GetStatusAsync();
            if (status == null) return;

            // If the visibility block is missing, a default SiteStatusVisibility is used.
            SiteStatusVisibility v = status.Visibility ?? new SiteStatusVisibility();
            SetServerPill(status.ServerOnline);

            // The online count needs the server to be up, the card to be enabled and a total to be
            // present. N0 formats 12345 as "12,345" in en-US and "12.345" in tr-TR.
            view.FactOnline.Value = status.ServerOnline && v.CardOnline && status.Online?.Total != null
                ? status.Online.Total.Value.ToString("N0", Culture) : "—";

            view.FactAccounts.Value = v.Accounts && status.Accounts != null
                ? status.Accounts.Value.ToString("N0", Culture) : "—";
            view.FactCharacters.Value = v.Characters && status.Characters != null
                ? status.Characters.Value.ToString("N0", Culture) : "—";
        }

        /// <summary>
        /// Shows three states: true is open (green), false is closed (red), and null is pending,
        /// shown as "…" in muted text.
        /// </summary>
        private void SetServerPill(bool? online)
        {
            FactItem fact = view.FactServer;
            if (online == true)
            {
                fact.Value = T("ServerOpen");
                fact.ValueColor = Theme.EmeraldText;
                fact.Dot = Theme.EmeraldDot;
            }
            else
            {
                fact.Value = online == false ? T("ServerClosed") : "…";
                fact.ValueColor = online == false ? Theme.DangerText : Theme.Muted;
                fact.Dot = online == false ? Theme.Danger : Theme.Dim;
            }
        }

        /// <summary>
        /// A null reply changes nothing. A blank tagline keeps the localized default.
        /// </summary>
        private async Task LoadSiteInfoAsync()
        {
            SiteInfo info = await _site.GetInfoAsync();
            if (info == null) return;

            if (!string.IsNullOrWhiteSpace(info.Tagline))
                view.Tagline.Text = info.Tagline;

            // Only absolute http or https links are accepted. Anything else clears _discordUrl and
            // hides the button.
            _discordUrl = IsWebUrl(info.Socials?.Discord) ? info.Socials.Discord : null;
            view.BtnDiscord.Visible = !string.IsNullOrWhiteSpace(_discordUrl);

            SiteLaunch launch = info.Launch;
            // The launch time is parsed with the invariant culture. A value without an offset is
            // taken as local time.
            _launchAt = launch != null && launch.Enabled
                && DateTimeOffset.TryParse(launch.At, CultureInfo.InvariantCulture,
                    DateTimeStyles.AssumeLocal, out DateTimeOffset parsed) ? parsed : (DateTimeOffset?)null;
            // A blank title from the site falls back to the localized default.
            view.Launch.Title = string.IsNullOrWhiteSpace(launch?.Title) ? T("LaunchTitle") : launch.Title;
            UpdateLaunchCard();
        }

        /// <summary>
        /// "discord.gg/x" is not absolute and "mailto:x" is not a web scheme, so both return false.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            return !string.IsNullOrWhiteSpace(url)
                && Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void UpdateLaunchCard()
        {
            // A past or missing launch time gives a non-positive remaining span, which hides the
            // card and stops the timer.
            TimeSpan remaining = _launchAt == null ? TimeSpan.Zero : _launchAt.Value - DateTimeOffset.Now;
            bool show = remaining > TimeSpan.Zero;
            view.Launch.Visible = show;
            _launchTimer.Enabled = show;
            if (!show) return;

            // A remainder of one day or more uses the day format; 1 day 2:03:04 passes (1, 2, 3,
            // 4). Anything shorter is shown as a clock, so 5 hours becomes "05:00:00".
            view.Launch.Time = remaining.TotalDays >= 1
                ? T("LaunchDays", (int)remaining.TotalDays, remaining.Hours, remaining.Minutes, remaining.Seconds)
                : $"{remaining.Hours:00}:{remaining.Minutes:00}:{remaining.Seconds:00}";
        }

        private async Task LoadEventsAsync()
        {
            // A null reply leaves the current rows in place.
            SiteEvents data = await _site.GetEventsAsync();
            if (data == null) return;

            view.EventRows.ClearChildren();

            DateTime now;
            // "Now" is taken from the server's reported time when it parses, so active and
            // upcoming are judged on the server's clock. Otherwise local time is used.
            if (!TryParseServerTime(data.Now, out now)) now = DateTime.Now;

            // Events whose start time cannot be parsed are dropped. An unparsable end becomes
            // MinValue, so that event can never count as active but can still be listed as
            // upcoming.
            var all = (data.Events ?? new List<SiteEvent>())
                .Select(ev => new { Event = ev, Start = TryParseServerTime(ev.Start, out DateTime s) ? s : DateTime.MinValue,
                    End = TryParseServerTime(ev.End, out DateTime e) ? e : DateTime.MinValue })
                .Where(x => x.Start != DateTime.MinValue)
                .ToList();

            // Active events are sorted by the soonest end and listed first. Upcoming events are
            // sorted by the soonest start and follow them.
            var active = all.Where(x => x.Start <= now && x.End > now).OrderBy(x => x.End).ToList();
            var upcoming = all.Where(x => x.Start > now).OrderBy(x => x.Start).ToList();

            Rectangle r = view.PanelEvents.Bounds;
            int itemX = r.X + 12;
            int itemW = r.Width - 24;
            // Rows start 44 px below the panel's top, 12 px in from each side, and must end at
            // least 8 px above its bottom.
            int top = r.Y + 44;
            int maxBottom = r.Bottom - 8;

            int y = top;
            foreach (var entry in active.Select(a => new { Item = a, Active = true }).Concat(upcoming.Select(u => new { Item = u, Active = false })))
            {
                var (start, end, onlyStart) = (entry.Item.Start, entry.Item.End, entry.Item.Event.OnlyStart);
                int itemHeight = EventRow.HeightFor(entry.Active);
                // The loop stops at the first row that does not fit, so every later event is left
                // out.
                if (y + itemHeight > maxBottom) break;

                // Only-start events show one time, such as "20:00". Others show a range, such as
                // "20:00 – 22:00".
                string range = onlyStart
                    ? start.ToString("HH:mm")
                    : start.ToString("HH:mm") + " – " + end.ToString("HH:mm");

                EventRow row = new EventRow
                {
                    Text = entry.Item.Event.Name,
                    When = entry.Active
                        ? range
                        : DayLabel(start, now) + " · " + range,
                    Active = entry.Active,
                    ActiveCaption = T("EventActive"),
                    Bounds = new Rectangle(itemX, y, itemW, itemHeight),
                };
                view.EventRows.Add(row);
                y += itemHeight + 4;
            }

            // A placeholder is shown when there are no events or none of them fit.
            if (view.EventRows.Children.Count == 0)
            {
                view.EventRows.Add(new TextWidget
                {
                    Text = T("NoEvents"),
                    Font = Fonts.Body,
                    Bounds = new Rectangle(itemX, top, itemW, 24),
                });
            }
        }

        /// <summary>
        /// Accepts only this exact format. Null or any other layout returns false, and a parsed
        /// value has Unspecified kind.
        /// </summary>
        private static bool TryParseServerTime(string value, out DateTime result)
        {
            return DateTime.TryParseExact(value, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out result);
        }

        private string DayLabel(DateTime start, DateTime now)
        {
            // Counts calendar days rather than elapsed hours. An event at 00:30 tomorrow, seen at
            // 23:00 today, is therefore 1.
            int diff = (start.Date - now.Date).Days;
            if (diff == 0) return T("Today");
            if (diff == 1) return T("Tomorrow");
            // Two to six days ahead shows the weekday name in the UI culture, title-cased. A week
            // or more ahead falls through to "dd.MM".
            if (diff < 7) return Culture.TextInfo.ToTitleCase(start.ToString("dddd", Culture));
            return start.ToString("dd.MM");
        }

        // ===================== PATCH =====================

        private async Task RunPatchCheckAsync()
        {
            // The flag and the disabled repair button cover the whole run. The finally block
            // restores both even if the core throws.
            _patching = true;
            view.BtnRepair.Enabled = false;
            UpdateAnimation();
            try
            {
                await RunPatchCheckCoreAsync();
            }
            finally
            {
                _patching = false;
                view.BtnRepair.Enabled = true;
                UpdateAnimation();
            }
        }

        /// <summary>
        /// Resets the footer, bars, labels, speed state and log dedup, then runs the orchestrator.
        /// The result is checked in order: self-update, manifest failure, file failures (in use,
        /// then permission, then other), and finally success.
        /// </summary>
        private async Task RunPatchCheckCoreAsync()
        {
            _loggedEntries.Clear();
            StopCountdown();
            ShowProgressFooter();
            SetStartButtonMode(StartButtonMode.Busy, false);
            view.SetStatusWide(false);
            view.LblCurrentFile.ForeColor = Theme.Muted;
            view.LblCurrentFile.Text = T("Preparing");
            view.LblFileInfo.Text = "";
            view.LblTotalPercent.Text = T("TotalPercent", 0);
            view.LblTotalBytes.Text = "";
            view.BarTotal.Value = 0;
            view.BarFile.Value = 0;
            _speedWatch.Reset();
            _speedSampleBytes = 0;
            _bytesPerSecond = 0;

            // Created on the UI thread, so OnPatchProgress runs on the UI thread and can touch
            // controls directly.
            var progress = new Progress<PatchProgressInfo>(OnPatchProgress);
            PatchRunResult run;
            try
            {
                run = await _orchestrator.RunAsync(progress, CancellationToken.None);
            }
            catch (Exception ex)
            {
                // Any exception is turned into a manifest-unreachable result, so the user gets the
                // error text and a Retry button.
                FileLogger.LogException(nameof(RunPatchCheckAsync), ex);
                run = PatchRunResult.ManifestUnreachable(ex.Message);
            }

            if (run.SelfUpdateApplied)
            {
                // A self-update was applied, so this instance closes.
                ExitApplication();
                return;
            }

            if (run.ManifestFailed)
            {
                AppendLog("ManifestUnreachable", run.ErrorMessage);
                ShowError(T("ManifestUnreachable", run.ErrorMessage));
                SetStartButtonMode(StartButtonMode.Retry, true);
                return;
            }

            if (run.FilesFailed > 0)
            {
                if (run.FileInUse)
                {
                    string inUse = string.IsNullOrEmpty(run.HeldBy)
                        ? T("FileInUse") : T("FileInUseBy", run.HeldBy);
                    FileLogger.Log(inUse);
                    ShowError(inUse);
                    SetStartButtonMode(StartButtonMode.Retry, true);
                    return;
                }

                if (run.PermissionDenied)
                {
                    AppendLog("PermissionDeniedBlocked");
                    ShowError(T("PermissionDeniedBlocked"));
                    // The admin button is enabled only when not already elevated. An elevated
                    // process that is still denied shows it disabled.
                    SetStartButtonMode(StartButtonMode.RunAsAdmin, !IsRunningAsAdministrator());
                    return;
                }

                AppendLog("FilesFailedBlocked", run.FilesFailed);
                ShowError(T("FilesFailedBlocked", run.FilesFailed));
                SetStartButtonMode(StartButtonMode.Retry, true);
                return;
            }

            // Only a run with no failed files reaches the ready footer and the auto-start
            // countdown.
            ShowReadyFooter();
            SetStartButtonMode(StartButtonMode.Play, true);
            StartCountdown();
        }

        private void OnPatchProgress(PatchProgressInfo info)
        {
            AppendLog(info.StatusKey, info.StatusArgs);

            // Both percentages are clamped to 0–100 before they reach the bars.
            int total = Math.Max(0, Math.Min(100, info.PercentComplete));
            view.BarTotal.Value = total;
            view.LblTotalPercent.Text = T("TotalPercent", total);

            // Download reports carry the file name as their first argument and also update the
            // file bar, the speed and the byte totals. Other reports only replace the status line.
            if (info.StatusKey == "Downloading" && info.StatusArgs.Length > 0)
            {
                view.LblCurrentFile.Text = T("DownloadingFile", info.StatusArgs[0]);

                int filePercent = Math.Max(0, Math.Min(100, info.FilePercentComplete));
                view.BarFile.Value = filePercent;

                SampleSpeed(info.CompletedBytes);
                view.LblFileInfo.Text = T("FileProgress", filePercent, FormatSpeed(_bytesPerSecond));

                if (info.TotalBytes > 0)
                {
                    // The time left is appended only when a speed is known, for example "… ·
                    // TimeLeftMin".
                    string bytes = T("TotalBytes", FormatBytes(info.CompletedBytes), FormatBytes(info.TotalBytes));
                    string remaining = TimeLeft(info.TotalBytes - info.CompletedBytes);
                    view.LblTotalBytes.Text = remaining == null ? bytes : bytes + " · " + remaining;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(info.StatusKey))
                    view.LblCurrentFile.Text = T(info.StatusKey, info.StatusArgs);
            }
        }

        /// <summary>
        /// The first call only starts the watch and records a baseline. Later calls are ignored
        /// until at least 1 s has passed, and then the new rate is blended 60/40 with the old one.
        /// Example: an old rate of 1,000,000 B/s, then 2,000,000 bytes in 1.25 s gives 1,600,000,
        /// which blends to 1,240,000 B/s.
        /// </summary>
        private void SampleSpeed(long completedBytes)
        {
            if (!_speedWatch.IsRunning)
            {
                _speedWatch.Start();
                _speedSampleBytes = completedBytes;
                return;
            }

            double seconds = _speedWatch.Elapsed.TotalSeconds;
            if (seconds < 1) return;

            double instant = (completedBytes - _speedSampleBytes) / seconds;
            _bytesPerSecond = _bytesPerSecond <= 0 ? instant : _bytesPerSecond * 0.6 + instant * 0.4;
            _speedSampleBytes = completedBytes;
            _speedWatch.Restart();
        }

        /// <summary>
        /// Uses binary units. 3,145,728 bytes gives "3 MB", and 1.5 GiB gives "1.5 GB" in en-US or
        /// "1,5 GB" in tr-TR.
        /// </summary>
        private string FormatBytes(long bytes)
        {
            if (bytes >= 1024L * 1024 * 1024)
                return (bytes / 1024.0 / 1024 / 1024).ToString("0.0", Culture) + " GB";
            if (bytes >= 1024L * 1024)
                return (bytes / 1024.0 / 1024).ToString("0", Culture) + " MB";
            return (bytes / 1024.0).ToString("0", Culture) + " KB";
        }

        private string FormatSpeed(double bytesPerSecond)
        {
            // The per-second suffix follows the language, and anything under 1 MB/s is shown in
            // KB.
            string suffix = LocalizationManager.Current == Language.Turkish ? "/sn" : "/s";
            if (bytesPerSecond <= 0) return "—";
            if (bytesPerSecond >= 1024 * 1024)
                return (bytesPerSecond / 1024.0 / 1024).ToString("0.0", Culture) + " MB" + suffix;
            return (bytesPerSecond / 1024.0).ToString("0", Culture) + " KB" + suffix;
        }

        /// <summary>
        /// Returns null when no speed is known or nothing remains. At 1 MB/s, 30 MB gives
        /// TimeLeftSec 30, and 150 s rounds up to TimeLeftMin 3.
        /// </summary>
        private string TimeLeft(long remainingBytes)
        {
            if (_bytesPerSecond <= 0 || remainingBytes <= 0) return null;
            double seconds = remainingBytes / _bytesPerSecond;
            return seconds < 60
                ? T("TimeLeftSec", (int)Math.Ceiling(seconds))
                : T("TimeLeftMin", (int)Math.Ceiling(seconds / 60));
        }

        private void ShowProgressFooter()
        {
            view.GroupReady.Visible = false;
            view.GroupProgress.Visible = true;
        }

        private void ShowReadyFooter()
        {
            view.GroupProgress.Visible = false;
            view.GroupReady.Visible = true;
        }

        /// <summary>
        /// Errors are shown in the progress footer in a wider status area with red text, and the
        /// per-file text is cleared.
        /// </summary>
        private void ShowError(string message)
        {
            ShowProgressFooter();
            view.SetStatusWide(true);
            view.LblCurrentFile.ForeColor = Theme.DangerText;
            view.LblCurrentFile.Text = message;
            view.LblFileInfo.Text = "";
        }

        private enum StartButtonMode { Busy, Play, Retry, RunAsAdmin }

        /// <summary>
        /// Stores the mode for BtnStart_Click and styles the button. Busy and any unlisted mode
        /// fall to the updating look.
        /// </summary>
        private void SetStartButtonMode(StartButtonMode mode, bool enabled)
        {
            _startButtonMode = mode;
            switch (mode)
            {
                case StartButtonMode.Play:
                    view.BtnStart.Text = T("Play");
                    view.BtnStart.Variant = PlayButton.Look.Ember;
                    break;
                case StartButtonMode.Retry:
                    view.BtnStart.Text = T("Retry");
                    view.BtnStart.Variant = PlayButton.Look.Outline;
                    break;
                case StartButtonMode.RunAsAdmin:
                    view.BtnStart.Text = T("RunAsAdmin");
                    view.BtnStart.Variant = PlayButton.Look.Outline;
                    break;
                default:
                    view.BtnStart.Text = T("Updating");
                    view.BtnStart.Variant = PlayButton.Look.Busy;
                    break;
            }
            view.BtnStart.Enabled = enabled;
        }

        private void StartCountdown()
        {
            // Always counts at least 1 second, even when the setting is 0 or negative.
            _countdown = Math.Max(1, _settings.AutoStartSeconds);
            view.BtnStart.CountdownTotal = _countdown;
            UpdateCountdownTexts();
            _countdownTimer.Start();
        }

        private void StopCountdown()
        {
            _countdownTimer.Stop();
            view.BtnStart.Countdown = 0;
        }

        private void CountdownTimer_Tick(object sender, EventArgs e)
        {
            // From 5, the ticks show 4, 3, 2 and 1, and the fifth tick launches the game.
            _countdown--;
            if (_countdown <= 0)
            {
                LaunchGame();
                return;
            }
            UpdateCountdownTexts();
        }

        private void UpdateCountdownTexts()
        {
            view.BtnStart.Countdown = _countdown;
            view.LblAutoStart.Text = T("AutoStartIn", _countdown);
        }

        private void LaunchGame()
        {
            // Stops the countdown first, so a manual Play click during the countdown does not also
            // trigger the timer launch.
            StopCountdown();
            view.LblAutoStart.Text = "";
            string error;
            if (!_gameLauncher.TryLaunch(_settings.GameExeName, true, out error))
            {
                // On failure the window is brought back so the error box has a visible owner.
                ShowFromTray();
                MessageBox.Show(this, error, T("UnableToStartGame"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void BtnStart_Click(object sender, EventArgs e)
        {
            // Busy has no case, so clicks while patching do nothing. Retry starts a new run
            // without awaiting it.
            switch (_startButtonMode)
            {
                case StartButtonMode.Play:
                    LaunchGame();
                    break;
                case StartButtonMode.Retry:
                    RunPatchCheckAsync();
                    break;
                case StartButtonMode.RunAsAdmin:
                    RunAsAdmin();
                    break;
            }
        }

        private void RunAsAdmin()
        {
            try
            {
                // The "runas" verb asks for elevation. If it is refused, a Win32Exception is
                // caught and this instance keeps running.
                Process.Start(new ProcessStartInfo(Application.ExecutablePath) { UseShellExecute = true, Verb = "runas" });
                // Reached only after the elevated process has started. The single-instance lock is
                // released before this one exits.
                Program.ReleaseSingleInstanceLockForRelaunch();
                ExitApplication();
            }
            catch (System.ComponentModel.Win32Exception) { }
        }

        private static bool IsRunningAsAdministrator()
        {
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void BtnRepair_Click(object sender, EventArgs e)
        {
            // Ignored while a run is in progress, which also stops two runs from overlapping.
            if (!_patching) RunPatchCheckAsync();
        }

        private void BtnConfig_Click(object sender, EventArgs e)
        {
            string error;
            // Uses the launcher's two-argument overload with the configured relative path, and
            // shows any error text in a message box.
            if (!_gameLauncher.TryLaunch(_settings.ConfigExeRelativePath, out error))
            {
                MessageBox.Show(this, error, T("UnableToStartConfig"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
