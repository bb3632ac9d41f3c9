using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ElonaBackup.Tests
{
    /// <summary>
    /// Runs the main window's polling against the game stand-in of stubs/, started from a
    /// temporary game folder that holds save/chara/.
    /// </summary>
    public class GameTests : System.IDisposable
    {
        private readonly string game_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string character_dir;
        private readonly string character_backup_dir;
        private readonly System.Collections.Generic.List<Process> games = new System.Collections.Generic.List<Process>();
        private readonly MainForm main_form = new MainForm();

        public GameTests()
        {
            character_dir = Path.Combine(game_dir, "save", "chara");
            character_backup_dir = Path.Combine(game_dir, "backup", "chara");
            Directory.CreateDirectory(character_dir);
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(GameTests).Assembly.Location), "elona"), Path.Combine(game_dir, "elona"));
            foreach(string file in new string[] { "header.txt", "chara.s1", "EEx_SaveChain.ini", "EEx_ScreenShot.jpg" })
            {
                File.WriteAllText(Path.Combine(character_dir, file), file);
            }
        }

        public void Dispose()
        {
            main_form.Dispose();
            foreach(Process game in games)
            {
                if(!game.HasExited)
                {
                    game.Kill();
                }
                game.Dispose();
            }
            Directory.Delete(game_dir, true);
        }

        private Process StartGame(string title)
        {
            Process game = Process.Start(new ProcessStartInfo(Path.Combine(game_dir, "elona"), "\"" + title + "\"") { UseShellExecute = false });
            games.Add(game);
            return game;
        }

        /// <summary>
        /// Ticks the main window's timer until the condition holds, for ten seconds at most.
        /// </summary>
        private void PollUntil(System.Func<bool> condition)
        {
            for(int i = 0; i < 100 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(100);
                main_form.timer1_Tick(null, System.EventArgs.Empty);
            }
            Assert.True(condition());
        }

        private string LastLine()
        {
            return main_form.listBox1.Items[main_form.listBox1.Items.Count - 1].ToString();
        }

        private Elona StartGameAndSave()
        {
            StartGame("Elona ver 1.22");
            PollUntil(() => main_form.elonas.Count == 1);
            Elona elona = main_form.elonas[0];
            File.AppendAllText(Path.Combine(character_dir, "header.txt"), "saved");
            for(int i = 0; i < 100 && !elona.IsBackupNeeded(); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return elona;
        }

        /// <summary>
        /// Takes every name that a save made in the next few seconds would archive to.
        /// </summary>
        private void TakeArchiveNames(System.Action<string> take)
        {
            Directory.CreateDirectory(character_backup_dir);
            for(int i = 0; i < 10; i++)
            {
                take(Path.Combine(character_backup_dir, System.DateTime.Now.AddSeconds(i).ToString("yy-MM-dd HH.mm.ss") + ".7z"));
            }
        }

        [Fact]
        public void FindsOnlyTheGameAndDropsItWhenItCloses()
        {
            StartGame("Other window");
            PollUntil(() => NativeMethods.IsWindowVisible(NativeMethods.FindWindowExW(System.IntPtr.Zero, System.IntPtr.Zero, "hspwnd0", null)));
            Process game = StartGame("Elona ver 1.22");
            PollUntil(() => main_form.elonas.Count == 1);
            main_form.timer1_Tick(null, System.EventArgs.Empty);

            Assert.Single(Elona.FindElonaWindows());
            Elona elona = main_form.elonas[0];
            Assert.Equal("Elona ver 1.22", elona.caption);
            Assert.Equal(game.Id, elona.process.Id);
            Assert.Equal("elona", elona.process_name);
            Assert.Equal(game_dir, elona.dir);
            Assert.Equal(Path.Combine(game_dir, "save"), elona.save_root_dir);
            Assert.Equal(Path.Combine(game_dir, "backup"), elona.backup_root_dir);
            Assert.Equal("Found: ver 1.22", LastLine());

            game.Kill();
            PollUntil(() => main_form.elonas.Count == 0);
            Assert.Equal("Closed: ver 1.22", LastLine());
        }

        [Fact]
        public void SaveIsArchivedWithItsScreenshot()
        {
            Elona elona = StartGameAndSave();
            PollUntil(() => !elona.IsBackupNeeded());
            Assert.Equal("Backed up: chara", LastLine());

            string archive = Assert.Single(Directory.GetFiles(character_backup_dir));
            Process list = Process.Start(new ProcessStartInfo("7z", "l -slt \"" + archive + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string listing = list.StandardOutput.ReadToEnd();
            list.WaitForExit();
            Assert.Matches(@"^\d\d-\d\d-\d\d \d\d\.\d\d\.\d\d\.7z$", Path.GetFileName(archive));
            Assert.Contains("Path = header.txt", listing);
            Assert.Contains("Path = chara.s1", listing);
            Assert.Contains("Path = ElonaBackupSS.jpg", listing);
            Assert.DoesNotContain("EEx_SaveChain.ini", listing);
            Assert.DoesNotContain("EEx_ScreenShot.jpg", listing);
            Assert.False(File.Exists(Path.Combine(character_backup_dir, "list.txt")));
            Assert.False(File.Exists(Path.Combine(character_backup_dir, "ElonaBackupSS.jpg")));
        }

        [Fact]
        public void ArchiveNameTakenIsRefusedOnce()
        {
            TakeArchiveNames(path => File.WriteAllText(path, "earlier"));
            Elona elona = StartGameAndSave();
            int lines = main_form.listBox1.Items.Count;
            main_form.timer1_Tick(null, System.EventArgs.Empty);
            main_form.timer1_Tick(null, System.EventArgs.Empty);

            Assert.Equal(lines + 2, main_form.listBox1.Items.Count);
            Assert.Equal("Cannot create backup file. (Already exists)", main_form.listBox1.Items[lines]);
            Assert.False(elona.IsBackupNeeded());
        }

        [Fact]
        public void FailingSevenZipShowsItsOutput()
        {
            // A folder in the archive's place makes 7-Zip fail.
            TakeArchiveNames(path => Directory.CreateDirectory(path));
            StartGameAndSave();
            string shown = null;
            using(System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer() { Interval = 100 })
            {
                closer.Tick += (sender, e) =>
                {
                    foreach(System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                    {
                        if(form is ChildProcessOutput)
                        {
                            shown = form.Controls.OfType<System.Windows.Forms.TextBox>().Single().Text;
                            form.Close();
                            return;
                        }
                    }
                };
                closer.Start();
                main_form.timer1_Tick(null, System.EventArgs.Empty);
            }
            Assert.Contains("7-Zip", shown);
            Assert.Contains("ERROR", shown);
        }
    }
}
