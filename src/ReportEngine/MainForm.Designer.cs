namespace ReportEngine
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.textBoxExecutionIndex = new System.Windows.Forms.TextBox();
            this.buttonStart = new System.Windows.Forms.Button();
            this.listBoxResults = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.textBoxExecutionIndex.Location = new System.Drawing.Point(12, 12);
            this.textBoxExecutionIndex.Name = "textBoxExecutionIndex";
            this.textBoxExecutionIndex.Size = new System.Drawing.Size(100, 20);
            this.buttonStart.Location = new System.Drawing.Point(118, 10);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.Text = "Start";
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            this.listBoxResults.Location = new System.Drawing.Point(12, 40);
            this.listBoxResults.Name = "listBoxResults";
            this.listBoxResults.Size = new System.Drawing.Size(560, 300);
            this.ClientSize = new System.Drawing.Size(584, 352);
            this.Controls.Add(this.listBoxResults);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.textBoxExecutionIndex);
            this.Name = "MainForm";
            this.Text = "Report Engine";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBoxExecutionIndex;
        private System.Windows.Forms.Button buttonStart;
        private System.Windows.Forms.ListBox listBoxResults;
    }
}
