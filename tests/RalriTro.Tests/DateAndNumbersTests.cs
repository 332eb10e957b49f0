/*
 * Checks DateAndNumbers.GetDate against fixed and relative Arabic and Gregorian texts, and its
 * numeral helpers. Each GetDate call goes through a helper that pins the culture first. Results
 * that depend on the clock are compared within a window of one minute.
 */
using System;
using System.Globalization;
using RalriTro.Classes.ReaderSystem;
using Xunit;

namespace RalriTro.Tests
{
    public class DateAndNumbersTests
    {
        private static DateTime GetDate(int type, string text)
        {
            // Pins the current thread's culture before every call, so month names, separators and
            // the default calendar do not depend on the machine running the tests.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            return DateAndNumbers.GetDate(type, text);
        }

        private static void AssertNear(DateTime expected, DateTime actual)
        {
            // The relative forms are computed from DateTime.Now inside GetDate, a moment after the
            // test takes its own DateTime.Now, so an exact Assert.Equal could fail by
            // milliseconds; a window of plus or minus one minute absorbs that.
            Assert.InRange(actual, expected.AddMinutes(-1), expected.AddMinutes(1));
        }

        [Fact]
        public void GetDate_ReadsGregorianText()
        {
            Assert.Equal(new DateTime(2015, 5, 3, 10, 20, 0), GetDate(1, "2015-05-03 10:20"));
            // A "date | time" text whose day is above 12 is read day first.
            Assert.Equal(new DateTime(2015, 12, 25, 22, 30, 0), GetDate(1, "25/12/2015 | 22:30"));
        }

        [Fact]
        public void GetDate_ReadsArabicMonthAndWeekdayNames()
        {
            Assert.Equal(new DateTime(2015, 5, 17), GetDate(1, "الأحد 17 مايو 2015"));
        }

        [Fact]
        public void GetDate_ReadsArabic12HourTimes()
        {
            // The four cases fix the 12-hour rules: 4:30 with the afternoon marker becomes 16:30,
            // 12:30 with it stays 12:30, 12:30 with the morning marker becomes 00:30, and the
            // longer morning word leaves 9:15 as it is.
            Assert.Equal(new DateTime(2015, 5, 3, 16, 30, 0), GetDate(1, "3/5/2015 4:30 م"));
            Assert.Equal(new DateTime(2015, 5, 3, 12, 30, 0), GetDate(1, "3/5/2015 12:30 م"));
            Assert.Equal(new DateTime(2015, 5, 3, 0, 30, 0), GetDate(1, "3/5/2015 12:30 ص"));
            Assert.Equal(new DateTime(2015, 5, 3, 9, 15, 0), GetDate(1, "3/5/2015 9:15 صباحًا"));
        }

        [Fact]
        public void GetDate_ReadsRelativeForms()
        {
            AssertNear(DateTime.Now.AddMinutes(-5), GetDate(1, "منذ 5 دقائق"));
            AssertNear(DateTime.Now.AddMinutes(-1), GetDate(1, "منذ دقيقة"));
            AssertNear(DateTime.Now.AddSeconds(-1), GetDate(1, "قبل ثانية"));
            AssertNear(DateTime.Now.AddHours(-3), GetDate(1, "منذ 3 ساعات"));
            AssertNear(DateTime.Now.AddDays(-2), GetDate(1, "منذ يومين"));
            AssertNear(DateTime.Now.AddDays(-3), GetDate(1, "قبل 3 أيام"));
        }

        [Fact]
        public void GetDate_ReadsTodayAndYesterday()
        {
            DateTime today = DateTime.Today;
            // These results are built on DateTime.Today, not DateTime.Now, so they are compared
            // exactly; the PM text shows that 2:30 after a PM marker gives the same 14:30 as the
            // 24-hour text.
            Assert.Equal(today.AddHours(14).AddMinutes(30), GetDate(1, "اليوم 14:30"));
            Assert.Equal(today.AddHours(14).AddMinutes(30), GetDate(1, "اليوم PM 2:30"));
            Assert.Equal(today.AddDays(-1).AddHours(14).AddMinutes(30), GetDate(1, "أمس 14:30"));
        }

        [Fact]
        public void GetDate_ReadsHijriText()
        {
            // Type 2 reads the text as a Hijri date, and the expected value is its Gregorian
            // equivalent.
            Assert.Equal(new DateTime(2024, 3, 15), GetDate(2, "5/9/1445"));
            // A year that the formats do not take goes through the Umm al-Qura fallback.
            Assert.Equal(new DateTime(2024, 3, 15), GetDate(2, "5/9/01445"));
            // Type 1 text in a year that is not this one is tried as an ar-SA (Hijri) date.
            Assert.Equal(new DateTime(2023, 9, 15), GetDate(1, "30/02/1445"));
        }

        [Fact]
        public void GetDate_GivesNowForAnyOtherType()
        {
            // Type 3 is outside the types tested above and gives the current time whatever the
            // text.
            AssertNear(DateTime.Now, GetDate(3, "2015-05-03"));
        }

        [Fact]
        public void Numerals_AreConvertedAndExtracted()
        {
            Assert.Equal("2015/05", DateAndNumbers.ConvertToWesternArabicNumerals("٢٠١٥/٠٥"));
            Assert.Equal("العدد ٢٠١٥", DateAndNumbers.ConvertToEasternArabicNumerals("العدد 2015"));
            // Only the first run of digits is returned ("123", not "12345"), and a text without
            // digits gives an empty string rather than null.
            Assert.Equal("123", DateAndNumbers.Extractnumbers("العدد 123 و 45"));
            Assert.Equal("", DateAndNumbers.Extractnumbers("بلا رقم"));
        }
    }
}
