/*
 * Makes a 7-Zip backup of one Elona character's save folder each time the game saves, together
 * with a small JPEG screenshot. A FileSystemWatcher on every header.txt under the save root
 * captures a bitmap when a save is written and remembers which character folder changed; that
 * pending bitmap is the state shared with the UI side. The UI polls IsBackupNeeded and then calls
 * DoBackup, which writes a file list, saves and releases the bitmap, runs 7-Zip with that list and
 * cleans up. The bitmap is handed between the watcher's thread and the caller's thread under
 * bmp_lock.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Principal;
using TelriRa;

namespace ElonaBackup
{
    class Elona
    {
        public Process                        process;            // elona.exeのプロセスを参照する
        public IntPtr                         hWnd;
        public string                         caption;            // FindWindow
        public string                         process_name;       // elona
        public string                         dir;                // elona.exeがあるディレクトリ
        public string                         save_root_dir;      // save/ ディレクトリ
        public string                         backup_root_dir;    // backup/ ディレクトリ
        public string                         save_character_dir; // save/*/ ディレクトリ、一時的に利用
        /// <summary>
        /// Set together with bmp on each accepted save event, so the archive name matches the
        /// moment of the capture rather than the moment DoBackup runs.
        /// </summary>
        private DateTime                      backup_datetime = DateTime.MinValue; // バックアップを保存する時刻（ファイル名に用いる）
        /// <summary>
        /// Starts at DateTime.MinValue, so the first change event is always accepted.
        /// </summary>
        public DateTime                       nextgate;           // この時刻までの変更通知は無視する
        private System.IO.FileSystemWatcher   fsw;
        System.Text.StringBuilder             output = new System.Text.StringBuilder();
        private System.Drawing.Bitmap         bmp;
        private readonly object               bmp_lock = new object(); // bmp is replaced on the watcher's thread and saved on the UI thread

        /// <summary>
        /// Returns every visible top-level window of class "hspwnd0" whose title contains "Elona",
        /// in the order FindWindowExW enumerates them; the list is empty when none match.
        /// </summary>
        public static System.Collections.Generic.List<System.IntPtr> FindElonaWindows()
        {
            IntPtr window_handle = System.IntPtr.Zero;
            System.Collections.Generic.List<System.IntPtr> elona_window_handles = new System.Collections.Generic.List<System.IntPtr>();
            StringBuilder str = new StringBuilder(256);

            // Passing the previous handle as the child-after argument continues the search after
            // it, and a zero result ends the loop.
            while((window_handle = NativeMethods.FindWindowExW(System.IntPtr.Zero, window_handle, "hspwnd0", null)) != System.IntPtr.Zero)
            {
                if(NativeMethods.IsWindowVisible(window_handle))
                {
                    // Titles longer than the 256-character buffer are cut off, so the match only
                    // sees their start.
                    NativeMethods.GetWindowTextW(window_handle, str, str.Capacity);
                    
                    Regex r = new Regex(@"Elona");
                    if(r.IsMatch(str.ToString()))
                    {
                        elona_window_handles.Add(window_handle);
                    }
                }
            }

            return elona_window_handles;
        }

        public string GetPartCaption()
        {
            // Drops the first six characters of caption and throws ArgumentOutOfRangeException if
            // caption is shorter than six.
            return caption.Substring(6);
        }

        /// <summary>
        /// Needs save_root_dir to be set first; the watcher only reports last-write changes to
        /// files named header.txt in that directory or any subdirectory.
        /// </summary>
        public void CreateFileSystemWatcher()
        {
            fsw = new System.IO.FileSystemWatcher();
            fsw.Path = save_root_dir;
            fsw.Filter = "header.txt";
            fsw.NotifyFilter = System.IO.NotifyFilters.LastWrite;
            fsw.Changed += new System.IO.FileSystemEventHandler(Fsw_Changed);
            fsw.IncludeSubdirectories = true;
            fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Each field is set to null after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if(process != null)
            {
                process.Dispose();
                process = null;
            }
            if(fsw != null)
            {
                fsw.Dispose();
                fsw = null;
            }
            if(bmp != null)
            {
                bmp.Dispose();
                bmp = null;
            }
        }

        private void Fsw_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            // A single save can write header.txt several times; with a change at t, one at t+2s is
            // dropped and one at t+6s is handled.
            if(nextgate < DateTime.Now)
            {
                nextgate = DateTime.Now.AddSeconds(5.0);
                // The folder holding the changed header.txt is taken to be the character folder
                // that DoBackup archives.
                save_character_dir = Path.GetDirectoryName(e.FullPath);
                lock(bmp_lock)
                {
                    if(bmp != null)
                    {
                        bmp.Dispose();
                    }
                    backup_datetime = DateTime.Now;
                    // Any earlier bitmap not yet backed up is disposed and replaced, so only the
                    // latest save stays pending.
                    bmp = Func.CaptureClient(hWnd, 1);
                }
            }
        }

        /// <summary>
        /// A non-null bitmap marks a save that still needs a backup; SaveScreenshot and the
        /// refused-archive path in DoBackup both clear it.
        /// </summary>
        public bool IsBackupNeeded()
        {
            return (bmp != null);
        }

        public void SaveScreenshot(string path)
        {
            // The screenshot is JPEG at quality 30 out of 100.
            ImageCodecInfo enc = Func.GetEncoder(ImageFormat.Jpeg);
            EncoderParameter param = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 30L);
            EncoderParameters enc_params = new EncoderParameters(1);
            enc_params.Param[0] = param;
            
            lock(bmp_lock)
            {
                // Needs a pending bitmap and throws NullReferenceException without one; it
                // consumes the bitmap, so IsBackupNeeded is false afterwards.
                bmp.Save(path, enc, enc_params);
                bmp.Dispose();
                bmp = null;
            }
        }

        public bool DoBackup(ListBox listbox)
        {
            string character_dir_name = Path.GetFileName(save_character_dir);
            // Two-digit year, month and day, then hour.minute.second with dots, because Windows
            // file names cannot contain colons.
            string backup_filename = backup_datetime.ToString("yy-MM-dd HH.mm.ss");
            string character_backup_dir = Path.Combine(backup_root_dir, character_dir_name);
            string backup_filepath = Path.Combine(character_backup_dir, backup_filename);
            
            if(!Directory.Exists(backup_root_dir))
            {
                Directory.CreateDirectory(backup_root_dir);
            }

            if(!Directory.Exists(character_backup_dir))
            {
                Directory.CreateDirectory(character_backup_dir);
            }
            string ss = Path.Combine(save_character_dir,    "ElonaBackupSS.jpg");
            string ss_in_archive = Path.Combine(character_backup_dir, "ElonaBackupSS.jpg");
            string tmp_file_list = Path.Combine(character_backup_dir, "list.txt");

            // Leftovers from an interrupted run are removed first; deleting the screenshot from
            // the save folder keeps an old copy out of the file list built below.
            SelnofenFile.DeleteFiles(ss, ss_in_archive, tmp_file_list);
            
            string target_file = backup_filepath + ".7z";
            
            if(File.Exists(target_file))
            {
                listbox.Items.Add(TelriRa.LocalizedString.LANG("Cannot create backup file. (Already exists)", "同名のファイルが存在するため、バックアップを保存できません。"));
                listbox.Items.Add(TelriRa.LocalizedString.LANG("File name=[", "ファイル名=[") + target_file + "]");
                // Ends the pending state too, or the caller would retry and be refused again.
                lock(bmp_lock)
                {
                    bmp.Dispose();
                    bmp = null;
                }
                return false;
            }

            using(System.IO.StreamWriter sw = new System.IO.StreamWriter(tmp_file_list))
            {
                // Directory.GetFiles does not recurse, so only files directly in the character
                // folder are archived.
                foreach(string file in Directory.GetFiles(save_character_dir))
                {
                    string filename = System.IO.Path.GetFileName(file);
                    if(filename == "EEx_SaveChain.ini" ||
                       filename == "EEx_ScreenShot.jpg")
                    {
                        continue;
                    }
                    sw.WriteLine(file);
                }
                // The screenshot path is listed before it exists; SaveScreenshot must run before
                // 7-Zip reads the list.
                sw.WriteLine(ss_in_archive);
            }

            SaveScreenshot(ss_in_archive);
            // In 7-Zip, "a" adds files to the archive and "@file" reads the names to add from that
            // list file.
            string args       = string.Format("a \"{0}\" \"@{1}\"", target_file, tmp_file_list);
            var    start_info = new ProcessStartInfo(Program.path7z, args);
            start_info.WindowStyle = ProcessWindowStyle.Hidden;
            start_info.CreateNoWindow             = true;
            start_info.UseShellExecute            = false;
            start_info.RedirectStandardOutput     = true;
            start_info.RedirectStandardError      = true;
            // Only this run's output is shown if it fails.
            output.Clear();
            Process p = new Process() { StartInfo = start_info };
            p.OutputDataReceived += new DataReceivedEventHandler(P_OutputDataReceived);
            p.ErrorDataReceived  += new DataReceivedEventHandler(P_ErrorDataReceived);
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Because both streams are redirected, the no-argument WaitForExit also waits until
            // the asynchronous readers have delivered all output.
            p.WaitForExit();
            int exit_code = p.ExitCode;
            p.Dispose();
            
            // A nonzero exit code shows the collected 7-Zip output in a dialog; the temporary
            // screenshot and list are removed on both paths.
            if(exit_code != 0)
            {
                ChildProcessOutput cpo = new ChildProcessOutput();
                cpo.SetText(output.ToString());
                cpo.ShowDialog();
                SelnofenFile.DeleteFiles(ss_in_archive, tmp_file_list);
                
                return false;
            }
            SelnofenFile.DeleteFiles(ss_in_archive, tmp_file_list);
            
            return true;
        }

        // stdout and stderr are read on two pool threads, which may append at the same time.
        private void P_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock(output)
            {
                output.AppendLine(e.Data);
            }
        }

        private void P_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            lock(output)
            {
                output.AppendLine(e.Data);
            }
        }
    }
}
