// Example of OA_InterfaceOptions: a window whose status strip DORVOTRO_Interface drives (progress, status text),
// then the progress window, amounts in words, a month name and a textual progress. "--auto" closes it after a few seconds.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using OA_InterfaceOptions;

namespace OA_InterfaceOptions.Example
{
    static class Program
    {
        /// <summary>
        /// Windows Forms requires the main thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form MainForm = new Form { Text = "OA_InterfaceOptions example", ClientSize = new Size(640, 220) };
            Label Texts = new Label { Dock = DockStyle.Fill, Font = new Font("DejaVu Sans", 10), Padding = new Padding(8) };
            StatusStrip Strip = new StatusStrip();
            ToolStripProgressBar Bar = new ToolStripProgressBar { Visible = false };
            ToolStripStatusLabel Status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            // the items the library indexes: Items[3] is the status text
            Strip.Items.AddRange(new ToolStripItem[] { new ToolStripStatusLabel("demo.sdf"), new ToolStripStatusLabel("sa"), Bar, Status });
            MainForm.Controls.Add(Texts);
            MainForm.Controls.Add(Strip);

            // The interface object is handed the form, strip, bar and label that it updates.
            DORVOTRO_Interface Interface = new DORVOTRO_Interface { MainForm = MainForm, MainFormStatusBar = Strip, ProgressBar = Bar, StatusBarLabel = Status };

            // Runs once the form is visible. The work runs on the UI thread, and each phase takes
            // about 10 × 100 ms, or one second.
            MainForm.Shown += delegate
            {
                Interface.ProgressStart(10, "Working on the status strip...");
                for (int i = 0; i < 10; i++) { Thread.Sleep(100); Interface.Progress(); }
                Interface.ProgressFinish();

                Strip.Visible = false;                      // no status strip: the progress window opens instead
                Interface.ProgressStart(10, "Working in the progress window...");
                for (int i = 0; i < 10; i++) { Thread.Sleep(100); Interface.Progress(); }
                Interface.ProgressFinish();
                Strip.Visible = true;

                // The same amount is converted in two languages and currencies, next to a month
                // name in two forms and a textual progress.
                Texts.Text = "1234.56 GEL: " + Interface.ConvertMoneyToText("1234.56", "GE", "GEL", "", "", false) + "\n"
                    + "1234.56 USD: " + Interface.ConvertMoneyToText("1234.56", "EN", "USD", "", "", false) + "\n"
                    + "Month 5: " + Interface.GetMonthName(5) + " / " + Interface.GetMonthName(5, false, true, "EN") + "\n"
                    + "Progress 7 of 10: " + Interface.TextualProgress(10, 7);
                // The texts are also written to the console, so an --auto run leaves them in its
                // output.
                Console.WriteLine(Texts.Text);
                Interface.SetStatusBarLabel("Done");
                if (Array.IndexOf(args, "--auto") >= 0)
                {
                    // A Windows Forms timer ticks on the UI thread, so closing the main form after
                    // 3000 ms also ends Application.Run.
                    System.Windows.Forms.Timer Close = new System.Windows.Forms.Timer { Interval = 3000 };
                    Close.Tick += delegate { MainForm.Close(); };
                    Close.Start();
                }
            };
            Application.Run(MainForm);
        }
    }
}
