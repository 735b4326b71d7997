using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ElnoTra
{
    // The whole tool: two pages over the game's metin2.cfg. Only the keys shown here are
    // written; ConfigFile keeps every other line as it was.
    internal sealed class SettingsForm : Form
    {
        // Offered besides the file's own size, which may be none of these.
        private static readonly string[] Sizes = { "800x600", "1024x768", "1280x720", "1366x768", "1600x900", "1920x1080" };

        private readonly ConfigFile _cfg;
        private readonly LakeTab _pictureTab = new LakeTab { Text = "GÖRÜNTÜ", Bounds = new Rectangle(20, 56, 110, 32) };
        private readonly LakeTab _soundTab = new LakeTab { Text = "SES", Bounds = new Rectangle(130, 56, 80, 32) };
        private readonly Panel _picture = new Panel { Bounds = new Rectangle(20, 104, 380, 140) };
        private readonly Panel _sound = new Panel { Bounds = new Rectangle(20, 104, 380, 140) };
        private readonly LakeCombo _size = new LakeCombo { Bounds = new Rectangle(0, 26, 200, 26) };
        private readonly LakeSlider _music = new LakeSlider { Maximum = 100, Bounds = new Rectangle(0, 24, 380, 24) };
        private readonly LakeSlider _voice = new LakeSlider { Maximum = 5, Bounds = new Rectangle(0, 88, 380, 24) };
        private readonly Label _musicText = Caption(0, 0);
        private readonly Label _voiceText = Caption(0, 64);

        // Program opens the metin2.cfg beside the tool, which sits in the game folder.
        public SettingsForm() : this(Path.Combine(Application.StartupPath, "metin2.cfg")) { }

        public SettingsForm(string path)
        {
            _cfg = new ConfigFile(path);

            Text = "ElnoTra";
            ClientSize = new Size(420, 320);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Lake.Ink;
            DoubleBuffered = true;

            // A size missing from the list is still offered, so opening and saving keeps it.
            string current = _cfg.GetInt("WIDTH", 1024) + "x" + _cfg.GetInt("HEIGHT", 768);
            _size.Items.AddRange(Sizes);
            if (!_size.Items.Contains(current))
                _size.Items.Insert(0, current);
            _size.SelectedItem = current;
            Label sizeText = Caption(0, 0);
            sizeText.Text = "Çözünürlük";
            _picture.Controls.AddRange(new Control[] { sizeText, _size });

            // The file keeps music as 0..1; the slider works in hundredths.
            _music.Value = (int)Math.Round(_cfg.GetDouble("MUSIC_VOLUME", 1.0) * 100);
            _voice.Value = _cfg.GetInt("VOICE_VOLUME", 5);
            _music.ValueChanged += (s, e) => ShowVolumes();
            _voice.ValueChanged += (s, e) => ShowVolumes();
            ShowVolumes();
            _sound.Controls.AddRange(new Control[] { _musicText, _music, _voiceText, _voice });

            LakeButton save = new LakeButton { Text = "KAYDET", Primary = true, Bounds = new Rectangle(300, 266, 100, 34) };
            LakeButton cancel = new LakeButton { Text = "İPTAL", Bounds = new Rectangle(190, 266, 100, 34) };
            save.Click += (s, e) => Save();
            cancel.Click += (s, e) => Close();

            _pictureTab.Click += (s, e) => ShowPage(true);
            _soundTab.Click += (s, e) => ShowPage(false);
            ShowPage(true);

            Controls.AddRange(new Control[] { _pictureTab, _soundTab, _picture, _sound, save, cancel });
        }

        private static Label Caption(int x, int y)
        {
            return new Label { Location = new Point(x, y), AutoSize = true, Font = Lake.Body, ForeColor = Lake.Muted };
        }

        private void ShowVolumes()
        {
            _musicText.Text = "Müzik sesi: %" + _music.Value;
            _voiceText.Text = "Efekt sesi: " + _voice.Value + " / " + _voice.Maximum;
        }

        private void ShowPage(bool picture)
        {
            _pictureTab.Selected = picture;
            _soundTab.Selected = !picture;
            _picture.Visible = picture;
            _sound.Visible = !picture;
        }

        private void Save()
        {
            // Every shown key is written, so a file that did not exist gets all of them.
            string[] wh = ((string)_size.SelectedItem).Split('x');
            _cfg.Set("WIDTH", wh[0]);
            _cfg.Set("HEIGHT", wh[1]);
            _cfg.Set("MUSIC_VOLUME", _music.Value / 100.0, "0.000");
            _cfg.Set("VOICE_VOLUME", _voice.Value);
            _cfg.Save();
            Close();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Font title = Lake.Display(22))
                TextRenderer.DrawText(e.Graphics, "OYUN AYARLARI", title, new Point(18, 16), Lake.GoldMid);
            // A hairline under the tab strip, so the tabs read as the top of the page.
            using (Pen pen = new Pen(Lake.Line))
                e.Graphics.DrawLine(pen, 20, 88, 400, 88);
        }
    }
}
