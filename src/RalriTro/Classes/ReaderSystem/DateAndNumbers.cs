/*
 * Turns free-form date text, much of it Arabic, into DateTime values, and converts between ASCII
 * digits and other Unicode digit forms. GetDate first normalises the text. For Type 1 it tries
 * culture parsing and then a chain of format-specific fallbacks: am/pm letters, today, yesterday,
 * relative "ago" phrases, pipe-separated date and time, and numeric triples. For Type 2 it reads a
 * Hijri date through the ar-SA culture and, failing that, the Um Al-Qura calendar. Most fallbacks
 * return as soon as one succeeds; many unmatched inputs yield the current time, while some
 * malformed ones throw. The digit helpers serve GetDate's numeric fallbacks, and the allFormats
 * table is used only by the Hijri path.
 */
using System;
using System.Linq;
using System.Text;
namespace RalriTro.Classes.ReaderSystem
{
    public static class DateAndNumbers
    {
        #region Date formats

        /// <summary>
        /// Eighteen patterns: year-first and day-first orders, each with slash, dash or space
        /// separators, padded and unpadded. DateTime.ParseExact accepts the text if any one of them
        /// matches.
        /// </summary>
        static string[] allFormats =
        {
        "yyyy/MM/dd",
        "yyyy/M/d",
        "dd/MM/yyyy",
        "d/M/yyyy",
        "dd/M/yyyy",
        "d/MM/yyyy",
        "yyyy-MM-dd",
        "yyyy-M-d",
        "dd-MM-yyyy",
        "d-M-yyyy",
        "dd-M-yyyy",
        "d-MM-yyyy",
        "yyyy MM dd",
        "yyyy M d",
        "dd MM yyyy",
        "d M yyyy",
        "dd M yyyy",
        "d MM yyyy"
        };
        #endregion



