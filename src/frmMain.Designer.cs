namespace FSiOSvr
{
    partial class frmMain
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
            this.lblIPCaption = new System.Windows.Forms.Label();
            this.lblIP = new System.Windows.Forms.Label();
            this.lstIP = new System.Windows.Forms.ListBox();
            this.lblPortCaption = new System.Windows.Forms.Label();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.btnStart = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.lblServerCaption = new System.Windows.Forms.Label();
            this.lblServerLog = new System.Windows.Forms.Label();
            this.lblFsuipcCaption = new System.Windows.Forms.Label();
            this.lblFsuipcLog = new System.Windows.Forms.Label();
            this.lblChartCaption = new System.Windows.Forms.Label();
            this.txtChartPath = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblFlightPlanCaption = new System.Windows.Forms.Label();
            this.txtFlightPlan = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            this.SuspendLayout();
            // 
            // lblIPCaption
            // 
            this.lblIPCaption.AutoSize = true;
            this.lblIPCaption.Location = new System.Drawing.Point(12, 15);
            this.lblIPCaption.Name = "lblIPCaption";
            this.lblIPCaption.Size = new System.Drawing.Size(55, 13);
            this.lblIPCaption.TabIndex = 0;
            this.lblIPCaption.Text = "Server IP";
            // 
            // lblIP
            // 
            this.lblIP.AutoSize = true;
            this.lblIP.Location = new System.Drawing.Point(100, 15);
            this.lblIP.Name = "lblIP";
            this.lblIP.Size = new System.Drawing.Size(10, 13);
            this.lblIP.TabIndex = 1;
            this.lblIP.Text = "-";
            // 
            // lstIP
            // 
            this.lstIP.FormattingEnabled = true;
            this.lstIP.Location = new System.Drawing.Point(100, 35);
            this.lstIP.Name = "lstIP";
            this.lstIP.Size = new System.Drawing.Size(260, 43);
            this.lstIP.TabIndex = 2;
            // 
            // lblPortCaption
            // 
            this.lblPortCaption.AutoSize = true;
            this.lblPortCaption.Location = new System.Drawing.Point(12, 90);
            this.lblPortCaption.Name = "lblPortCaption";
            this.lblPortCaption.Size = new System.Drawing.Size(26, 13);
            this.lblPortCaption.TabIndex = 3;
            this.lblPortCaption.Text = "Port";
            // 
            // numPort
            // 
            this.numPort.Location = new System.Drawing.Point(100, 88);
            this.numPort.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numPort.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(80, 20);
            this.numPort.TabIndex = 4;
            this.numPort.Value = new decimal(new int[] { 8009, 0, 0, 0 });
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(200, 86);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(75, 23);
            this.btnStart.TabIndex = 5;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(285, 86);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 23);
            this.btnStop.TabIndex = 6;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // lblServerCaption
            // 
            this.lblServerCaption.AutoSize = true;
            this.lblServerCaption.Location = new System.Drawing.Point(12, 120);
            this.lblServerCaption.Name = "lblServerCaption";
            this.lblServerCaption.Size = new System.Drawing.Size(38, 13);
            this.lblServerCaption.TabIndex = 7;
            this.lblServerCaption.Text = "Server";
            // 
            // lblServerLog
            // 
            this.lblServerLog.AutoSize = true;
            this.lblServerLog.Location = new System.Drawing.Point(100, 120);
            this.lblServerLog.Name = "lblServerLog";
            this.lblServerLog.Size = new System.Drawing.Size(10, 13);
            this.lblServerLog.TabIndex = 8;
            this.lblServerLog.Text = "-";
            // 
            // lblFsuipcCaption
            // 
            this.lblFsuipcCaption.AutoSize = true;
            this.lblFsuipcCaption.Location = new System.Drawing.Point(12, 143);
            this.lblFsuipcCaption.Name = "lblFsuipcCaption";
            this.lblFsuipcCaption.Size = new System.Drawing.Size(44, 13);
            this.lblFsuipcCaption.TabIndex = 9;
            this.lblFsuipcCaption.Text = "FSUIPC";
            // 
            // lblFsuipcLog
            // 
            this.lblFsuipcLog.AutoSize = true;
            this.lblFsuipcLog.Location = new System.Drawing.Point(100, 143);
            this.lblFsuipcLog.Name = "lblFsuipcLog";
            this.lblFsuipcLog.Size = new System.Drawing.Size(10, 13);
            this.lblFsuipcLog.TabIndex = 10;
            this.lblFsuipcLog.Text = "-";
            // 
            // lblChartCaption
            // 
            this.lblChartCaption.AutoSize = true;
            this.lblChartCaption.Location = new System.Drawing.Point(12, 170);
            this.lblChartCaption.Name = "lblChartCaption";
            this.lblChartCaption.Size = new System.Drawing.Size(64, 13);
            this.lblChartCaption.TabIndex = 11;
            this.lblChartCaption.Text = "Chart folder";
            // 
            // txtChartPath
            // 
            this.txtChartPath.Location = new System.Drawing.Point(100, 167);
            this.txtChartPath.Name = "txtChartPath";
            this.txtChartPath.ReadOnly = true;
            this.txtChartPath.Size = new System.Drawing.Size(220, 20);
            this.txtChartPath.TabIndex = 12;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(326, 165);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(34, 23);
            this.btnBrowse.TabIndex = 13;
            this.btnBrowse.Text = "...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // lblFlightPlanCaption
            // 
            this.lblFlightPlanCaption.AutoSize = true;
            this.lblFlightPlanCaption.Location = new System.Drawing.Point(12, 197);
            this.lblFlightPlanCaption.Name = "lblFlightPlanCaption";
            this.lblFlightPlanCaption.Size = new System.Drawing.Size(57, 13);
            this.lblFlightPlanCaption.TabIndex = 14;
            this.lblFlightPlanCaption.Text = "Flight plan";
            // 
            // txtFlightPlan
            // 
            this.txtFlightPlan.Location = new System.Drawing.Point(100, 194);
            this.txtFlightPlan.Multiline = true;
            this.txtFlightPlan.Name = "txtFlightPlan";
            this.txtFlightPlan.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtFlightPlan.Size = new System.Drawing.Size(260, 120);
            this.txtFlightPlan.TabIndex = 15;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(374, 326);
            this.Controls.Add(this.lblIPCaption);
            this.Controls.Add(this.lblIP);
            this.Controls.Add(this.lstIP);
            this.Controls.Add(this.lblPortCaption);
            this.Controls.Add(this.numPort);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.lblServerCaption);
            this.Controls.Add(this.lblServerLog);
            this.Controls.Add(this.lblFsuipcCaption);
            this.Controls.Add(this.lblFsuipcLog);
            this.Controls.Add(this.lblChartCaption);
            this.Controls.Add(this.txtChartPath);
            this.Controls.Add(this.btnBrowse);
            this.Controls.Add(this.lblFlightPlanCaption);
            this.Controls.Add(this.txtFlightPlan);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.Text = "FSiOSvr";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblIPCaption;
        private System.Windows.Forms.Label lblIP;
        private System.Windows.Forms.ListBox lstIP;
        private System.Windows.Forms.Label lblPortCaption;
        internal System.Windows.Forms.NumericUpDown numPort;
        internal System.Windows.Forms.Button btnStart;
        internal System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Label lblServerCaption;
        internal System.Windows.Forms.Label lblServerLog;
        private System.Windows.Forms.Label lblFsuipcCaption;
        internal System.Windows.Forms.Label lblFsuipcLog;
        private System.Windows.Forms.Label lblChartCaption;
        private System.Windows.Forms.TextBox txtChartPath;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.Label lblFlightPlanCaption;
        internal System.Windows.Forms.TextBox txtFlightPlan;
    }
}
