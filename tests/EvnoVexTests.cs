/*
 * Drives 008_EvnoVex's FormMain inside the test process: each test builds the form on a fresh STA
 * thread through Gui, seeds the five recent-file settings through Shown, and then pokes controls
 * by name or calls private members by reflection. Modal boxes would block the thread, so Answer
 * starts a UI-thread timer before the call that opens them, and that timer records and answers
 * each box. The constructor copies IXVIROFlashLoader.exe into both folders FormMain searches and
 * makes the per-test folder the working folder. Dispose restores it afterwards. Because xUnit
 * makes a new instance for each test, every test gets its own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using EvnoVex;
using EvnoVex.Properties;
using Global_Files;
using Xunit;

namespace Tests
{
    /// <summary>008_EvnoVex's FormMain in this process, on a UI thread of its own (needs a display: xvfb-run).</summary>
    [Collection("WinForms")]
    public class EvnoVexTests : IDisposable
    {
        const string HEX = ":020000040800F2\n:0400000001020304F2\n:02000800AABB91\n:00000001FF\n";
        /// <summary>
        /// One name for each of the five recent-file settings, mixing .hex and .bin.
        /// </summary>
        static readonly string[] FIVE = { "a.hex", "b.bin", "c.hex", "d.hex", "e.bin" };

        /// <summary>
        /// WinForms controls need a single-threaded apartment, so the body runs on its own STA
        /// thread. Any exception is rethrown on the test thread through ExceptionDispatchInfo,
        /// which keeps the original stack trace and lets xUnit report the real failure.
        /// </summary>
        static void Gui(Action body)
        {
            Exception error = null;
            var thread = new Thread(() => { try { body(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Searches all nested controls; indexing [0] throws if no control has that name, which
        /// fails the test.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>
        /// Reads the combo box items in display order, which is the order of most recent use.
        /// </summary>
        static string[] Recent(FormMain form) => Find<ComboBox>(form, "combo_box_software_version_file_name").Items.Cast<string>().ToArray();

        /// <summary>
        /// Needs at least five names. Save persists them, so a FormMain built afterwards, or after
        /// Settings.Default.Reload, reads this list.
        /// </summary>
        static void SetRecent(params string[] names)
        {
            Settings.Default.software_version_file_name_1 = names[0];
            Settings.Default.software_version_file_name_2 = names[1];
            Settings.Default.software_version_file_name_3 = names[2];
            Settings.Default.software_version_file_name_4 = names[3];
            Settings.Default.software_version_file_name_5 = names[4];
            Settings.Default.Save();
        }

        /// <summary>
        /// DoEvents lets the Load and Shown handlers run before the test inspects the form.
        /// </summary>
        static FormMain Shown(params string[] recent)
        {
            SetRecent(recent);
            var form = new FormMain(new string[0]);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Calls the private drop handler directly with a FileDrop data object, as a real drag of
        /// one file would, without needing a mouse.
        /// </summary>
        static void Drop(FormMain form, string file) =>
            typeof(FormMain).GetMethod("FormMain_DragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] {
                form, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });

        /// <summary>
        /// Answers the modal boxes from a timer on the UI thread, as a user would: notes each one's text,
        /// fills the communication settings with the port and presses OK, closes any other.
        /// </summary>
        static List<string> Answer(string port = null)
        {
            var seen = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList takes a snapshot, because closing a box changes Application.OpenForms
                // while it is being walked.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    // Keeps title and control texts, which the tests then search or use as an
                    // assertion message.
                    seen.Add(box.Text + ": " + string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)));
                    if (box is Communucation_settings)
                    {
                        Find<ComboBox>(box, "combo_box_com_port_name").Text = port;
                        Find<ComboBox>(box, "combo_box_com_port_baud_rate").Text = "115200";
                        Find<Button>(box, "button_ok").PerformClick();
                    }
                    else box.Close();
                }
            };
            timer.Start();
            return seen;
        }

        /// <summary>
        /// Runs for each test, since xUnit builds a new instance per test; cwd holds the previous
        /// working folder for Dispose.
        /// </summary>
        readonly string dir = Run.NewFolder(), cwd = Environment.CurrentDirectory;

        /// <summary>
        /// Each test runs in a new working folder, the flash loader stand-in installed where FormMain looks:
        /// in &lt;temp&gt;/Flash Loader Demonstrator and in its reserve C:\RenbeLio\... (under the working folder here).
        /// </summary>
        public EvnoVexTests()
        {
            // Path.Combine with "C:" makes an ordinary folder literally named C: under dir, so the
            // second path sits inside the working folder.
            foreach (string folder in new[] { Path.Combine(Path.GetTempPath(), "Flash Loader Demonstrator"), Path.Combine(dir, "C:", "RenbeLio", "IXVIRO Software Programmer", "Flash Loader Demonstrator") })
            {
                Directory.CreateDirectory(folder);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IXVIROFlashLoader.exe"), Path.Combine(folder, "IXVIROFlashLoader.exe"), true);
            }
            // Set last, after the copies, so relative paths in FormMain resolve inside this test's
            // folder.
            Environment.CurrentDirectory = dir;
        }

        public void Dispose() => Environment.CurrentDirectory = cwd;

        /// <summary>The serial pair COM101/COM102 in the working folder, and a file to program.</summary>
        void WithUsb(Action<string> body)
        {
            File.WriteAllBytes(Path.Combine(dir, "robot.bin"), new byte[] { 1, 2, 3 });
            // Creates files COM101 and COM102 in dir, which Run.SerialPair waits for.
            var pair = Run.SerialPair(dir, "COM101", "COM102");
            try { body(Path.Combine(dir, "robot.bin")); }
            finally { pair.Kill(); }
        }

        [Fact]
        public void Gui_start_shows_the_title_with_the_version_and_the_five_recent_files()
        {
            Gui(() =>
            {
                using (FormMain form = Shown(FIVE))
                {
                    Assert.Equal("IXVIRO Software Programmer  (Version " + GeneralFunctions.Get_application_version() + ")", form.Text);
                    Assert.Equal(FIVE, Recent(form));
                }
            });
        }

        /// <summary>
        /// new.hex enters at index 0 and e.bin, the fifth and oldest, falls off.
        /// </summary>
        [Fact]
        public void A_picked_file_goes_first_drops_the_oldest_and_is_kept_after_a_restart()
        {
            Gui(() =>
            {
                string[] expected = { "new.hex", "a.hex", "b.bin", "c.hex", "d.hex" };
                using (FormMain form = Shown(FIVE))
                {
                    Drop(form, "new.hex");
                    Assert.Equal(expected, Recent(form));
                }
                // Re-reads the saved settings so the second form proves the list was persisted,
                // not just kept in memory.
                Settings.Default.Reload();
                using (var again = new FormMain(new string[0]))
                {
                    again.Show();
                    Assert.Equal(expected, Recent(again));
                }
            });
        }

        [Fact]
        public void A_listed_file_picked_again_moves_first_and_nothing_is_dropped()
        {
            Gui(() =>
            {
                using (FormMain form = Shown(FIVE))
                {
                    // c.hex moves from index 2 to 0; the list stays five long and nothing else is
                    // lost.
                    Drop(form, "c.hex");
                    Assert.Equal(new[] { "c.hex", "a.hex", "b.bin", "d.hex", "e.bin" }, Recent(form));
                    ComboBox combo = Find<ComboBox>(form, "combo_box_software_version_file_name");
                    // Picking d.hex, now at index 3, also moves it to the front: c, a, b shift
                    // down one and e.bin stays last.
                    combo.SelectedIndex = 3;
                    Assert.Equal(new[] { "d.hex", "c.hex", "a.hex", "b.bin", "e.bin" }, Recent(form));
                    Assert.Equal("d.hex", combo.Text);
                }
            });
        }

        [Fact]
        public void Hex_to_bin_writes_the_bytes_of_the_records()
        {
            string hex = Path.Combine(dir, "robot.hex");
            File.WriteAllText(hex, HEX);
            Gui(() =>
            {
                using (FormMain form = Shown(hex, "", "", "", ""))
                {
                    Find<RadioButton>(form, "RadioButtonConvertHexToBin").Checked = true;
                    // The click alone leaves work queued on the UI thread; DoEvents lets it finish
                    // before the log is read.
                    Find<Button>(form, "button_software_version_program_start").PerformClick();
                    Application.DoEvents();
                    Assert.Contains("Programming complete.", Find<RichTextBox>(form, "rich_text_box_user_information").Text);
                    // The tests read m_result 2 together with "Programming complete."; 1 is the
                    // value left when nothing was programmed.
                    Assert.Equal(2, form.m_result);
                }
            });
            // Checked after Gui returns, once the form is disposed and the .bin file is written.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFF, 0xFF, 0xFF, 0xFF, 0xAA, 0xBB }, File.ReadAllBytes(Path.ChangeExtension(hex, ".bin")));
        }

        [Fact]
        public void Usb_programming_from_the_gui_runs_the_flash_loader_on_the_chosen_port()
        {
            WithUsb(file => Gui(() =>
            {
                using (FormMain form = Shown(file, "", "", "", ""))
                {
                    // Armed before the menu click that opens the Communucation_settings box; the
                    // timer fills in COM101 and 115200 and presses OK.
                    List<string> seen = Answer("COM101");
                    ((ToolStripMenuItem)Find<MenuStrip>(form, "menuStrip1").Items[0]).DropDownItems[0].PerformClick();
                    // The recorded box texts serve as the failure message, to show which dialogs
                    // appeared.
                    Assert.True(Find<RadioButton>(form, "RadioButtonProgrammSoftwareVersionUSB").Checked, string.Join("\n", seen));
                    Find<Button>(form, "button_software_version_program_start").PerformClick();

                    Assert.Contains("Programming complete.", Find<RichTextBox>(form, "rich_text_box_user_information").Text);
                    Assert.Equal(2, form.m_result);
                    // The private Process field is read by reflection to check the command line
                    // passed to the flash loader.
                    var loader = (System.Diagnostics.Process)typeof(FormMain).GetField("ixviro_programming_process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    // The port goes to the loader as a bare number: COM101 gives "--pn 101 ".
                    Assert.Contains("--pn 101 ", loader.StartInfo.Arguments);
                    Assert.EndsWith("--fn \"" + file + "\"", loader.StartInfo.Arguments);
                }
            }));
        }

        [Fact]
        public void Console_mode_programs_by_st_link_which_is_not_installed_and_exits_3()
        {
            string hex = Path.Combine(dir, "robot.hex");
            File.WriteAllText(hex, HEX);
            Gui(() =>
            {
                List<string> seen = Answer();
                MethodInfo main = typeof(FormMain).Assembly.GetType("EvnoVex.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                // Program.Main is private, so it is called by reflection with the eight console
                // arguments; its return value is the exit code.
                Assert.Equal(3, main.Invoke(null, new object[] { new[] { "True", hex, "COM101", "True", "COMPort", "115200", "BurnBySt", "1" } }));
                Assert.Single(seen); // "ST-LINK Utility Not Installed." (Mono's MessageBox draws its text, no control holds it)
            });
        }

        [Fact]
        public void Program_without_a_file_says_it_is_missing_and_sets_no_result()
        {
            Gui(() =>
            {
                using (FormMain form = Shown("", "", "", "", ""))
                {
                    List<string> seen = Answer();
                    // All five recent names are empty, so starting shows the missing-file box that
                    // Answer closes, and m_result stays at 1.
                    form.Software_version_program_start();
                    Assert.Contains(seen, box => box.Contains("Software Version is missing"));
                    Assert.Equal(1, form.m_result);
                }
            });
        }
    }
}
