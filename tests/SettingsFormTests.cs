using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ElnoTra;
using Xunit;

namespace Metin2Launcher.Tests
{
    public class SettingsFormTests
    {
        /// <summary>
        /// Yields every descendant depth-first, each parent before its children; c itself is not
        /// included.
        /// </summary>
        private static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        // A user's click: the control's own OnClick raises Click.
        private static void Click(Control c)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                           .Invoke(c, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void FormEditsAndSavesOnlyItsKeys()
        {
            ConfigFileTests.InTemp(dir =>
            {
                string path = Path.Combine(dir, "metin2.cfg");
                // This input has a duplicated WIDTH (the later one is read), a space instead of a
                // tab, and non-ASCII bytes. It also has a VOICE_VOLUME after the blank line, which
                // ends the part the form reads.
                File.WriteAllBytes(path, ConfigFileTests.Bytes("WIDTH\t1024", "HEIGHT 720", "MUSIC_VOLUME\t0.5", "GAMMA\t2",
                                                               "WIDTH 1280", "NAME\tJos\u00e9 \u00e7\u00fc", "", "VOICE_VOLUME\t1", "; \u00f0"));
                using (SettingsForm form = new SettingsForm(path))
                {
                    form.Show();
                    List<Control> all = All(form).ToList();
                    LakeCombo size = all.OfType<LakeCombo>().Single();
                    // The two sliders are told apart only by their range.
                    LakeSlider music = all.OfType<LakeSlider>().Single(s => s.Maximum == 100);
                    LakeSlider voice = all.OfType<LakeSlider>().Single(s => s.Maximum == 5);
                    Assert.Equal("1280x720", size.SelectedItem);
                    Assert.Equal(50, music.Value);
                    Assert.Equal(5, voice.Value); // the one after the blank line is not read

                    LakeTab sound = all.OfType<LakeTab>().Single(t => t.Text == "SES");
                    Click(sound);
                    Assert.True(sound.Selected && music.Parent.Visible && !size.Parent.Visible);

                    size.SelectedItem = "1920x1080";
                    music.Value = 25;
                    voice.Value = 2;
                    Click(all.OfType<LakeButton>().Single(b => b.Text == "KAYDET"));
                }
                // Saving rewrites every line of an owned key, both WIDTH ones included, with two
                // tabs, and stores 25 as 0.250. The missing VOICE_VOLUME goes before the blank
                // line, and every other byte stays as it was.
                Assert.Equal(ConfigFileTests.Bytes("WIDTH\t\t1920", "HEIGHT\t\t1080", "MUSIC_VOLUME\t\t0.250", "GAMMA\t2",
                                                   "WIDTH\t\t1920", "NAME\tJos\u00e9 \u00e7\u00fc", "VOICE_VOLUME\t\t2", "",
                                                   "VOICE_VOLUME\t1", "; \u00f0"),
                             File.ReadAllBytes(path));
            });
        }
    }
}
