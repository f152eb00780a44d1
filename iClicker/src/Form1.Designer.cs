namespace iClicker
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelFile = new System.Windows.Forms.Label();
            this.textBoxFile = new System.Windows.Forms.TextBox();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.labelConnection = new System.Windows.Forms.Label();
            this.comboBoxConnection = new System.Windows.Forms.ComboBox();
            this.checkBoxAdHoc = new System.Windows.Forms.CheckBox();
            this.checkBoxStaticIP = new System.Windows.Forms.CheckBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonStop = new System.Windows.Forms.Button();
            this.labelAddress = new System.Windows.Forms.Label();
            this.labelStatus = new System.Windows.Forms.Label();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            //
            // pictureBoxLogo
            //
            this.pictureBoxLogo.Image = global::iClicker.Properties.Resources.logo;
            this.pictureBoxLogo.Location = new System.Drawing.Point(12, 12);
            this.pictureBoxLogo.Size = new System.Drawing.Size(64, 64);
            //
            // labelTitle
            //
            this.labelTitle.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 14F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(90, 30);
            this.labelTitle.Size = new System.Drawing.Size(280, 30);
            //
            // labelFile
            //
            this.labelFile.Location = new System.Drawing.Point(12, 88);
            this.labelFile.Size = new System.Drawing.Size(300, 18);
            this.labelFile.Text = "Presentation file:";
            //
            // textBoxFile
            //
            this.textBoxFile.Location = new System.Drawing.Point(12, 108);
            this.textBoxFile.Size = new System.Drawing.Size(320, 20);
            //
            // buttonBrowse
            //
            this.buttonBrowse.Location = new System.Drawing.Point(340, 106);
            this.buttonBrowse.Size = new System.Drawing.Size(40, 24);
            this.buttonBrowse.Text = "...";
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            //
            // labelConnection
            //
            this.labelConnection.Location = new System.Drawing.Point(12, 140);
            this.labelConnection.Size = new System.Drawing.Size(300, 18);
            this.labelConnection.Text = "Connection:";
            //
            // comboBoxConnection
            //
            this.comboBoxConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxConnection.Location = new System.Drawing.Point(12, 160);
            this.comboBoxConnection.Size = new System.Drawing.Size(200, 21);
            //
            // checkBoxAdHoc
            //
            this.checkBoxAdHoc.Location = new System.Drawing.Point(12, 190);
            this.checkBoxAdHoc.Size = new System.Drawing.Size(160, 20);
            this.checkBoxAdHoc.Text = "Ad hoc network";
            //
            // checkBoxStaticIP
            //
            this.checkBoxStaticIP.Location = new System.Drawing.Point(180, 190);
            this.checkBoxStaticIP.Size = new System.Drawing.Size(160, 20);
            this.checkBoxStaticIP.Text = "Static IP";
            //
            // buttonStart
            //
            this.buttonStart.Image = global::iClicker.Properties.Resources.button_ok;
            this.buttonStart.Location = new System.Drawing.Point(12, 220);
            this.buttonStart.Size = new System.Drawing.Size(90, 28);
            this.buttonStart.Text = "Start";
            this.buttonStart.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            //
            // buttonStop
            //
            this.buttonStop.Enabled = false;
            this.buttonStop.Image = global::iClicker.Properties.Resources.button_cancel;
            this.buttonStop.Location = new System.Drawing.Point(110, 220);
            this.buttonStop.Size = new System.Drawing.Size(90, 28);
            this.buttonStop.Text = "Stop";
            this.buttonStop.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.buttonStop.Click += new System.EventHandler(this.buttonStop_Click);
            //
            // labelAddress
            //
            this.labelAddress.Location = new System.Drawing.Point(12, 260);
            this.labelAddress.Size = new System.Drawing.Size(370, 36);
            //
            // labelStatus
            //
            this.labelStatus.Location = new System.Drawing.Point(12, 300);
            this.labelStatus.Size = new System.Drawing.Size(370, 36);
            //
            // openFileDialog
            //
            this.openFileDialog.Filter = "PowerPoint (*.ppt;*.pptx)|*.ppt;*.pptx|All files (*.*)|*.*";
            //
            // Form1
            //
            this.ClientSize = new System.Drawing.Size(394, 344);
            this.Controls.Add(this.pictureBoxLogo);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelFile);
            this.Controls.Add(this.textBoxFile);
            this.Controls.Add(this.buttonBrowse);
            this.Controls.Add(this.labelConnection);
            this.Controls.Add(this.comboBoxConnection);
            this.Controls.Add(this.checkBoxAdHoc);
            this.Controls.Add(this.checkBoxStaticIP);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonStop);
            this.Controls.Add(this.labelAddress);
            this.Controls.Add(this.labelStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBoxLogo;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelFile;
        private System.Windows.Forms.TextBox textBoxFile;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.Label labelConnection;
        private System.Windows.Forms.ComboBox comboBoxConnection;
        private System.Windows.Forms.CheckBox checkBoxAdHoc;
        private System.Windows.Forms.CheckBox checkBoxStaticIP;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.Button buttonStop;
        private System.Windows.Forms.Label labelAddress;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
    }
}
