/*
 * Runs the report engine for the execution index typed in the text box, and lists in the list box
 * each generated file, or each failing subscription with its error message.
 */
using System;
using System.Windows.Forms;

namespace ReportEngine
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            ReportEngine reportEngine = new ReportEngine(Properties.Settings.Default.HQRConnectionString);
            reportEngine.ReportFileGenerated += (s, fileName) => listBoxResults.Items.Add(fileName);
            reportEngine.SubsciptionError += (ex, subscriptionId) => listBoxResults.Items.Add(string.Format("{0}: {1}", subscriptionId, ex.Message));
            reportEngine.Start(textBoxExecutionIndex.Text);
        }
    }
}
