using System.Drawing;
using System.Windows.Forms;

namespace Metin2Launcher.UI
{
    // The launcher's window content: builds the scene and lays out every widget the
    // form fills. Header 0..56, hero to 330, the news and events panels, then the dock.
    internal sealed class LauncherView
    {
        public Scene Scene { get; }

        public NavLink NavHome { get; } = new NavLink();
        public NavLink NavRegister { get; } = new NavLink();
        public NavLink NavEvents { get; } = new NavLink();
        public NavLink NavRanking { get; } = new NavLink();
        public NavLink NavEp { get; } = new NavLink();
        public NavLink NavSupport { get; } = new NavLink();
        public IconButton BtnMinimize { get; } = new IconButton { Glyph = "\uE921", Bounds = new Rectangle(992, 12, 38, 30) };
        public IconButton BtnClose { get; } = new IconButton { Glyph = "\uE8BB", Danger = true, Bounds = new Rectangle(1032, 12, 38, 30) };

        public Eyebrow HeroEyebrow { get; } = new Eyebrow { Bounds = new Rectangle(44, 70, 520, 18) };
        public LogoMark Logo { get; } = new LogoMark { EmSize = 72f, Bounds = new Rectangle(32, 88, 700, 84) };
        public TextWidget Tagline { get; } = new TextWidget
        {
            Font = Fonts.Body, ForeColor = Theme.Cream, Bounds = new Rectangle(44, 172, 600, 22),
        };
        public CtaButton BtnPresentation { get; } = new CtaButton { Feature = true, Glyph = "\uE774", Bounds = new Rectangle(44, 216, 250, 48) };
        public CtaButton BtnDiscord { get; } = new CtaButton { Bounds = new Rectangle(306, 222, 132, 36) };
        public FactItem FactOnline { get; } = new FactItem { Bounds = new Rectangle(44, 278, 104, 46) };
        public FactItem FactAccounts { get; } = new FactItem { Bounds = new Rectangle(174, 278, 104, 46) };
        public FactItem FactCharacters { get; } = new FactItem { Bounds = new Rectangle(304, 278, 104, 46) };
        public FactItem FactServer { get; } = new FactItem { Divider = false, Bounds = new Rectangle(434, 278, 130, 46) };
        public LaunchCard Launch { get; } = new LaunchCard { Visible = false, Bounds = new Rectangle(800, 110, 240, 70) };

        public GamePanel PanelNews { get; } = new GamePanel { Bounds = new Rectangle(20, 340, 640, 210) };
        public FeatureCard Feature { get; } = new FeatureCard { Bounds = new Rectangle(32, 386, 300, 152) };
        public WidgetGroup NewsRows { get; } = new WidgetGroup();
        public TextWidget LnkAllNews { get; } = new TextWidget
        {
            Clickable = true, Align = StringAlignment.Far, ForeColor = Theme.BronzeHi, HoverColor = Theme.GoldTop,
            Bounds = new Rectangle(516, 350, 130, 24),
        };
        public GamePanel PanelEvents { get; } = new GamePanel { Bounds = new Rectangle(680, 340, 380, 210) };
        public WidgetGroup EventRows { get; } = new WidgetGroup();

