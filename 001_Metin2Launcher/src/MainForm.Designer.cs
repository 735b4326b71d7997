using System.Windows.Forms;
using Metin2Launcher.UI;

namespace Metin2Launcher
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        private LauncherView view;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem miTrayOpen;
        private ToolStripMenuItem miTrayExit;
        private NotifyIcon notifyIcon;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.view = new LauncherView();
            this.trayMenu = new ContextMenuStrip(this.components) { Renderer = new DarkMenuRenderer(), ShowImageMargin = false, Font = Fonts.Body };
            this.miTrayOpen = new ToolStripMenuItem { ForeColor = Theme.Cream, Font = Fonts.Strong };
            this.miTrayExit = new ToolStripMenuItem { ForeColor = Theme.Cream };
            this.trayMenu.Items.AddRange(new ToolStripItem[] { this.miTrayOpen, new ToolStripSeparator(), this.miTrayExit });
            this.notifyIcon = new NotifyIcon(this.components) { ContextMenuStrip = this.trayMenu, Visible = false };

            // Wire the view's concrete controls to form handlers.
            view.NavHome.Click += (s, e) => OpenUrl(_settings.HomepageUrl);
            view.NavRegister.Click += (s, e) => OpenUrl(_settings.RegisterUrl);
            view.NavEvents.Click += (s, e) => OpenUrl(_settings.EventsUrl);
            view.NavRanking.Click += (s, e) => OpenUrl(_settings.RankingUrl);
            view.NavEp.Click += (s, e) => OpenUrl(_settings.EpUrl);
            view.NavSupport.Click += (s, e) => OpenUrl(_settings.SupportUrl);
            view.BtnPresentation.Click += (s, e) => OpenUrl(_settings.PresentationUrl);
            view.BtnDiscord.Click += (s, e) => OpenUrl(_discordUrl);
            view.LnkAllNews.Click += (s, e) => OpenUrl(_settings.NewsUrl);
            view.BtnMinimize.Click += BtnMinimize_Click;
            view.BtnClose.Click += BtnClose_Click;
            view.BtnConfig.Click += BtnConfig_Click;
            view.BtnRepair.Click += BtnRepair_Click;
            view.BtnStart.Click += BtnStart_Click;

            this.miTrayOpen.Click += (s, e) => ShowFromTray();
            this.miTrayExit.Click += (s, e) => ExitApplication();
            this.notifyIcon.MouseClick += NotifyIcon_MouseClick;
            this.notifyIcon.BalloonTipClicked += (s, e) => ShowFromTray();

            this.SuspendLayout();
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Theme.Ink;
            this.ClientSize = new System.Drawing.Size(1080, 680);
            this.Controls.Add(this.view.Scene);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Melberen";
            this.Load += MainForm_Load;
            this.FormClosing += MainForm_FormClosing;
            this.ResumeLayout(false);
        }
    }
}
