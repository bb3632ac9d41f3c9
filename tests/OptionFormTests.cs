using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ElonaBackup.Tests
{
    public class OptionFormTests
    {
        [Fact]
        public void CheckBoxShowsTheShortcutAndOkWithItClearedDeletesIt()
        {
            string directory = System.Environment.CurrentDirectory;
            string temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            System.IO.Directory.CreateDirectory(temp);
            // Mono has no Startup folder and gives "", so the shortcut path is relative.
            System.Environment.CurrentDirectory = temp;
            string shortcut = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), "ElonaBackup.lnk");
            try
            {
                System.IO.File.WriteAllText(shortcut, "");
                using(OptionForm option_form = new OptionForm())
                {
                    option_form.Show();
                    CheckBox check_box = option_form.Controls.OfType<CheckBox>().Single();
                    Assert.True(check_box.Checked);

                    check_box.Checked = false;
                    option_form.Controls.OfType<Button>().Single(button => button.DialogResult == DialogResult.OK).PerformClick();
                    Assert.False(System.IO.File.Exists(shortcut));
                }
            }
            finally
            {
                System.Environment.CurrentDirectory = directory;
                System.IO.Directory.Delete(temp, true);
            }
        }
    }
}
