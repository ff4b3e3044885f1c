// FormProgress: the plain progress window that DORVOTRO_Interface opens when the host has no visible status strip (a label and a progress bar).
using System.Drawing;
using System.Windows.Forms;

namespace OA_InterfaceOptions
{
    public class FormProgress : Form
    {
        public Label label1;
        public ProgressBar progressBar1;

        public FormProgress()
        {
            label1 = new Label();
            progressBar1 = new ProgressBar();
            SuspendLayout();
            label1.Location = new Point(12, 9);
            label1.Size = new Size(360, 23);
            progressBar1.Location = new Point(12, 35);
            progressBar1.Size = new Size(360, 23);
            ClientSize = new Size(384, 70);
            Controls.Add(label1);
            Controls.Add(progressBar1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