        public DockPanel Dock { get; } = new DockPanel { Bounds = new Rectangle(0, 560, 1080, 120) };
        public WidgetGroup GroupProgress { get; } = new WidgetGroup();
        public TextWidget LblCurrentFile { get; } = new TextWidget { Bounds = StatusNarrow };
        public TextWidget LblFileInfo { get; } = new TextWidget { Align = StringAlignment.Far, Bounds = new Rectangle(470, 584, 210, 20) };
        public ForgeBar BarFile { get; } = new ForgeBar { Thin = true, Bounds = new Rectangle(40, 608, 640, 4) };
        public TextWidget LblTotalPercent { get; } = new TextWidget
        {
            Font = Fonts.Strong, ForeColor = Theme.Cream, Bounds = new Rectangle(40, 622, 300, 20),
        };
        public TextWidget LblTotalBytes { get; } = new TextWidget { Align = StringAlignment.Far, Bounds = new Rectangle(340, 622, 340, 20) };
        public ForgeBar BarTotal { get; } = new ForgeBar { Bounds = new Rectangle(40, 646, 640, 10) };
        public WidgetGroup GroupReady { get; } = new WidgetGroup { Visible = false };
        public TextWidget LblReady { get; } = new TextWidget
        {
            Font = Fonts.Strong, ForeColor = Theme.EmeraldText, Bounds = new Rectangle(94, 596, 560, 22),
        };
        public TextWidget LblAutoStart { get; } = new TextWidget { Bounds = new Rectangle(94, 620, 560, 20) };
        public IconButton BtnConfig { get; } = new IconButton { Glyph = "\uE713", Framed = true, GlyphSize = 17f, Bounds = new Rectangle(718, 598, 46, 46) };
        public IconButton BtnRepair { get; } = new IconButton { Glyph = "\uE90F", Framed = true, GlyphSize = 17f, Bounds = new Rectangle(772, 598, 46, 46) };
        public PlayButton BtnStart { get; } = new PlayButton { Bounds = new Rectangle(832, 586, 224, 70) };

        // Shown where the news rows go when there are none.
        private readonly TextWidget _emptyNews = new TextWidget { Visible = false, Align = StringAlignment.Center };

        private static readonly Rectangle StatusNarrow = new Rectangle(40, 584, 420, 20);
        // An error message takes the file line, the file bar and the line below them.
        private static readonly Rectangle StatusWide = new Rectangle(40, 578, 640, 40);

        public LauncherView()
        {
            Scene = new Scene { Dock = DockStyle.None, Location = Point.Empty, Size = new Size(1080, 680) };
            Scene.SetBackground(null);
            Scene.EmberArea = new Rectangle(0, 56, 1080, 284);

            _emptyNews.Bounds = new Rectangle(Feature.Bounds.Right + 6, Feature.Bounds.Y, PanelNews.Bounds.Right - 16 - Feature.Bounds.Right, Feature.Bounds.Height);
            GroupProgress.Add(LblCurrentFile, LblFileInfo, BarFile, LblTotalPercent, LblTotalBytes, BarTotal);
            GroupReady.Add(new CheckSeal { Bounds = new Rectangle(40, 596, 42, 42) }, LblReady, LblAutoStart);

            Scene.Add(NavHome, NavRegister, NavEvents, NavRanking, NavEp, NavSupport, BtnMinimize, BtnClose,
                HeroEyebrow, Logo, Tagline, new DiamondRule { Bounds = new Rectangle(44, 198, 300, 10) },
                BtnPresentation, BtnDiscord, FactOnline, FactAccounts, FactCharacters, FactServer, Launch,
                PanelNews, Feature, NewsRows, _emptyNews, LnkAllNews, PanelEvents, EventRows,
                Dock, GroupProgress, GroupReady, BtnConfig, BtnRepair, BtnStart);
            LayoutNav();
        }

        // Lays the nav links out left to right from the header's left edge, each as wide as
        // its text needs.
        public void LayoutNav()
        {
            int x = 26;
            foreach (var link in new[] { NavHome, NavRegister, NavEvents, NavRanking, NavEp, NavSupport })
            {
                int width = link.FitWidth();
                link.Bounds = new Rectangle(x, 12, width, 34);
                x += width + 4;
            }
        }

        public void LayoutEmptyNews(string text)
        {
            _emptyNews.Text = text;
            _emptyNews.Visible = text != null;
        }

        public void SetStatusWide(bool wide)
        {
            // The file line and its bar make room for a message that may need two lines.
            LblCurrentFile.Bounds = wide ? StatusWide : StatusNarrow;
            LblCurrentFile.Wrap = wide;
            LblCurrentFile.LineAlign = wide ? StringAlignment.Near : StringAlignment.Center;
            LblFileInfo.Visible = !wide;
            BarFile.Visible = !wide;
        }
    }
}
