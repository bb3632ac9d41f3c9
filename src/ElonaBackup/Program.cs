using System.Drawing;
using System.Windows.Forms;

namespace ElonaBackup
{
    static class Program
    {
        // Debian's p7zip-full puts 7z on PATH; on Windows this names 7z.exe on PATH as well.
        public static string path7z = "7z";

        [System.STAThread]
        static void Main()
        {
            // Both must come before the first window, the message box below included.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            TelriRa.LocalizedString.SetLang();
            using(DisposableObjects disposable_objects = new DisposableObjects())
            {
                disposable_objects.mutex_manager = new TelriRa.MutexManager("ElonaBackup");
                if(disposable_objects.mutex_manager.IsAlreadyRunning())
                {
                    MessageBox.Show(TelriRa.LocalizedString.LANG("ElonaBackup is already running.", "ElonaBackupは既に起動しています。"), "ElonaBackup");
                    return;
                }
                // Meiryo UI shows Japanese well on Windows; where it is missing, the default sans
                // serif font is taken.
                disposable_objects.font = new Font("Meiryo UI", 9F);
                using(MainForm main_form = new MainForm())
                {
                    main_form.SetFont(disposable_objects.font);
                    Application.Run(main_form);
                }
            }
        }
    }
}