        /// <summary>
        /// Get Date From String
        /// </summary>
        /// <param name="Type">
        /// 1 Miladi
        /// 2 Hijri
        /// </param>
        public static DateTime GetDate(int Type, string Date)
        {
            // Shortens the evening and morning words to the single letters م and ص, which the
            // am/pm branch below looks for at the end of the text.
            Date = Date.Replace("مساءً", "م").Replace("صباحًا", "ص");
            // Dots become spaces, so 12.05.2020 turns into 12 05 2020, a form the space-separated
            // patterns and the later splits can handle.
            Date = Date.Replace("&nbsp;", "").Replace(".", " ");
            // Only one leading space and one trailing space are removed; any further spaces stay
            // in place.
            if (Date.StartsWith(" ")) Date = Date.Remove(0, 1);
            if (Date.EndsWith(" ")) Date = Date.Remove(Date.Length - 1, 1);

            // This is the default result. The current time is returned whenever no branch assigns
            // a value, including for Type values other than 1 and 2.
            DateTime PostDate = DateTime.Now;

            if (Type == 1)
            {
                try
                {
                    // A current-culture parse of the normalised text; when it succeeds, this value
                    // is the result.
                    PostDate = Convert.ToDateTime(Date);
                }
                catch
                {
                    try
                    {
                        try
                        {
                            PostDate = Convert.ToDateTime(Convert.ToDateTime(Date).ToString("dd MMMM yyyy hh:mm"));
                        }
                        catch
                        {
                            PostDate = Convert.ToDateTime((Convert.ToDateTime(Date).ToString("dd MMMM yyyy hh:mm t")));
                        }
                    }
                    catch
                    {
                        // Text containing العدد is cut down. " - " becomes "-", the second
                        // dash-separated piece is kept, and its last three characters are dropped,
                        // so "a - b123 - c" leaves "b". Text without a dash has no second piece,
                        // and the indexing throws out of GetDate.
                        if (Date.Contains("العدد"))
                        {
                            Date = Date.Replace(" - ", "-").Split('-')[1];
                            Date = Date.Remove(Date.Length - 3);
                        }

                        // These month names are removed together with the space after them; no
                        // number is put in their place.
                        Date = Date.Replace("كانون الثاني ", "").Replace("شباط ", "").Replace("آذار ", "").Replace("اذار ", "").Replace("أذار ", "").Replace("نيسان ", "").Replace("أيار ", "").Replace("ايار ", "").Replace("حزيران ", "").Replace("تموز ", "").Replace("آب ", "").Replace("اب ", "").Replace("أب ", "").Replace("أيلول ", "").Replace("ايلول ", "").Replace("تشرين الأول ", "").Replace("تشرين الاول ", "").Replace("تشرين الثاني ", "").Replace("كانون الأول ", "").Replace("كانون الاول ", "");
                        // A month name with a space on each side becomes /n/, so 5 مايو 2020 turns
                        // into 5/5/2020. This runs before the next line so that the spaced form
                        // receives its slashes.
                        Date = Date.Replace(" يناير ", "/1/").Replace(" فبراير ", "/2/").Replace(" مارس ", "/3/").Replace(" إبريل ", "/4/").Replace(" ابريل ", "/4/").Replace(" أبريل ", "/4/").Replace(" مايو ", "/5/").Replace(" يونيو ", "/6/").Replace(" يوليو ", "/7/").Replace(" أغسطس ", "/8/").Replace(" اغسطس ", "/8/").Replace(" سبتمبر ", "/9/").Replace(" أكتوبر ", "/10/").Replace(" اكتوبر ", "/10/").Replace(" نوفمبر ", "/11/").Replace(" ديسمبر ", "/12/");
                        // Names that are not surrounded by spaces, such as at the start or end of
                        // the text, become bare month numbers.
                        Date = Date.Replace("يناير", "1").Replace("فبراير", "2").Replace("مارس", "3").Replace("إبريل", "4").Replace("ابريل", "4").Replace("أبريل", "4").Replace("مايو", "5").Replace("يونيو", "6").Replace("يوليو", "7").Replace("أغسطس", "8").Replace("اغسطس", "8").Replace("سبتمبر", "9").Replace("أكتوبر", "10").Replace("اكتوبر", "10").Replace("نوفمبر", "11").Replace("ديسمبر", "12");
                        Date = Date.Replace("،", "");
                        // Weekday names are dropped along with the space after them, leaving only
                        // the date and the time.
                        Date = Date.Replace("السبت ", "").Replace("الأحد ", "").Replace("الاحد ", "").Replace("الأثنين ", "").Replace("الاثنين ", "").Replace("الثلاثاء ", "").Replace("الأربعاء ", "").Replace("الاربعاء ", "").Replace("الخميس ", "").Replace("الجمعة ", "");

                        // Expected form: day/month/year, then h:mm, then م or ص, separated by
                        // single spaces. For 5/5/2020 3:30 م, the hours split into 3 and 30, the 3
                        // is raised to 15, and the date parts are 5, 5 and 2020, giving 2020-05-05
                        // 15:30. Any error here is swallowed, and the checks below run.
                        try
                        {
                            if (Date.EndsWith("م") || Date.EndsWith("ص"))
                            {
                                var hours = Date.Split(' ')[1].Split(':');
                                if (Date.EndsWith("م"))
                                {
                                    // م adds 12 except at 12, so 12 م stays 12 and 1 م becomes 13.
                                    if (Convert.ToInt32(hours[0]) != 12) hours[0] = (Convert.ToInt32(hours[0]) + 12).ToString();
                                }
                                // 12 ص becomes hour 0.
                                else if (Convert.ToInt32(hours[0]) == 12) hours[0] = "0";
                                // Dashes become slashes, so 5-5-2020 splits the same way; the
                                // parts are read day first.
                                var date = Date.Split(' ')[0].Replace("-", "/");
                                var dates = date.Split('/');
                                PostDate = new DateTime(Convert.ToInt32(dates[2]), Convert.ToInt32(dates[1]), Convert.ToInt32(dates[0]), Convert.ToInt32(hours[0]), Convert.ToInt32(hours[1]), 0);
                                return PostDate;
                            }
                        }
                        catch { }

                        // The branches from here down to the last culture parse are not wrapped in
                        // try, so a malformed number in them makes GetDate throw.
                        var currentDate = Date;
                        // Handles "today" followed by a time; text that also contains نشر skips
                        // this branch. The AM or PM marker must come before the time with a
                        // trailing space. For example, اليوم PM 3:30 reduces to 3:30, the hour
                        // becomes 15, and the result is today at 15:30.
                        if (currentDate.Contains("اليوم") && !currentDate.Contains("نشر"))
                        {
                            currentDate = currentDate.Replace("اليوم ", "");
                            string[] splitedDate = null;
                            if (currentDate.Contains("PM"))
                            {
                                splitedDate = currentDate.Replace("PM ", "").Split(':');
                                if (Convert.ToInt32(splitedDate[0]) != 12) splitedDate[0] = (Convert.ToInt32(splitedDate[0]) + 12) + "";
                            }
                            else if (currentDate.Contains("AM"))
                            {
                                splitedDate = currentDate.Replace("AM ", "").Split(':');
                                if (Convert.ToInt32(splitedDate[0]) == 12) splitedDate[0] = (Convert.ToInt32(splitedDate[0]) - 12) + "";
                            }
                            // A time without AM or PM is read as 24-hour.
                            else
                                splitedDate = currentDate.Split(':');
                            PostDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToInt32(splitedDate[0]), Convert.ToInt32(splitedDate[1]), 0);
                            return PostDate;
                        }

                        // Relative phrases. The unit word, منذ, قبل and all spaces are removed,
                        // and what remains is the count, which is subtracted from now. منذ 5 دقائق
                        // leaves 5 and gives five minutes ago. An empty remainder means 1 for the
                        // singular and plural words and 2 for the dual words. A phrase with none
                        // of these units falls through and returns the current time.
                        if (currentDate.Contains("منذ") || currentDate.Contains("قبل"))
                        {
                            if (currentDate.Contains("ثانية") || currentDate.Contains("ثوانى"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("ثانية", "").Replace("ثوانى", "").Replace(" ", "");
                                // A bare "second ago" with no number means 1.
                                if (currentDate == "") currentDate = "1";
                                PostDate = DateTime.Now.AddSeconds(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }
                            else if (currentDate.Contains("ثانيتين"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("ثانيتين", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "2";
                                PostDate = DateTime.Now.AddSeconds(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }

                            else if (currentDate.Contains("دقيقة") || currentDate.Contains("دقائق"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("دقيقة", "").Replace("دقائق", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "1";
                                PostDate = DateTime.Now.AddMinutes(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }
                            else if (currentDate.Contains("دقيقتين"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("دقيقتين", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "2";
                                PostDate = DateTime.Now.AddMinutes(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }

                            else if (currentDate.Contains("ساعة") || currentDate.Contains("ساعات"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("ساعة", "").Replace("ساعات", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "1";
                                PostDate = DateTime.Now.AddHours(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }
                            else if (currentDate.Contains("ساعتين"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("ساعتين", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "2";
                                PostDate = DateTime.Now.AddHours(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }

                            else if ((currentDate.Contains("يوم") && !currentDate.Contains("يومين")) || currentDate.Contains("أيام"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("يوم", "").Replace("أيام", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "1";
                                PostDate = DateTime.Now.AddDays(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }
                            else if (currentDate.Contains("يومين"))
                            {
                                currentDate = currentDate.Replace("منذ", "").Replace("قبل", "").Replace("يومين", "").Replace(" ", "");
                                if (currentDate == "") currentDate = "2";
                                PostDate = DateTime.Now.AddDays(Convert.ToInt32(currentDate) * -1);
                                return PostDate;
                            }
                        }
                        else
                        {
                            // Handles "yesterday" followed by a time, parsed the same way as the
                            // today branch but placed on the previous calendar day.
                            if (currentDate.Contains("أمس"))
                            {
                                currentDate = currentDate.Replace("أمس ", "");
                                string[] splitedDate = null;
                                if (currentDate.Contains("PM"))
                                {
                                    splitedDate = currentDate.Replace("PM ", "").Split(':');
                                    if (Convert.ToInt32(splitedDate[0]) != 12) splitedDate[0] = (Convert.ToInt32(splitedDate[0]) + 12) + "";
                                }
                                else if (currentDate.Contains("AM"))
                                {
                                    splitedDate = currentDate.Replace("AM ", "").Split(':');
                                    if (Convert.ToInt32(splitedDate[0]) == 12) splitedDate[0] = (Convert.ToInt32(splitedDate[0]) - 12) + "";
                                }
                                else
                                    splitedDate = currentDate.Split(':');
                                // Year, month and day come from now minus one day, so AddDays
                                // takes care of month and year boundaries.
                                var yesterday = DateTime.Now.AddDays(-1);
                                PostDate = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, Convert.ToInt32(splitedDate[0]), Convert.ToInt32(splitedDate[1]), 0);
                                return PostDate;
                            }

                            else if (currentDate.Contains("document.write"))
                            {
                                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(\\d+)[-.\\/](\\d+)[-.\\/](\\d+)");
                                System.Text.RegularExpressions.Match m = regex.Match(currentDate);
                                if (m.Success)
                                {
                                    PostDate = Convert.ToDateTime(m.Value);
                                    return PostDate;
                                }
                            }
                            else
                            {
                                // Handles a form with slashes and a parenthesised time. Slashes
                                // are removed, and the text before ( loses its last character and
                                // splits on spaces into day, month name and year. The month name
                                // is parsed with the ar-EG culture and padded to two digits. After
                                // (, the first five characters are read as hh:mm, so 14:30) gives
                                // hour 14 and minutes 30. Day, year and time digits are converted
                                // to ASCII first.
                                if (Date.Contains("/") && Date.Contains("("))
                                {
                                    Date = Date.Replace("/", "");
                                    var dates = Date.Split('(');
                                    var date = dates[0].Remove(dates[0].Length - 1).Split(' ');
                                    date[1] = DateTime.ParseExact(date[1], "MMMM", new System.Globalization.CultureInfo("ar-EG")).Month.ToString();
                                    if (date[1].Length == 1) date[1] = "0" + date[1];

                                    dates[0] = date[1] + "/" + date[0] + "/" + date[2];

                                    dates[1] = dates[1].Remove(5);
                                    var year = Convert.ToInt32(ConvertToWesternArabicNumerals(date[2]));
                                    var month = Convert.ToInt32(date[1]);
                                    var day = Convert.ToInt32(ConvertToWesternArabicNumerals(date[0]));
                                    var hour = Convert.ToInt32(ConvertToWesternArabicNumerals(dates[1].Remove(2)));
                                    var minutes = Convert.ToInt32(ConvertToWesternArabicNumerals(dates[1].Remove(0, 3)));

                                    PostDate = new DateTime(year, month, day, hour, minutes, 0);
                                    return PostDate;
                                }

                                // A second culture parse, now run on the text after month names
                                // have become numbers and weekdays have been removed.
                                try
                                {
                                    PostDate = Convert.ToDateTime(Date);
                                    return PostDate;
                                }
                                catch
                                {



                                    DateTime dtt = DateTime.Now;
                                    // Handles the form "date | time". The date comes from the
                                    // first numeric triple, parsed as d-M-yyyy or d/M/yyyy when
                                    // culture parsing fails. A time without AM or PM is read as
                                    // 24-hour.
                                    if (Date.Contains('|'))
                                    {
                                        var array = Date.Split('|');
                                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(\\d+)[-.\\/](\\d+)[-.\\/](\\d+)");
                                        System.Text.RegularExpressions.Match m = regex.Match(array[0]);
                                        if (m.Success)
                                        {
                                            try
                                            {
                                                dtt = Convert.ToDateTime(m.Value.Replace('-', '/'));
                                            }
                                            catch
                                            {
                                                var dateParts = m.Value.Split('-', '/');
                                                dtt = new DateTime(Convert.ToInt32(dateParts[2]), Convert.ToInt32(dateParts[1]), Convert.ToInt32(dateParts[0]));
                                            }

                                            string[] anotherSplit = null;
                                            if (array[1].Contains("PM"))
                                            {
                                                anotherSplit = array[1].Replace("PM ", "").Split(':');
                                                if (Convert.ToInt32(anotherSplit[0]) != 12) anotherSplit[0] = (Convert.ToInt32(anotherSplit[0]) + 12) + "";
                                            }
                                            else if (array[1].Contains("AM"))
                                            {
                                                anotherSplit = array[1].Replace("AM ", "").Split(':');
                                                if (Convert.ToInt32(anotherSplit[0]) == 12) anotherSplit[0] = (Convert.ToInt32(anotherSplit[0]) - 12) + "";
                                            }
                                            else
                                                anotherSplit = array[1].Replace("AM ", "").Split(':');

                                            dtt = new DateTime(dtt.Year, dtt.Month, dtt.Day, Convert.ToInt32(anotherSplit[0]), Convert.ToInt32(anotherSplit[1]), 0);
                                        }
                                        PostDate = dtt;
                                        return PostDate;
                                    }

                                    // With two space-separated tokens, the first is read as
                                    // day/month/year, so 5/3/2020 10:00 gives 5 March 2020 and the
                                    // time token is dropped. The single-digit padding does not
                                    // change the numbers parsed.
                                    try
                                    {
                                        if (Date.Split(' ').Length == 2)
                                        {
                                            try
                                            {
                                                var newdate = Date.Split(' ')[0];
                                                if (newdate.Split('/')[0].Length == 1) newdate = "0" + newdate.Split('/')[0] + "/" + newdate.Split('/')[1] + "/" + newdate.Split('/')[2];
                                                if (newdate.Split('/')[1].Length == 1) newdate = newdate.Split('/')[0] + "/0" + newdate.Split('/')[1] + "/" + newdate.Split('/')[2];
                                                dtt = new DateTime(Convert.ToInt32(newdate.Split('/')[2]), Convert.ToInt32(newdate.Split('/')[1]), Convert.ToInt32(newdate.Split('/')[0]));
                                            }
                                            catch
                                            {
                                                // If the day-first split fails, a culture parse is
                                                // tried instead.
                                                dtt = Convert.ToDateTime(Convert.ToDateTime(Date).ToString("yyyy:MM:dd"));
                                            }
                                        }
                                        else
                                        {
                                            // Any other token count gets a culture parse and then
                                            // a round trip through a dd/MM/yyyy string, which
                                            // drops the time of day; that string is reparsed under
                                            // the current culture.
                                            dtt = Convert.ToDateTime(Convert.ToDateTime(Date).ToString("dd/MM/yyyy"));
                                        }

                                    }
                                    catch
                                    {
                                        // Last resort: the first numeric triple in the text, with
                                        // spaces removed.
                                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(\\d+)[-.\\/](\\d+)[-.\\/](\\d+)");
                                        System.Text.RegularExpressions.Match m = regex.Match(Date.Replace(" ", ""));
                                        if (m.Success)
                                        {
                                            try
                                            {
                                                // When the trailing four digits are not the current
                                                // year, the value is tried with the ar-SA culture.
                                                if (Convert.ToInt32(m.Value.Substring(m.Value.Length - 4, 4)) != DateTime.Now.Year)
                                                {
                                                    var culture = new System.Globalization.CultureInfo("ar-SA");
                                                    string reversedDate = m.Value;
                                                    dtt = DateTime.ParseExact(reversedDate, "dd/MM/yyyy", culture.DateTimeFormat, System.Globalization.DateTimeStyles.AllowInnerWhite);
                                                }
                                            }
                                            catch { }

                                            // This culture parse overwrites dtt whenever it
                                            // succeeds, and the day-first split below overwrites
                                            // it in turn. The ar-SA result above survives only
                                            // when both fail, and the current time survives when
                                            // all three fail.
                                            try
                                            {
                                                dtt = Convert.ToDateTime(m.Value.Replace('-', '/'));
                                            }
                                            catch
                                            {
                                                try
                                                {
                                                    string[] arr_dateTime = null;

                                                    if (m.Value.Contains("-"))
                                                        arr_dateTime = m.Value.Split('-');
                                                    else if (m.Value.Contains("/"))
                                                        arr_dateTime = m.Value.Split('/');

                                                    // A day-first split with digits converted to ASCII,
                                                    // so 05-03-2020 gives 5 March 2020. A dot-separated
                                                    // triple leaves the array null, the call throws, and
                                                    // dtt keeps its earlier value.
                                                    dtt = new DateTime(Convert.ToInt32(toEnglishNumber(arr_dateTime[2]))
                                                        , Convert.ToInt32(toEnglishNumber(arr_dateTime[1])), Convert.ToInt32(toEnglishNumber(arr_dateTime[0])));
                                                }
                                                catch { }
                                            }
                                        }
                                    }

                                    PostDate = dtt;
                                    return PostDate;
                                }
                            }
                        }
                    }
                }
            }
            else if (Type == 2)
            {
                // Hijri path. The same العدد trimming as above is applied; then the first numeric
                // triple, with spaces removed, replaces the text when one is found.
                if (Date.Contains("العدد"))
                {
                    Date = Date.Replace(" - ", "-").Split('-')[1];
                    Date = Date.Remove(Date.Length - 3);
                }
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(\\d+)[-.\\/](\\d+)[-.\\/](\\d+)");
                System.Text.RegularExpressions.Match m = regex.Match(Date.Replace(" ", ""));
                if (m.Success) Date = m.Value;

                // Parsing below uses the ar-SA culture's date format, including its calendar.
                var culture = new System.Globalization.CultureInfo("ar-SA");
                string currentDate = Date;
                DateTime ltAt = DateTime.Now;
                try
                {
                    // Any one of the allFormats patterns may match, and AllowInnerWhite tolerates
                    // extra spaces inside the text.
                    ltAt = DateTime.ParseExact(currentDate, allFormats,culture.DateTimeFormat, System.Globalization.DateTimeStyles.AllowInnerWhite);

                }
                catch
                {
                    try
                    {
                        ltAt = DateTime.ParseExact(currentDate, " yyyy,MMMM d , hh:mm tt", culture.DateTimeFormat);

                    }
                    catch
                    {
                        // Final fallback: a day/month/year split on slashes, converted from the Um
                        // Al-Qura calendar, so 1/9/1441 is read as year 1441, month 9, day 1. An
                        // error here is not caught and leaves GetDate.
                        System.Globalization.UmAlQuraCalendar hijri = new System.Globalization.UmAlQuraCalendar();
                        ltAt = hijri.ToDateTime(Convert.ToInt32(currentDate.Split('/')[2]), Convert.ToInt32(currentDate.Split('/')[1]), Convert.ToInt32(currentDate.Split('/')[0]), 0, 0, 0, 0);

                    }
                }
                PostDate = ltAt;
            }
            else
                PostDate = DateTime.Now;

            return PostDate;
        }

        /// <summary>
        /// Replaces each Unicode decimal digit with its ASCII digit and copies all other
        /// characters, so ٢٠ becomes 20. GetNumericValue returns a double, and for these whole
        /// values its text is a single digit.
        /// </summary>
        private static string toEnglishNumber(string input)
        {
            var result = "";

            for (int i = 0; i < input.Length; i++)
            {
                if (Char.IsDigit(input[i]))
                {
                    result += Char.GetNumericValue(input, i);
                }
                else
                {
                    result += input[i].ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the first run of digits, or an empty string when there is none, so "abc 12 x 34"
        /// gives "12". In .NET, \d also matches non-ASCII decimal digits, and those are returned
        /// unchanged.
        /// </summary>
        public static string Extractnumbers(string Value)
        {
            Value = System.Text.RegularExpressions.Regex.Match(Value, @"\d+").Value;
            return Value;
        }

        /// <summary>
        /// Same mapping as toEnglishNumber but built with a StringBuilder.
        /// </summary>
        public static string ConvertToWesternArabicNumerals(string input)
        {
            // Example: ٢٠٢٠ becomes 2020, while letters and separators pass through unchanged.
            var stringBuilder = new StringBuilder();
            char[] input2 = input.ToCharArray();
            foreach (Char c in input2)
            {
                if (Char.IsDigit(c))
                {
                    stringBuilder.Append(Char.GetNumericValue(c));
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Turns each decimal digit into another digit character by building a two-byte UTF-8
        /// sequence and decoding it. The first byte stays 0xd9, and the second is 0xa0 plus the
        /// digit's value, so 7 gives 0xa7. Non-digits are copied as they are.
        /// </summary>
        public static string ConvertToEasternArabicNumerals(string input)
        {
            var horribleEncoding = new UTF8Encoding();
            var stringBuilder = new StringBuilder();
            // The one-character buffer and the byte pair are reused for every digit; GetChars
            // writes the decoded character into ch[0].
            var ch = new Char[1];
            byte[] byteArray = { 0xd9, 0xa0 };
            char[] input2 = input.ToCharArray();
            foreach (Char c in input2)
            {
                if (Char.IsDigit(c))
                {
                    byteArray[1] = Convert.ToByte(0xa0 + Char.GetNumericValue(c));
                    horribleEncoding.GetChars(byteArray, 0, byteArray.Length, ch, 0);
                    stringBuilder.Append(ch[0]);
                }
                else
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
