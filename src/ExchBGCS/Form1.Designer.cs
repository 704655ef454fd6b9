namespace ExchBGCS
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

        private void InitializeComponent()
        {
            this.bgWorkerAuditO365 = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerPrepareAudit = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerSqlDataFiller = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerMBUpdater = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerMBAPrepareAudit = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerMBAAudit = new System.ComponentModel.BackgroundWorker();
            this.bgWorkerSqlDataFillerMBA = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // bgWorkerAuditO365
            // 
            this.bgWorkerAuditO365.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerAuditO365_DoWork);
            // 
            // bgWorkerPrepareAudit
            // 
            this.bgWorkerPrepareAudit.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerPrepareAudit_DoWork);
            // 
            // bgWorkerSqlDataFiller
            // 
            this.bgWorkerSqlDataFiller.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerSqlDataFiller_DoWork);
            // 
            // bgWorkerMBUpdater
            // 
            this.bgWorkerMBUpdater.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerMBUpdater_DoWork);
            // 
            // bgWorkerSqlDataFillerMBA
            // 
            this.bgWorkerSqlDataFillerMBA.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorkerSqlDataFillerMBA_DoWork);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(10, 10);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "ExchBGCS";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.BackgroundWorker bgWorkerAuditO365;
        private System.ComponentModel.BackgroundWorker bgWorkerPrepareAudit;
        private System.ComponentModel.BackgroundWorker bgWorkerSqlDataFiller;
        private System.ComponentModel.BackgroundWorker bgWorkerMBUpdater;
        private System.ComponentModel.BackgroundWorker bgWorkerMBAPrepareAudit;
        private System.ComponentModel.BackgroundWorker bgWorkerMBAAudit;
        private System.ComponentModel.BackgroundWorker bgWorkerSqlDataFillerMBA;
    }
}
