// Tests of OA_InterfaceOptions through DORVOTRO_Interface: money to text (Georgian, English), month names, textual progress.
using OA_InterfaceOptions;
using Xunit;

namespace OA.Tests
{
    public class InterfaceOptionsTests
    {
        private readonly DORVOTRO_Interface Interface = new DORVOTRO_Interface();

        private string GE(string Value, bool IgnoreChange = true) { return Interface.ConvertMoneyToText(Value, "GE", "GEL", "", "", IgnoreChange); }
        private string EN(string Value, bool IgnoreChange = true) { return Interface.ConvertMoneyToText(Value, "EN", "GEL", "", "", IgnoreChange); }

        // ---- Georgian
        [Theory]
        [InlineData("0", "ნული ლარი")]
        [InlineData("7", "შვიდი ლარი")]
        [InlineData("11", "თერთმეტი ლარი")]
        [InlineData("19", "ცხრამეტი ლარი")]
        public void GE_UnitsAndTeens(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Theory]
        [InlineData("20", "ოცი ლარი")]
        [InlineData("21", "ოცდაერთი ლარი")]
        [InlineData("30", "ოცდაათი ლარი")]
        [InlineData("50", "ორმოცდაათი ლარი")]
        [InlineData("60", "სამოცი ლარი")]
        [InlineData("99", "ოთხმოცდაცხრამეტი ლარი")]
        public void GE_TensCountInTwenties(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Theory]
        [InlineData("100", "ასი ლარი")]
        [InlineData("120", "ას ოცი ლარი")]
        [InlineData("385", "სამას ოთხმოცდახუთი ლარი")]
        [InlineData("800", "რვაასი ლარი")]
        public void GE_Hundreds(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Theory]
        [InlineData("1000", "ათასი ლარი")]
        [InlineData("1001", "ათას ერთი ლარი")]
        [InlineData("2021", "ორი ათას ოცდაერთი ლარი")]
        [InlineData("100000", "ასი ათასი ლარი")]
        [InlineData("2500000", "ორი მილიონ ხუთასი ათასი ლარი")]
        public void GE_ThousandsAndMillions(string Value, string Expected) { Assert.Equal(Expected, GE(Value)); }

        [Fact]
        public void GE_ChangePartAndFlag()
        {
            Assert.Equal("თორმეტი ლარი და ხუთი თეთრი", GE("12.05", false));
            Assert.Equal("თორმეტი ლარი და ორმოცდახუთი თეთრი", GE("12,45", false));
            Assert.Equal("თორმეტი ლარი", GE("12.45"));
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
            Assert.Equal("twelve Dollar and five Cent", Interface.ConvertMoneyToText("12.05", "EN", "USD", "", "", false));
            Assert.Equal("twelve Lari", EN("12.05"));
        }

        // ---- Month names
        [Fact]
        public void MonthNames()
        {
            Assert.Equal("იანვარი", Interface.GetMonthName(1));
            Assert.Equal("Май", Interface.GetMonthName(5, false, false, "RU"));
            Assert.Equal("12. December", Interface.GetMonthName(12, false, true, "EN"));
            Assert.Equal("<T>March</T>", Interface.GetMonthName(3, true, false, "EN"));
            Assert.Equal("", Interface.GetMonthName(13));
        }

        // ---- Textual progress
        [Fact]
        public void TextualProgress()
        {
            Assert.Equal("[" + new string('.', 10) + "|" + new string(' ', 9) + "]", Interface.TextualProgress(10, 5));
            Assert.Equal("[" + new string('.', 20) + "]", Interface.TextualProgress(10, 10));
            Assert.Equal("[##|  ]", Interface.TextualProgress(5, 2, 5, "#"));
        }
    }
}
