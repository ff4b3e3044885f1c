// Tests of OA_InterfaceOptions through DORVOTRO_Interface: money to text (Georgian, English), month names, textual progress.
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using OA_InterfaceOptions;
using Xunit;

namespace OA.Tests
{
    public class InterfaceOptionsTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so this field's state (GlobalRM,
        /// event handlers) never carries from one test to the next.
        /// </summary>
        private readonly DORVOTRO_Interface Interface = new DORVOTRO_Interface();

        /// <summary>
        /// The helpers fix the currency to GEL and pass empty strings for the two remaining text
        /// arguments; IgnoreChange defaults to true, which drops the fractional part of the amount.
        /// </summary>
        private string GE(string Value, bool IgnoreChange = true) { return Interface.ConvertMoneyToText(Value, "GE", "GEL", "", "", IgnoreChange); }
        private string EN(string Value, bool IgnoreChange = true) { return Interface.ConvertMoneyToText(Value, "EN", "GEL", "", "", IgnoreChange); }

        // ---- Georgian
        [Theory]
        [InlineData("0", "ნული ლარი")]
        [InlineData("19", "ცხრამეტი ლარი")]
        public void GE_UnitsAndTeens(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        /// <summary>
        /// The expected texts count tens in twenties, so 50 is written as forty plus ten rather
        /// than as a separate word.
        /// </summary>
        [Theory]
        [InlineData("20", "ოცი ლარი")]
        [InlineData("50", "ორმოცდაათი ლარი")]
        public void GE_TensCountInTwenties(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Theory]
        [InlineData("100", "ასი ლარი")]
        [InlineData("385", "სამას ოთხმოცდახუთი ლარი")]
        public void GE_Hundreds(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        /// <summary>
        /// In 2500000 the millions word and the thousands group are each spelled separately before
        /// the currency name.
        /// </summary>
        [Theory]
        [InlineData("1001", "ათას ერთი ლარი")]
        [InlineData("2500000", "ორი მილიონ ხუთასი ათასი ლარი")]
        public void GE_ThousandsAndMillions(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Fact]
        public void GE_ChangePartAndFlag()
        {
            // ".05" must come out as five tetri, not fifty, so the fraction is read as two digits.
            Assert.Equal("თორმეტი ლარი და ხუთი თეთრი", GE("12.05", false));
            // A comma works as the decimal separator, like a point.
            Assert.Equal("თორმეტი ლარი და ორმოცდახუთი თეთრი", GE("12,45", false));
            Assert.Equal("თორმეტი ლარი", GE("12.45"));
            // With USD, both the main and the fractional unit names change to dollar and cent.
            Assert.Equal("ასი აშშ დოლარი და ოცი ცენტი", Interface.ConvertMoneyToText("100.2", "GE", "USD", "", "", false));
        }

        // ---- English
        [Theory]
        [InlineData("0", "zero Lari")]
        [InlineData("13", "thirteen Lari")]
        [InlineData("40", "forty Lari")]
        [InlineData("45", "forty-five Lari")]
        public void EN_TeensAndTens(string Value, string Expected) { Assert.Equal(Expected, EN(Value)); }

        [Theory]
        [InlineData("305", "three hundred five Lari")]
        [InlineData("12345", "twelve thousand three hundred forty-five Lari")]
        [InlineData("1000000", "one million Lari")]
        public void EN_HundredsAndThousands(string Value, string Expected) { Assert.Equal(Expected, EN(Value)); }

        [Fact]
        public void EN_ChangePartAndFlag()
        {
            // With the flag false, the English form joins the two parts with "and" and keeps the
            // unit names singular.
            Assert.Equal("twelve Dollar and five Cent", Interface.ConvertMoneyToText("12.05", "EN", "USD", "", "", false));
            Assert.Equal("twelve Lari", EN("12.05"));
        }

        // ---- Month names
        [Fact]
        public void MonthNames()
        {
            Assert.Equal("იანვარი", Interface.GetMonthName(1));
            // Month 5 in RU; calls with no language, as above, give the Georgian name.
            Assert.Equal("Май", Interface.GetMonthName(5, false, false, "RU"));
            // The third flag prefixes the month number and a period; the second flag, below, wraps
            // the name in <T></T>.
            Assert.Equal("12. December", Interface.GetMonthName(12, false, true, "EN"));
            Assert.Equal("<T>March</T>", Interface.GetMonthName(3, true, false, "EN"));
            // A month outside 1..12 gives an empty string rather than an exception.
            Assert.Equal("", Interface.GetMonthName(13));
        }

        // ---- Textual progress
        [Fact]
        public void TextualProgress()
        {
            // The default width here is 20 cells: 20*5/10 = 10 dots, then the "|" marker, then the
            // remaining 20-10-1 = 9 spaces.
            Assert.Equal("[" + new string('.', 10) + "|" + new string(' ', 9) + "]", Interface.TextualProgress(10, 5));
            // At completion the whole width is filled and no marker is drawn.
            Assert.Equal("[" + new string('.', 20) + "]", Interface.TextualProgress(10, 10));
            // Width 5 and fill "#": 5*2/5 = 2 filled cells, the marker, then 5-2-1 = 2 spaces.
            Assert.Equal("[##|  ]", Interface.TextualProgress(5, 2, 5, "#"));
        }

        // ---- Progress and status on the host's status strip, and on the progress window
        [Fact]
        public void ProgressAndStatusOnTheStripAndOnTheProgressWindow()
        {
            using (Form Host = new Form())
            {
                StatusStrip Strip = new StatusStrip();
                ToolStripProgressBar Bar = new ToolStripProgressBar();
                ToolStripStatusLabel Status = new ToolStripStatusLabel();
                Strip.Items.AddRange(new ToolStripItem[] { new ToolStripStatusLabel("db"), new ToolStripStatusLabel("sa"), Bar, Status });
                Host.Controls.Add(Strip);
                // The form is shown because a WinForms item reports Visible as false while its
                // owner is hidden, so the Bar.Visible checks would fail otherwise.
                Host.Show();
                DORVOTRO_Interface HostInterface = new DORVOTRO_Interface { MainForm = Host, MainFormStatusBar = Strip, ProgressBar = Bar, StatusBarLabel = Status };

                HostInterface.ProgressStart(10, "Working");
                HostInterface.Progress(); HostInterface.Progress();
                // Each Progress() call with no argument advances the bar by one.
                Assert.Equal(new object[] { 2, 10, "Working", true }, new object[] { Bar.Value, Bar.Maximum, Status.Text, Bar.Visible });
                HostInterface.Progress(7);
                HostInterface.SetStatusBarLabel("Saved");
                Assert.Equal(new object[] { 7, "Saved" }, new object[] { Bar.Value, Status.Text });
                HostInterface.ProgressFinish();
                // ProgressFinish resets the value, clears the status text and hides the bar.
                Assert.Equal(new object[] { 0, "", false }, new object[] { Bar.Value, Status.Text, Bar.Visible });

                HostInterface.ProgressStartEx(4, "Ex");
                // Setting the ProgressEx property moves the progress directly, and reading it back
                // returns the same value.
                HostInterface.ProgressEx = 3;
                Assert.Equal(new object[] { 3, "Ex" }, new object[] { HostInterface.ProgressEx, Status.Text });
                HostInterface.ProgressFinishEx();
                Assert.False(Bar.Visible);

                Strip.Visible = false;   // no status strip: the progress window shows the progress
                HostInterface.ProgressStart(3, "In the window");
                HostInterface.Progress();
                // Single() throws if no progress window, or more than one, is open, so this also
                // checks that exactly one was created.
                FormProgress Window = Application.OpenForms.OfType<FormProgress>().Single();
                Assert.Equal(new object[] { "In the window", 1, 3 }, new object[] { Window.label1.Text, Window.progressBar1.Value, Window.progressBar1.Maximum });
                HostInterface.ProgressFinish();
                // ProgressFinish closes the window it opened.
                Assert.Empty(Application.OpenForms.OfType<FormProgress>());
            }
        }

        // ---- The other texts
        [Fact]
        public void ErrorDescriptionsResourceLookupAndGridRefresh()
        {
            Assert.StartsWith("<T>Import file", Interface.GetInterfaceErrorDescription(1));
            // An error number with no description gives an empty string.
            Assert.Equal("", Interface.GetInterfaceErrorDescription(2));

            // Slot 0 is null on purpose, so the lookup has to get past a null entry before it
            // reaches the Accounts manager.
            Interface.GlobalRM = new ResourceManager[] { null, new ResourceManager("Accounts.Dictionary", typeof(DORVOTRO_Interface).Assembly) };
            Assert.Equal(1, Interface.GetGlobalRM_IndexByName("Accounts"));
            // A name with no matching manager gives -1.
            Assert.Equal(-1, Interface.GetGlobalRM_IndexByName("Items"));

            int Refreshed = 0;
            // The anonymous handler only counts calls, so the assertion below shows that the
            // refresh raises GetInterfaceOptions exactly once.
            Interface.GetInterfaceOptions += delegate { Refreshed++; };
            Interface.RefreshGridAllMDIChiled();
            Assert.Equal(1, Refreshed);
        }
    }
}
