using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ElonaBackup
{
    /// <summary>
    /// Logs to its list each game it finds and each backup; its timer polls for both.
    /// </summary>
    public class MainForm : System.Windows.Forms.Form
    {
        Font font = null;
        internal System.Collections.Generic.List<Elona> elonas = new System.Collections.Generic.List<Elona>();

        public MainForm()
        {
            InitializeComponent();
            button1.Text = TelriRa.LocalizedString.LANG("Option", "オプション");
        }

        /// <summary>
        /// Only direct child controls get the font; nested controls inherit through their parents.
        /// </summary>
        public void SetFont(Font _font)
        {
            font = _font;
            foreach(Control control in this.Controls)
            {
                control.Font = _font;
            }
        }

        private void button1_Click(object sender, System.EventArgs e)
        {
            using(OptionForm option_form = new OptionForm())
            {
                option_form.SetFont(font);
                option_form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Backs up pending saves first, so a game that saves and then closes is still backed up.
        /// </summary>
        internal void timer1_Tick(object sender, System.EventArgs e)
        {
            // The 7-Zip failure dialog runs a message loop; a tick inside it would change the list
            // of games this one is walking.
            timer1.Stop();
            try
            {
                foreach(Elona elona in elonas)
                {
                    if(elona.IsBackupNeeded() && elona.DoBackup(listBox1))
                    {
                        listBox1.Items.Add(TelriRa.LocalizedString.LANG("Backed up: ", "バックアップしました: ") + Path.GetFileName(elona.save_character_dir));
                    }
                }

                System.Collections.Generic.List<System.IntPtr> window_handles = Elona.FindElonaWindows();
                for(int i = elonas.Count - 1; i >= 0; i--)
                {
                    if(!window_handles.Contains(elonas[i].hWnd))
                    {
                        listBox1.Items.Add(TelriRa.LocalizedString.LANG("Closed: ", "終了しました: ") + elonas[i].GetPartCaption());
                        elonas[i].Dispose();
                        elonas.RemoveAt(i);
                    }
                }
                foreach(System.IntPtr window_handle in window_handles)
                {
                    if(!elonas.Exists(elona => elona.hWnd == window_handle))
                    {
                        AddElona(window_handle);
                    }
                }
            }
            finally
            {
                timer1.Start();
            }
        }

        private void AddElona(System.IntPtr window_handle)
        {
            Elona elona = new Elona();
            System.Text.StringBuilder str = new System.Text.StringBuilder(256);
            uint process_id;

            elona.hWnd = window_handle;
            NativeMethods.GetWindowTextW(window_handle, str, str.Capacity);
            elona.caption = str.ToString();
            NativeMethods.GetWindowThreadProcessId(window_handle, out process_id);
            elona.process = System.Diagnostics.Process.GetProcessById((int)process_id);
            elona.process_name = elona.process.ProcessName;
            elona.dir = Path.GetDirectoryName(elona.process.MainModule.FileName);
            elona.save_root_dir = Path.Combine(elona.dir, "save");
            elona.backup_root_dir = Path.Combine(elona.dir, "backup");
            elona.CreateFileSystemWatcher();
            elonas.Add(elona);
            listBox1.Items.Add(TelriRa.LocalizedString.LANG("Found: ", "見つけました: ") + elona.GetPartCaption());
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                foreach(Elona elona in elonas)
                {
                    elona.Dispose();
                }
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox1.HorizontalScrollbar = true;
            this.listBox1.IntegralHeight = false;
            this.listBox1.Location = new System.Drawing.Point(12, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(460, 301);
            this.listBox1.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(382, 319);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(90, 30);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 361);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.button1);
            this.Name = "MainForm";
            this.Text = "ElonaBackup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button button1;
        internal System.Windows.Forms.Timer timer1;
    }
}
