/*
 * Holds the application's disposable resources and the options dialog. DisposableObjects owns the
 * single-instance mutex manager and a font and frees them through the standard dispose pattern.
 * OptionForm shows whether a startup shortcut to this executable exists and, when OK is pressed,
 * creates or deletes it to match the check box, using the Windows Script Host shell object through
 * late-bound COM calls.
 */
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

using TelriRa;

namespace ElonaBackup
{
    /// <summary>
    /// Owner of resources that live for the whole run; Dispose may be called more than once, and
    /// later calls do nothing.
    /// </summary>
    class DisposableObjects : System.IDisposable
    {
        public TelriRa.MutexManager mutex_manager          = null;
        public Font font                                   = null;
        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if(!disposedValue)
            {
                // From the finalizer's thread the mutex could not be released; the manager's own
                // finalizer closes it.
                if(disposing && mutex_manager != null)
                {
                    mutex_manager.Dispose();
                    mutex_manager = null;
                }
                if(font != null)
                {
                    font.Dispose();
                    font = null;
                }
                disposedValue = true;
            }
        }

        ~DisposableObjects()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    public class OptionForm : System.Windows.Forms.Form
    {
        Font font = null;
        /// <summary>
        /// The check box starts from the shortcut's current existence, so opening and confirming
        /// the dialog unchanged makes no change.
        /// </summary>
        public OptionForm()
        {
            InitializeComponent();
            checkBox1.Checked = CheckShortcut();
            checkBox1.Text = TelriRa.LocalizedString.LANG("Run when Windows startup.", "Windowsの起動時に実行する（スタートアップに登録）");
            button1.Text = TelriRa.LocalizedString.LANG("OK", "OK");
            button2.Text = TelriRa.LocalizedString.LANG("Cancel", "キャンセル");
        }

        /// <summary>
        /// Applies the font only to direct child controls; controls nested inside them keep their
        /// own font unless they inherit it.
        /// </summary>
        public void SetFont(Font _font)
        {
            font = _font;
            foreach(Control control in this.Controls)
            {
                control.Font = _font;
            }
        }

        /// <summary>
        /// Acts only when the check box differs from the file on disk, so pressing OK repeatedly
        /// does no extra work; Cancel changes nothing.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            if(checkBox1.Checked)
            {
                if(!CheckShortcut())
                {
                    CreateShortcut();
                }
            }
            else
            {
                if(CheckShortcut())
                {
                    DeleteShortcut();
                }
            }
        }
        
        private string GetShortcutPath()
        {
            // The shortcut lives in the current user's Startup folder under a fixed name, which is
            // also how CheckShortcut detects it.
            return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup), "ElonaBackup.lnk");
        }

        private bool CheckShortcut()
        {
            return System.IO.File.Exists(GetShortcutPath());
        }

        private void CreateShortcut()
        {
            string shortcut = GetShortcutPath();
            string target = System.Windows.Forms.Application.ExecutablePath;

            // Late binding through the WshShell CLSID avoids a compile-time COM reference; each
            // property and method is reached by name through InvokeMember.
            System.Type tWS = System.Type.GetTypeFromCLSID(new System.Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")); //WshShell
            object objWS = System.Activator.CreateInstance(tWS);
            object objShortcut = tWS.InvokeMember("CreateShortcut", System.Reflection.BindingFlags.InvokeMethod, null, objWS, new object[] { shortcut });

            tWS.InvokeMember("TargetPath", System.Reflection.BindingFlags.SetProperty, null, objShortcut, new object[] { target });
            // The ",0" suffix picks the first icon resource in the executable.
            tWS.InvokeMember("IconLocation", System.Reflection.BindingFlags.SetProperty, null, objShortcut, new object[] { System.Windows.Forms.Application.ExecutablePath + ",0" });
            tWS.InvokeMember("Save", System.Reflection.BindingFlags.InvokeMethod, null, objShortcut, null);

            // Both runtime callable wrappers are released at once so the COM objects do not wait
            // for garbage collection.
            Marshal.FinalReleaseComObject(objShortcut);
            Marshal.FinalReleaseComObject(objWS);
        }

        private void DeleteShortcut()
        {
            TelriRa.SelnofenFile.DeleteFiles(GetShortcutPath());
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // button1
            //
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(186, 169);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 30);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            //
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(282, 169);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 30);
            this.button2.TabIndex = 0;
            this.button2.Text = "button1";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(12, 12);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(80, 16);
            this.checkBox1.TabIndex = 1;
            this.checkBox1.Text = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // OptionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 211);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "OptionForm";
            this.Text = "Config";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.CheckBox checkBox1;
    }
}
