namespace EvnoVex
{
    partial class FormMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			this.communicationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.generalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.button_software_version_program_start = new System.Windows.Forms.Button();
			this.groupBoxActionButtons = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.rich_text_box_user_information = new System.Windows.Forms.RichTextBox();
			this.button_open_file = new System.Windows.Forms.Button();
			this.groupBoxSelectFile = new System.Windows.Forms.GroupBox();
			this.combo_box_software_version_file_name = new System.Windows.Forms.ComboBox();
			this.text_box_software_version_file_name = new System.Windows.Forms.TextBox();
			this.groupBoxProgrammingInformation = new System.Windows.Forms.GroupBox();
			this.TextBoxProcessTime = new System.Windows.Forms.TextBox();
			this.TextBoxStopTime = new System.Windows.Forms.TextBox();
			this.TextBoxStartTime = new System.Windows.Forms.TextBox();
			this.LabelTotalBurnTime = new System.Windows.Forms.Label();
			this.LabelBurnEndTime = new System.Windows.Forms.Label();
			this.LabelBurnStartTime = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.RadioButtonProgrammSoftwareVersionUSB = new System.Windows.Forms.RadioButton();
			this.RadioButtonConvertHexToBin = new System.Windows.Forms.RadioButton();
			this.RadioButtonProgrammSoftwareVersionStLink = new System.Windows.Forms.RadioButton();
			this.progress_bar_programmer_status = new System.Windows.Forms.ProgressBar();
			this.timer_loading = new System.Windows.Forms.Timer(this.components);
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.communicationSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timer_programming = new System.Windows.Forms.Timer(this.components);
			this.groupBoxActionButtons.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBoxSelectFile.SuspendLayout();
			this.groupBoxProgrammingInformation.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// communicationToolStripMenuItem
			// 
			this.communicationToolStripMenuItem.Name = "communicationToolStripMenuItem";
			this.communicationToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
			// 
			// generalToolStripMenuItem
			// 
			this.generalToolStripMenuItem.Name = "generalToolStripMenuItem";
			this.generalToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
			// 
			// button_software_version_program_start
			// 
			this.button_software_version_program_start.Enabled = false;
			this.button_software_version_program_start.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Gray;
			this.button_software_version_program_start.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.button_software_version_program_start.Image = global::EvnoVex.Properties.Resources.clickable_start;
			this.button_software_version_program_start.Location = new System.Drawing.Point(74, 22);
			this.button_software_version_program_start.Name = "button_software_version_program_start";
			this.button_software_version_program_start.Size = new System.Drawing.Size(60, 60);
			this.button_software_version_program_start.TabIndex = 0;
			this.button_software_version_program_start.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
			this.button_software_version_program_start.UseVisualStyleBackColor = true;
			this.button_software_version_program_start.Click += new System.EventHandler(this.button_software_version_program_start_Click);
			// 
			// groupBoxActionButtons
			// 
			this.groupBoxActionButtons.Controls.Add(this.button_software_version_program_start);
			this.groupBoxActionButtons.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(177)));
			this.groupBoxActionButtons.Location = new System.Drawing.Point(444, 28);
			this.groupBoxActionButtons.Name = "groupBoxActionButtons";
			this.groupBoxActionButtons.Size = new System.Drawing.Size(210, 90);
			this.groupBoxActionButtons.TabIndex = 34;
			this.groupBoxActionButtons.TabStop = false;
			this.groupBoxActionButtons.Text = "Program Software Version";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.rich_text_box_user_information);
			this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.groupBox2.Location = new System.Drawing.Point(0, 200);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(654, 231);
			this.groupBox2.TabIndex = 35;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "User Information";
			// 
			// rich_text_box_user_information
			// 
			this.rich_text_box_user_information.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.rich_text_box_user_information.Location = new System.Drawing.Point(7, 21);
			this.rich_text_box_user_information.Name = "rich_text_box_user_information";
			this.rich_text_box_user_information.ReadOnly = true;
			this.rich_text_box_user_information.Size = new System.Drawing.Size(641, 204);
			this.rich_text_box_user_information.TabIndex = 32;
			this.rich_text_box_user_information.TabStop = false;
			this.rich_text_box_user_information.Text = "";
			// 
			// button_open_file
			// 
			this.button_open_file.Image = global::EvnoVex.Properties.Resources.image_open_file_small;
			this.button_open_file.Location = new System.Drawing.Point(606, 17);
			this.button_open_file.Name = "button_open_file";
			this.button_open_file.Size = new System.Drawing.Size(42, 24);
			this.button_open_file.TabIndex = 0;
			this.button_open_file.TextImageRelation = System.Windows.Forms.TextImageRelation.TextAboveImage;
			this.button_open_file.UseVisualStyleBackColor = true;
			this.button_open_file.Click += new System.EventHandler(this.button_open_file_Click);
			// 
			// groupBoxSelectFile
			// 
			this.groupBoxSelectFile.Controls.Add(this.combo_box_software_version_file_name);
			this.groupBoxSelectFile.Controls.Add(this.button_open_file);
			this.groupBoxSelectFile.Controls.Add(this.text_box_software_version_file_name);
			this.groupBoxSelectFile.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(177)));
			this.groupBoxSelectFile.Location = new System.Drawing.Point(0, 118);
			this.groupBoxSelectFile.Name = "groupBoxSelectFile";
			this.groupBoxSelectFile.Size = new System.Drawing.Size(654, 45);
			this.groupBoxSelectFile.TabIndex = 0;
			this.groupBoxSelectFile.TabStop = false;
			this.groupBoxSelectFile.Text = "Select File";
			// 
			// combo_box_software_version_file_name
			// 
			this.combo_box_software_version_file_name.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combo_box_software_version_file_name.FormattingEnabled = true;
			this.combo_box_software_version_file_name.Location = new System.Drawing.Point(6, 17);
			this.combo_box_software_version_file_name.Name = "combo_box_software_version_file_name";
			this.combo_box_software_version_file_name.Size = new System.Drawing.Size(594, 24);
			this.combo_box_software_version_file_name.TabIndex = 38;
			this.combo_box_software_version_file_name.SelectedIndexChanged += new System.EventHandler(this.combo_box_software_version_file_name_SelectedIndexChanged);
			// 
			// text_box_software_version_file_name
			// 
			this.text_box_software_version_file_name.Location = new System.Drawing.Point(6, 18);
			this.text_box_software_version_file_name.Name = "text_box_software_version_file_name";
			this.text_box_software_version_file_name.ReadOnly = true;
			this.text_box_software_version_file_name.Size = new System.Drawing.Size(594, 22);
			this.text_box_software_version_file_name.TabIndex = 39;
			this.text_box_software_version_file_name.Visible = false;
			// 
			// groupBoxProgrammingInformation
			// 
			this.groupBoxProgrammingInformation.Controls.Add(this.TextBoxProcessTime);
			this.groupBoxProgrammingInformation.Controls.Add(this.TextBoxStopTime);
			this.groupBoxProgrammingInformation.Controls.Add(this.TextBoxStartTime);
			this.groupBoxProgrammingInformation.Controls.Add(this.LabelTotalBurnTime);
			this.groupBoxProgrammingInformation.Controls.Add(this.LabelBurnEndTime);
			this.groupBoxProgrammingInformation.Controls.Add(this.LabelBurnStartTime);
			this.groupBoxProgrammingInformation.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.groupBoxProgrammingInformation.Location = new System.Drawing.Point(12, 28);
			this.groupBoxProgrammingInformation.Name = "groupBoxProgrammingInformation";
			this.groupBoxProgrammingInformation.Size = new System.Drawing.Size(210, 90);
			this.groupBoxProgrammingInformation.TabIndex = 35;
			this.groupBoxProgrammingInformation.TabStop = false;
			this.groupBoxProgrammingInformation.Text = "Programming Information";
			// 
			// TextBoxProcessTime
			// 
			this.TextBoxProcessTime.BackColor = System.Drawing.SystemColors.Menu;
			this.TextBoxProcessTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextBoxProcessTime.Location = new System.Drawing.Point(88, 61);
			this.TextBoxProcessTime.Name = "TextBoxProcessTime";
			this.TextBoxProcessTime.Size = new System.Drawing.Size(94, 15);
			this.TextBoxProcessTime.TabIndex = 42;
			this.TextBoxProcessTime.TabStop = false;
			this.TextBoxProcessTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// TextBoxStopTime
			// 
			this.TextBoxStopTime.BackColor = System.Drawing.SystemColors.Menu;
			this.TextBoxStopTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextBoxStopTime.Location = new System.Drawing.Point(88, 39);
			this.TextBoxStopTime.Name = "TextBoxStopTime";
			this.TextBoxStopTime.Size = new System.Drawing.Size(94, 15);
			this.TextBoxStopTime.TabIndex = 41;
			this.TextBoxStopTime.TabStop = false;
			this.TextBoxStopTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// TextBoxStartTime
			// 
			this.TextBoxStartTime.BackColor = System.Drawing.SystemColors.Menu;
			this.TextBoxStartTime.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.TextBoxStartTime.Location = new System.Drawing.Point(88, 18);
			this.TextBoxStartTime.Name = "TextBoxStartTime";
			this.TextBoxStartTime.ReadOnly = true;
			this.TextBoxStartTime.Size = new System.Drawing.Size(94, 15);
			this.TextBoxStartTime.TabIndex = 0;
			this.TextBoxStartTime.TabStop = false;
			this.TextBoxStartTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// LabelTotalBurnTime
			// 
			this.LabelTotalBurnTime.AutoSize = true;
			this.LabelTotalBurnTime.Location = new System.Drawing.Point(6, 61);
			this.LabelTotalBurnTime.Name = "LabelTotalBurnTime";
			this.LabelTotalBurnTime.Size = new System.Drawing.Size(76, 16);
			this.LabelTotalBurnTime.TabIndex = 2;
			this.LabelTotalBurnTime.Text = "Total Time:";
			// 
			// LabelBurnEndTime
			// 
			this.LabelBurnEndTime.AutoSize = true;
			this.LabelBurnEndTime.Location = new System.Drawing.Point(6, 39);
			this.LabelBurnEndTime.Name = "LabelBurnEndTime";
			this.LabelBurnEndTime.Size = new System.Drawing.Size(69, 16);
			this.LabelBurnEndTime.TabIndex = 1;
			this.LabelBurnEndTime.Text = "End Time:";
			// 
			// LabelBurnStartTime
			// 
			this.LabelBurnStartTime.AutoSize = true;
			this.LabelBurnStartTime.Location = new System.Drawing.Point(6, 18);
			this.LabelBurnStartTime.Name = "LabelBurnStartTime";
			this.LabelBurnStartTime.Size = new System.Drawing.Size(72, 16);
			this.LabelBurnStartTime.TabIndex = 0;
			this.LabelBurnStartTime.Text = "Start Time:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.RadioButtonProgrammSoftwareVersionUSB);
			this.groupBox1.Controls.Add(this.RadioButtonConvertHexToBin);
			this.groupBox1.Controls.Add(this.RadioButtonProgrammSoftwareVersionStLink);
			this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
			this.groupBox1.Location = new System.Drawing.Point(228, 28);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(210, 90);
			this.groupBox1.TabIndex = 37;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Programming options";
			// 
			// RadioButtonProgrammSoftwareVersionUSB
			// 
			this.RadioButtonProgrammSoftwareVersionUSB.AutoSize = true;
			this.RadioButtonProgrammSoftwareVersionUSB.Enabled = false;
			this.RadioButtonProgrammSoftwareVersionUSB.Location = new System.Drawing.Point(7, 44);
			this.RadioButtonProgrammSoftwareVersionUSB.Name = "RadioButtonProgrammSoftwareVersionUSB";
			this.RadioButtonProgrammSoftwareVersionUSB.Size = new System.Drawing.Size(144, 20);
			this.RadioButtonProgrammSoftwareVersionUSB.TabIndex = 2;
			this.RadioButtonProgrammSoftwareVersionUSB.Text = "Program using USB";
			this.RadioButtonProgrammSoftwareVersionUSB.UseVisualStyleBackColor = true;
			this.RadioButtonProgrammSoftwareVersionUSB.CheckedChanged += new System.EventHandler(this.RadioButtonProgrammSoftwareVersionUSB_CheckedChanged);
			// 
			// RadioButtonConvertHexToBin
			// 
			this.RadioButtonConvertHexToBin.AutoSize = true;
			this.RadioButtonConvertHexToBin.Location = new System.Drawing.Point(7, 65);
			this.RadioButtonConvertHexToBin.Name = "RadioButtonConvertHexToBin";
			this.RadioButtonConvertHexToBin.Size = new System.Drawing.Size(147, 20);
			this.RadioButtonConvertHexToBin.TabIndex = 1;
			this.RadioButtonConvertHexToBin.Text = "Convert *.hex to *.bin";
			this.RadioButtonConvertHexToBin.UseVisualStyleBackColor = true;
			// 
			// RadioButtonProgrammSoftwareVersionStLink
			// 
			this.RadioButtonProgrammSoftwareVersionStLink.AutoSize = true;
			this.RadioButtonProgrammSoftwareVersionStLink.Checked = true;
			this.RadioButtonProgrammSoftwareVersionStLink.Location = new System.Drawing.Point(7, 22);
			this.RadioButtonProgrammSoftwareVersionStLink.Name = "RadioButtonProgrammSoftwareVersionStLink";
			this.RadioButtonProgrammSoftwareVersionStLink.Size = new System.Drawing.Size(162, 20);
			this.RadioButtonProgrammSoftwareVersionStLink.TabIndex = 0;
			this.RadioButtonProgrammSoftwareVersionStLink.TabStop = true;
			this.RadioButtonProgrammSoftwareVersionStLink.Text = "Program using ST-Link";
			this.RadioButtonProgrammSoftwareVersionStLink.UseVisualStyleBackColor = true;
			// 
			// progress_bar_programmer_status
			// 
			this.progress_bar_programmer_status.Location = new System.Drawing.Point(6, 171);
			this.progress_bar_programmer_status.Name = "progress_bar_programmer_status";
			this.progress_bar_programmer_status.Size = new System.Drawing.Size(648, 23);
			this.progress_bar_programmer_status.TabIndex = 38;
			// 
			// timer_loading
			// 
			this.timer_loading.Tick += new System.EventHandler(this.timer_loading_Tick);
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(662, 24);
			this.menuStrip1.TabIndex = 39;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.communicationSettingsToolStripMenuItem});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(61, 20);
			this.toolStripMenuItem1.Text = "Options";
			// 
			// communicationSettingsToolStripMenuItem
			// 
			this.communicationSettingsToolStripMenuItem.Name = "communicationSettingsToolStripMenuItem";
			this.communicationSettingsToolStripMenuItem.Size = new System.Drawing.Size(214, 22);
			this.communicationSettingsToolStripMenuItem.Text = "Communication settings...";
			this.communicationSettingsToolStripMenuItem.Click += new System.EventHandler(this.communicationSettingsToolStripMenuItem_Click);
			// 
			// timer_programming
			// 
			this.timer_programming.Tick += new System.EventHandler(this.timer_programming_Tick);
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(662, 434);
			this.Controls.Add(this.progress_bar_programmer_status);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBoxProgrammingInformation);
			this.Controls.Add(this.groupBoxSelectFile);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBoxActionButtons);
			this.Controls.Add(this.menuStrip1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MainMenuStrip = this.menuStrip1;
			this.MaximizeBox = false;
			this.Name = "FormMain";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "IXVIRO Software Programmer";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.Shown += new System.EventHandler(this.FormMain_Shown);
			this.groupBoxActionButtons.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBoxSelectFile.ResumeLayout(false);
			this.groupBoxSelectFile.PerformLayout();
			this.groupBoxProgrammingInformation.ResumeLayout(false);
			this.groupBoxProgrammingInformation.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.ToolStripMenuItem communicationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem generalToolStripMenuItem;
		private System.Windows.Forms.Button button_software_version_program_start;
        private System.Windows.Forms.GroupBox groupBoxActionButtons;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button button_open_file;
        private System.Windows.Forms.GroupBox groupBoxSelectFile;
        private System.Windows.Forms.RichTextBox rich_text_box_user_information;
        private System.Windows.Forms.ComboBox combo_box_software_version_file_name;
        private System.Windows.Forms.GroupBox groupBoxProgrammingInformation;
        private System.Windows.Forms.Label LabelBurnStartTime;
        private System.Windows.Forms.Label LabelTotalBurnTime;
        private System.Windows.Forms.Label LabelBurnEndTime;
		private System.Windows.Forms.TextBox TextBoxStartTime;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton RadioButtonConvertHexToBin;
		private System.Windows.Forms.RadioButton RadioButtonProgrammSoftwareVersionStLink;
		private System.Windows.Forms.ProgressBar progress_bar_programmer_status;
		private System.Windows.Forms.TextBox TextBoxStopTime;
		private System.Windows.Forms.TextBox TextBoxProcessTime;
		private System.Windows.Forms.Timer timer_loading;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem communicationSettingsToolStripMenuItem;
		public System.Windows.Forms.RadioButton RadioButtonProgrammSoftwareVersionUSB;
		private System.Windows.Forms.TextBox text_box_software_version_file_name;
		private System.Windows.Forms.Timer timer_programming;
	}
}
