/*
 * Reports progress and status text either on the host form's status strip or, when the status
 * label is hidden, in a separate FormProgress window that the class creates on demand and closes
 * itself. The direct methods touch the controls and, on any exception, hand the same request to an
 * Ex variant that marshals the status-strip work onto MainForm's thread through Invoke. All of
 * them share the step counter ProgressBarValue and the MyFormProgress reference, so each run
 * should go through a start call, any number of progress calls and a finish call. MainForm,
 * ProgressBar, StatusBarLabel and MainFormStatusBar must be assigned before any progress method
 * runs. The class also offers a cached resource-manager lookup, month names, money-to-text
 * dispatch by language and a text-drawn progress bar.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Data.Common;
using System.Windows.Forms;
using System.Reflection;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Resources;


namespace OA_InterfaceOptions
{
    /// <summary>
    /// Exposes the class to COM clients as well as to .NET callers.
    /// </summary>
    [ComVisible(true)]
    public class DORVOTRO_Interface
    {
        public SqlCeConnection InterfaceDBConnection = new SqlCeConnection();
        // ===================================================================================================
        // Events
        public event GetInterfaceOptionsEventHandler GetInterfaceOptions;
        /// <summary>
        /// Raises GetInterfaceOptions with this instance as sender, and does nothing when there are
        /// no subscribers.
        /// </summary>
        protected virtual void OnGetInterfaceOptions(GetInterfaceOptionsEventArgs e) { if (GetInterfaceOptions != null) GetInterfaceOptions(this, e); }
        // ===================================================================================================
        private int ProgressBarValue;
        /// <summary>
        /// Used only for InvokeRequired/Invoke, so the Ex methods need it set even when they are
        /// called from the UI thread.
        /// </summary>
        public Form MainForm;
        public ToolStripProgressBar ProgressBar;
        /// <summary>
        /// Its Visible flag decides, on every call, whether output goes to the status strip or to
        /// the FormProgress window.
        /// </summary>
        public ToolStripStatusLabel StatusBarLabel;

        /// <summary>
        /// SetStatusBarLabel writes to this strip's item at index 3 instead of going through
        /// StatusBarLabel, so the strip must hold at least four items.
        /// </summary>
        public StatusStrip MainFormStatusBar;
        public string LanguageAbreviation;                                                  // LanguageAbreviation (US, GE, RU etc)
        /// <summary>
        /// Searched by GetGlobalRM_IndexByName, which matches entries by BaseName and skips null
        /// entries.
        /// </summary>
        public ResourceManager[] GlobalRM = null;                                           // GlobalRM – Global resource manager by default will be null(in this case will be used internal default values of all translated strings). Neccessary when used Excels templates and we wont to make is international
        /// <summary>
        /// PreviousFindRM_Name and PreviousFindGlobalRMIndex cache the last successful lookup of
        /// GetGlobalRM_IndexByName. Failed lookups leave them unchanged.
        /// </summary>
        public string PreviousFindRM_Name = "";
        public int PreviousFindGlobalRMIndex;
        public int Major;
        public int Minor;
        public int Revision;
        public int BuildNumber;

        public System.Windows.Forms.ToolStripMenuItem MacroMnuItems = new System.Windows.Forms.ToolStripMenuItem();                 // Menu Items for MACROS`
        public ToolStripSplitButton MacroButtonItem = new ToolStripSplitButton();                                                   // Side buuton for MACROS
        #region LocalForms

        /// <summary>
        /// Null whenever no progress window is open. It is created lazily on the fallback path and
        /// set back to null after Close so that the next call builds a fresh window.
        /// </summary>
        private FormProgress MyFormProgress = null;

        /// <summary>
        /// Returns the index of the resource manager whose BaseName equals the normalized name, or
        /// -1 when GlobalRM is null or nothing matches. The first match wins. A null RM_Name throws
        /// at IndexOf.
        /// </summary>
        public int GetGlobalRM_IndexByName(string RM_Name)
        {
            string local_RM_Name = RM_Name;
            // Appends ".Dictionary" only when it is absent. For example, "Sales " becomes
            // "Sales.Dictionary", while "Sales.Dictionary " keeps its trailing space because Trim
            // runs only on the appending path.
            if (RM_Name.IndexOf(".Dictionary") == -1) local_RM_Name = RM_Name.Trim() + ".Dictionary";

            // The cache is checked before GlobalRM is examined at all, so a repeated name returns
            // the stored index without searching.
            if (local_RM_Name == PreviousFindRM_Name) return PreviousFindGlobalRMIndex;

            if (GlobalRM == null) return -1;
            for (int i = 0; i < GlobalRM.Length; i++)
            {
                if (GlobalRM[i] != null)
                {
                    if (GlobalRM[i].BaseName == local_RM_Name)
                    {
                        PreviousFindRM_Name = local_RM_Name;
                        PreviousFindGlobalRMIndex = i;
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Updates status text on whichever display is active. This method has no try/catch, so it
        /// is not redirected to SetStatusBarLabelEx when called from another thread.
        /// </summary>
        public void SetStatusBarLabel(string Text = "")
        {
            if (StatusBarLabel.Visible)
            {
                if (string.IsNullOrEmpty(Text))
                    MainFormStatusBar.Items[3].Text = "";
                else
                    MainFormStatusBar.Items[3].Text = Text;
                // Pumps the message queue so the new text paints while long synchronous work keeps
                // the UI thread busy.
                Application.DoEvents();
                return;
            }
            if (MyFormProgress == null) MyFormProgress = new FormProgress();
            if (MyFormProgress.Visible == false) MyFormProgress.Show();
            MyFormProgress.label1.Text = Text;

            // An empty text while the window's bar is at 0 means no progress is running, so the
            // window is closed. A call with "" and no open window therefore creates the window,
            // shows it and closes it again at once.
            if(MyFormProgress.progressBar1.Value == 0 && Text == "")
            {
                MyFormProgress.label1.Text = "";
                MyFormProgress.Close();
                MyFormProgress = null;
            }
            Application.DoEvents();

        }

        /// <summary>
        /// Resets the counter and bar and sets the bar's Maximum. On the status strip it also makes
        /// the bar visible. It changes the label text only when a non-empty text is given.
        /// </summary>
        public void ProgressStart(int MaxVelue, string StatusBarLabelText = "")
        {


            try
            {
                if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                {


                    ProgressBar.Value = 0;
                    ProgressBarValue = 0;
                    ProgressBar.Maximum = MaxVelue;
                    ProgressBar.Visible = true;
                    if (StatusBarLabelText != "")
                    {
                        StatusBarLabel.Text = StatusBarLabelText;
                    }
                    Application.DoEvents();

                    return;
                }
                if (MyFormProgress == null) MyFormProgress = new FormProgress();
                if (MyFormProgress.Visible == false) MyFormProgress.Show();
                MyFormProgress.progressBar1.Maximum = MaxVelue;
                if (StatusBarLabelText != "") MyFormProgress.label1.Text = StatusBarLabelText;
                MyFormProgress.progressBar1.Value = 0;
                ProgressBarValue = 0;
                Application.DoEvents();
            }
            catch
            {                    // if conteroler is in another thread
                // The catch takes any exception, not only cross-thread access. The Ex variant
                // repeats the whole start, using MainForm.Invoke when required.
                ProgressStartEx(MaxVelue, StatusBarLabelText);
            }


        }

        /// <summary>
        /// With the default -1 the call advances the counter by one and shows it. With another
        /// value it shows that value but leaves the counter alone. Example: after ProgressStart,
        /// three Progress() calls show 3; Progress(10) shows 10 with the counter still at 3; the
        /// next Progress() shows 4.
        /// </summary>
        public void Progress(int ProgressValue = -1)
        {
            try
            {
                if (ProgressValue == -1)
                {
                    ProgressBarValue++;
                    ProgressPropety = ProgressBarValue;
                }
                else
                    ProgressPropety = ProgressValue;

            }
            catch
            {                    // if conteroler is in another thread
                // In the step case the counter was already incremented before the setter threw, so
                // the same value is reused here instead of being incremented a second time.
                ProgressEx = ProgressValue == -1 ? ProgressBarValue : ProgressValue;
            }
        }

        /// <summary>
        /// On the status strip, values of 0 or less and values above Maximum are ignored silently.
        /// The window bar accepts anything up to its Maximum. If MyFormProgress is null here, the
        /// exception returns to Progress, which retries through ProgressEx.
        /// </summary>
        private int ProgressPropety
        {
            set
            {
                if (StatusBarLabel.Visible)
                {
                    if (value > 0 && value <= ProgressBar.Maximum)
                    {
                        ProgressBar.Value = value;
                    }
                }
                else
                {
                    if (value <= MyFormProgress.progressBar1.Maximum)
                    {
                        MyFormProgress.progressBar1.Value = value;
                        // Forces an immediate repaint of the window's bar before DoEvents runs.
                        MyFormProgress.progressBar1.Refresh();
                    }
                }
                Application.DoEvents();
            }
        }



        /// <summary>
        /// Resets and hides the status-strip bar when the label is visible. It then closes any open
        /// progress window whichever display was in use, so one call cleans up both.
        /// </summary>
        public void ProgressFinish()
        {

            try
            {
                if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                {
                    ProgressBar.Value = 0;
                    ProgressBarValue = 0;
                    StatusBarLabel.Text = "";
                    ProgressBar.Visible = false;
                }
                // With no window open this returns early, so the DoEvents at the end of the method
                // is skipped on this path.
                if (MyFormProgress == null) return;
                MyFormProgress.label1.Text = "";
                MyFormProgress.Close();
                MyFormProgress = null;
            }
            catch
            {                    // if conteroler is in another thread
                ProgressFinishEx();
            }

            Application.DoEvents();
        }
        #endregion //LocalForms
        #region ProgressBar+InterfaceLabel Events

        /// <summary>
        /// Thread-aware form of SetStatusBarLabel. It writes to StatusBarLabel itself rather than
        /// to strip item 3, and it uses the same close-on-empty rule for the window.
        /// </summary>
        public void SetStatusBarLabelEx(string Text = "")
        {
            bool StatusBarIsVisible = false;
            // InvokeRequired is true when the caller is not on the thread that created MainForm's
            // handle.
            if (MainForm.InvokeRequired)
            {
                // Invoke is synchronous, so StatusBarIsVisible, set inside the delegate, is
                // already final when it is tested below.
                MainForm.Invoke(new MethodInvoker(
                    delegate
                    {
                        if (StatusBarLabel.Visible)
                        {
                            if (string.IsNullOrEmpty(Text)) StatusBarLabel.Text = "";
                            else StatusBarLabel.Text = Text;
                            StatusBarIsVisible = true;
                            Application.DoEvents();
                        }
                    }));
            }
            else
            {
                if (StatusBarLabel.Visible)
                {
                    if (string.IsNullOrEmpty(Text)) StatusBarLabel.Text = "";
                    else StatusBarLabel.Text = Text;
                    StatusBarIsVisible = true;
                    Application.DoEvents();
                }
            }
            // The progress-window fallback runs after Invoke has returned, on the calling thread.
            if (StatusBarIsVisible == false)
            {
                if (MyFormProgress == null) MyFormProgress = new FormProgress();
                if (MyFormProgress.Visible == false) MyFormProgress.Show();
                MyFormProgress.label1.Text = Text;

                if (MyFormProgress.progressBar1.Value == 0 && Text == "")
                {
                    MyFormProgress.label1.Text = "";
                    MyFormProgress.Close();
                    MyFormProgress = null;
                }
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Same result as ProgressStart, with the status-strip part marshalled to MainForm's
        /// thread. Here the bar is made visible before Value and Maximum are set.
        /// </summary>
        public void ProgressStartEx(int MaxVelue, string StatusBarLabelText = "")
        {


            bool StatusBarIsVisible = false;
            if (MainForm.InvokeRequired)
            {
                MainForm.Invoke(new MethodInvoker(
                    delegate
                    {
                        if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                        {
                            ProgressBar.Visible = true;
                            ProgressBar.Value = 0;
                            ProgressBarValue = 0;
                            ProgressBar.Maximum = MaxVelue;
                            if (StatusBarLabelText != "")
                            {
                                StatusBarLabel.Text = StatusBarLabelText;
                            }
                            StatusBarIsVisible = true;
                            Application.DoEvents();
                        }
                    }));
            }
            else
            {
                if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                {
                    ProgressBar.Visible = true;
                    ProgressBar.Value = 0;
                    ProgressBarValue = 0;
                    ProgressBar.Maximum = MaxVelue;
                    if (StatusBarLabelText != "")
                    {
                        StatusBarLabel.Text = StatusBarLabelText;
                    }
                    StatusBarIsVisible = true;
                    Application.DoEvents();
                }
            }

            if (StatusBarIsVisible == false)
            {
                if (MyFormProgress == null) MyFormProgress = new FormProgress();
                if (MyFormProgress.Visible == false) MyFormProgress.Show();
                MyFormProgress.progressBar1.Maximum = MaxVelue;
                if (StatusBarLabelText != "") MyFormProgress.label1.Text = StatusBarLabelText;
                MyFormProgress.progressBar1.Value = 0;
                ProgressBarValue = 0;
                Application.DoEvents();
            }
            // Runs on both paths and on the calling thread. No finish method in this class resets
            // the cursor.
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// Thread-aware read and write of the current bar position. Neither accessor touches the
        /// step counter.
        /// </summary>
        public int ProgressEx
        {
            set
            {
                bool StatusBarIsVisible = false;
                if (MainForm.InvokeRequired)
                {
                    MainForm.Invoke(new MethodInvoker(
                    delegate
                    {

                        // The value is compared with the status-strip bar's Maximum before
                        // visibility is checked. Example: status bar visible, Maximum 100, value
                        // 150 leaves the flag false, so the window branch is tried; with no window
                        // open, its exception is swallowed and nothing changes.
                        if (value <= ProgressBar.Maximum)
                        {
                            if (StatusBarLabel.Visible)
                            {
                                ProgressBar.Value = value;
                                StatusBarIsVisible = true;
                                Application.DoEvents();
                            }
                        }
                    }));
                }
                else
                {
                    if (value <= ProgressBar.Maximum)
                    {
                        if (StatusBarLabel.Visible)
                        {
                            ProgressBar.Value = value;
                            StatusBarIsVisible = true;
                            Application.DoEvents();
                        }
                    }
                }

                if (StatusBarIsVisible == false)
                {
                    // Every exception from the window bar is swallowed, including a null
                    // MyFormProgress and out-of-range values.
                    try
                    {
                        MyFormProgress.progressBar1.Value = value;
                        Application.DoEvents();
                    }
                    catch
                    {

                    }
                }
            }
            get
            {
                // This local hides the field of the same name, so the getter neither reads nor
                // changes the step counter.
                int ProgressBarValue = 0;
                bool StatusBarIsVisible = false;
                if (MainForm.InvokeRequired)
                {
                    MainForm.Invoke(new MethodInvoker(
                        delegate
                        {
                            ProgressBarValue = ProgressBar.Value;

                            StatusBarIsVisible = StatusBarLabel.Visible;

                        }));

                }
                else
                {
                    {
                        ProgressBarValue = ProgressBar.Value;
                        StatusBarIsVisible = StatusBarLabel.Visible;

                    }
                }
                try
                {
                    // When the status label is hidden, the window's value replaces the
                    // status-strip value. If no window exists, the swallowed exception leaves the
                    // status-strip bar's value as the result.
                    if (StatusBarIsVisible == false)
                    {
                        ProgressBarValue = MyFormProgress.progressBar1.Value;
                    }
                }
                catch { }

                return ProgressBarValue;
            }
        }



        /// <summary>
        /// Thread-aware form of ProgressFinish. Unlike ProgressFinish, it closes the progress
        /// window only when the status label is hidden. A missing window on that path is ignored.
        /// </summary>
        public void ProgressFinishEx()
        {


            bool StatusBarIsVisible = false;
            if (MainForm.InvokeRequired)
            {
                MainForm.Invoke(new MethodInvoker(
                    delegate
                    {
                        if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                        {
                            ProgressBar.Value = 0;
                            ProgressBarValue = 0;
                            StatusBarLabel.Text = "";
                            ProgressBar.Visible = false;
                            StatusBarIsVisible = true;
                            Application.DoEvents();
                        }
                    }));
            }
            else
            {
                if (StatusBarLabel.Visible)                                 // If monitor have open status bar
                {
                    ProgressBar.Value = 0;
                    ProgressBarValue = 0;
                    StatusBarLabel.Text = "";
                    ProgressBar.Visible = false;
                    StatusBarIsVisible = true;
                    Application.DoEvents();
                }
            }

            try
            {
                if (StatusBarIsVisible == false)
                {
                    MyFormProgress.label1.Text = "";
                    MyFormProgress.Close();
                    MyFormProgress = null;
                    Application.DoEvents();
                }
            }
            catch { }
        }

        //------------------------------------
        public void RefreshGridAllMDIChiled()
        {
            // Raises GetInterfaceOptions with an empty argument object. The call carries no data,
            // so any refreshing is done entirely by subscribers.
            if (GetInterfaceOptions != null)
            {
                GetInterfaceOptionsEventArgs NullParam = new GetInterfaceOptionsEventArgs();
                OnGetInterfaceOptions(NullParam);
            }
        }

        #endregion //ProgressBar Events

        #region Errors

        /// <summary>
        /// Only code 1 has a text. Every other number returns "". The text wraps its sentences in
        /// &lt;T&gt;…&lt;/T&gt; markers, the same markers GetMonthName adds when WithTransalateTags
        /// is true.
        /// </summary>
        public string GetInterfaceErrorDescription(int ErrorNumber)
        {
            switch (ErrorNumber)
            {
                case 1:
                    return "<T>Import file should contain the correct number of sheets(for Excel), tables(for xml), parts(for csv).</T>.\n<T>To get the correct import file, make the export of data from that form which was carried imports.</T>";

            }
            return "";
        }
        #endregion // Errors
        #region Month Name
        /// <summary>
        /// MonthNumber must be 1–12; anything else returns "". "GE" and "RU" return native names
        /// and ignore WithTransalateTags. Any other code, including the default-looking "EN" or
        /// "US", returns English. Example: (3, true, true, "EN") returns "3.
        /// &lt;T&gt;March&lt;/T&gt;".
        /// </summary>
        public string GetMonthName(int MonthNumber, bool WithTransalateTags = false, bool WithNumbers = false, string Laguage = "GE")
        {
            if (Laguage == "GE")
            {
                switch (MonthNumber)
                {
                    case 1:
                        return  (WithNumbers==true? "1. ":"") + "იანვარი";
                    case 2:
                        return (WithNumbers == true ?"2. ": "") + "თებერვალი";
                    case 3:
                        return (WithNumbers == true ? "3. " : "") + "მარტი";
                    case 4:
                        return (WithNumbers == true ? "4. " : "") + "აპრილი";
                    case 5:
                        return (WithNumbers == true ? "5. " : "") + "მაისი";
                    case 6:
                        return (WithNumbers == true ? "6. " : "") + "ივნისი";
                    case 7:
                        return (WithNumbers == true ? "7. " : "") + "ივლისი";
                    case 8:
                        return (WithNumbers == true ? "8. " : "") + "აგვისტო";
                    case 9:
                        return (WithNumbers == true ? "9. " : "") + "სექტემბერი";
                    case 10:
                        return (WithNumbers == true ? "10. " : "") + "ოქტომბერი";
                    case 11:
                        return (WithNumbers == true ? "11. " : "") + "ნოემბერი";
                    case 12:
                        return (WithNumbers == true ? "12. " : "") + "დეკემბერი";
                }
            }
            else if (Laguage == "RU")
            {
                switch (MonthNumber)
                {
                    case 1:

                        return (WithNumbers == true ? "1. " : "") + "Январь";
                    case 2:
                        return (WithNumbers == true ? "2. " : "") + "Февраль";
                    case 3:
                        return (WithNumbers == true ? "3. " : "") + "Март";
                    case 4:
                        return (WithNumbers == true ? "4. " : "") + "Апрель";
                    case 5:
                        return (WithNumbers == true ? "5. " : "") + "Май";
                    case 6:
                        return (WithNumbers == true ? "6. " : "") + "Июнь";
                    case 7:
                        return (WithNumbers == true ? "7. " : "") + "Июль";
                    case 8:
                        return (WithNumbers == true ? "8. " : "") + "Август";
                    case 9:
                        return (WithNumbers == true ? "9. " : "") + "Сентябрь";
                    case 10:
                        return (WithNumbers == true ? "10. " : "") + "Октябрь";
                    case 11:
                        return ( WithNumbers == true ? "11. " : "") + "Ноябрь";
                    case 12:
                        return ( WithNumbers == true ? "12. " : "") + "Декабрь";
                }
            }
            else
            {
                switch (MonthNumber)
                {
                    case 1:
                        return (WithNumbers == true ? "1. " : "") + (WithTransalateTags == true ? "<T>" : "") + "January" + (WithTransalateTags == true ? "</T>" : "");
                    case 2:
                        return (WithNumbers == true ? "2. " : "") + (WithTransalateTags == true ? "<T>" : "") + "February" + (WithTransalateTags == true ? "</T>" : "");
                    case 3:
                        return (WithNumbers == true ? "3. " : "") + (WithTransalateTags == true ? "<T>" : "") + "March" + (WithTransalateTags == true ? "</T>" : "");
                    case 4:
                        return (WithNumbers == true ? "4. " : "") + (WithTransalateTags == true ? "<T>" : "") + "April" + (WithTransalateTags == true ? "</T>" : "");
                    case 5:
                        return (WithNumbers == true ? "5. " : "") + (WithTransalateTags == true ? "<T>" : "") + "May" + (WithTransalateTags == true ? "</T>" : "");
                    case 6:
                        return (WithNumbers == true ? "6. " : "") + (WithTransalateTags == true ? "<T>" : "") + "June" + (WithTransalateTags == true ? "</T>" : "");
                    case 7:
                        return (WithNumbers == true ? "7. " : "") + (WithTransalateTags == true ? "<T>" : "") + "July" + (WithTransalateTags == true ? "</T>" : "");
                    case 8:
                        return (WithNumbers == true ? "8. " : "") + (WithTransalateTags == true ? "<T>" : "") + "August" + (WithTransalateTags == true ? "</T>" : "");
                    case 9:
                        return (WithNumbers == true ? "9. " : "") + (WithTransalateTags == true ? "<T>" : "") + "September" + (WithTransalateTags == true ? "</T>" : "");
                    case 10:
                        return (WithNumbers == true ? "10. " : "") + (WithTransalateTags == true ? "<T>" : "") + "October" + (WithTransalateTags == true ? "</T>" : "");
                    case 11:
                        return (WithNumbers == true ? "11. " : "") + (WithTransalateTags == true ? "<T>" : "") + "November" + (WithTransalateTags == true ? "</T>" : "");
                    case 12:
                        return (WithNumbers == true ? "12. " : "") + (WithTransalateTags == true ? "<T>" : "") + "December" + (WithTransalateTags == true ? "</T>" : "");

                }
            }
            return "";
        }
        #endregion // Month Name
        #region  Mony To Text
        /// <summary>
        /// Chooses built-in currency and subunit names by language and currency, then passes the
        /// still-unparsed value string to the matching language converter. Only "GE" and "EN" are
        /// handled; any other language, "US" included, returns "".
        /// </summary>
        public string ConvertMoneyToText(string value, string Laguage = "GE", string Currency = "GEL", string CurrencyName = "", string ChangeName = "", bool IgnoreChangePart = true)
        {
            string CurrencyFullName = "";
            string ChangeFullName = "";

            if (Laguage == "GE")
            {
                // The currency code is upper-cased, so "usd" matches. RUB and RUR share one case.
                // An unknown code leaves both names empty unless the caller supplies them.
                switch (Currency.ToUpper())
                {

                    case "GEL":
                        CurrencyFullName = "ლარი";
                        ChangeFullName = "თეთრი";
                        break;
                    case "USD":
                        CurrencyFullName = "აშშ დოლარი";
                        ChangeFullName = "ცენტი";
                        break;
                    case "EUR":
                        CurrencyFullName = "ევრო";
                        ChangeFullName = "ცენტი";
                        break;
                    case "RUB":
                    case "RUR":
                        CurrencyFullName = "რუბლი";
                        ChangeFullName = "კაპიკი";
                        break;
                }

                // Caller-supplied names are applied after the switch, so they override the
                // built-in names, or fill them in for an unknown currency.
                if (CurrencyName != "") CurrencyFullName = CurrencyName;
                if (ChangeName != "") ChangeFullName = ChangeName;
                ClassGE_MonayToText TEXT = new ClassGE_MonayToText();
                return TEXT.ConvertMoneyToText(value, CurrencyFullName, ChangeFullName, IgnoreChangePart);
            }
            else if (Laguage == "EN")
            {
                switch (Currency.ToUpper())
                {
                    case "GEL":
                        CurrencyFullName = "Lari";
                        ChangeFullName = "Tetri";
                        break;
                    case "USD":
                        CurrencyFullName = "Dollar";
                        ChangeFullName = "Cent";
                        break;
                    case "EUR":
                        CurrencyFullName = "Euro";
                        ChangeFullName = "Cent";
                        break;
                    case "RUB":
                    case "RUR":
                        CurrencyFullName = "Ruble";
                        ChangeFullName = "kopecks";
                        break;
                }

                if (CurrencyName != "") CurrencyFullName = CurrencyName;
                if (ChangeName != "") ChangeFullName = ChangeName;
                ClassUS_MonayToText TEXT = new ClassUS_MonayToText();
                return TEXT.ConvertMoneyToText(value, CurrencyFullName, ChangeFullName, IgnoreChangePart);

            }
            return "";
        }
        #endregion //  Mony To Text
        #region Progress Textual

        /// <summary>
        /// Draws a bar of ProgressLength characters between brackets, with the filled part cnt =
        /// CurrentValue*ProgressLength/MaxValue computed by integer division. Example: (10, 3)
        /// gives cnt 6, so "[", six dots, "|", thirteen spaces and "]".
        /// </summary>
        public string TextualProgress(int MaxValue, int CurrentValue, int ProgressLength = 20, string ProgressChar = ".", string charProgressLimitChar = "|")
        {
            try
            {
                // MaxValue 0, a CurrentValue above MaxValue or below 0, or an empty ProgressChar
                // or limit string all throw further down. The catch turns any of them into "".
                int cnt = (CurrentValue * ProgressLength) / MaxValue;
                string Lim = new string(ProgressChar[0], cnt);

                // A full bar has no limit character. Example: (10, 10) gives cnt 20 and exactly
                // twenty dots, keeping the inner width at ProgressLength.
                if (CurrentValue == MaxValue) return "[" + Lim + "]";

                string ost = new string(' ', ProgressLength - 1 - cnt);
                return "[" + Lim + charProgressLimitChar[0] + ost + "]"; ;
            }
            catch { }
            return "";
        }

        #endregion // Progress Textual

    }

    #region Events

    /// <summary>
    /// Carries no data. Subscribers receive only the sender.
    /// </summary>
    public class GetInterfaceOptionsEventArgs : EventArgs
    {
    }

    public delegate void GetInterfaceOptionsEventHandler(object sender, GetInterfaceOptionsEventArgs e);
    #endregion //Events
    /// <summary>
    /// Names three ways of showing a form: modeless, modal, or as an MDI child.
    /// </summary>
    public enum OAFormShowModeENUM
    {
        FormShow_Modeless,
        FormShow_Modal,
        FormShow_MDI
    }


}
