/*
 * Provides static helpers for DateTimeOffset values: one truncates the current time to whole
 * seconds, two extension methods format a value as date-time or date-only text, and a factory
 * builds the culture both formatters pass to ToString. Every formatting call builds a fresh
 * culture.
 */
using System;
using System.Globalization;

namespace BrivaVo.Common.Utility
{
    /// <summary>
    /// DateTimeフォーマットクラス
    /// </summary>
    public static class DateTime
    {
        /// <summary>
        /// 秒未満を切り捨てた現在日時を取得
        /// </summary>
        /// <returns>現在日時</returns>
        public static DateTimeOffset NowSec()
        {
            var dt = DateTimeOffset.Now;
            // Ticks are 100-nanosecond units. A time 0.75 s past a whole second has remainder
            // 7,500,000, which is subtracted, leaving the offset unchanged.
            return dt.AddTicks(-(dt.Ticks % TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// DatetimeStrFormat
        /// </summary>
        /// <param name="datetime">DateTime</param>
        /// <returns>フォーマット後の文字列</returns>
        public static string DatetimeStrFormat(this DateTimeOffset datetime)
        {
            // HH is the 24-hour clock and zzz appends the offset as signed hours and minutes; the
            // supplied culture keeps the output independent of the thread's current culture.
            return datetime.ToString("yyyy-MM-ddTHH:mm:sszzz", CreateInvariantCultureWithIso8601());
        }
        
        /// <summary>
        /// DateStrFormat
        /// </summary>
        /// <param name="datetime">DateTime</param>
        /// <returns>フォーマット後の文字列</returns>
        public static string DateStrFormat(this DateTimeOffset datetime)
        {
            // The offset is dropped, and the date is the value's own date in its offset, not a
            // converted one.
            return datetime.ToString("yyyy-MM-dd", CreateInvariantCultureWithIso8601());
        }

        /// <summary>
        /// Iso8601の文化形式情報を使用するように、既定のカルチャを制御
        /// 各行が国際標準化機構のISO8601に準拠する日、時間、日付、曜日、週、月の名前または略称
        /// </summary>
        /// <returns>文化形式情報</returns>
        public static CultureInfo CreateInvariantCultureWithIso8601()
        {
            // InvariantCulture is read-only, so it must be cloned before DateTimeFormat can be
            // replaced.
            var ci = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            ci.DateTimeFormat = new DateTimeFormatInfo()
            {
                AMDesignator = "AM",
                DateSeparator = "-",
                FirstDayOfWeek = DayOfWeek.Monday,
                CalendarWeekRule = CalendarWeekRule.FirstFourDayWeek,
                FullDateTimePattern = "yyyy-MM-ddTHH':'mm':'ss",
                LongDatePattern = "yyyy-MM-dd ddd",
                LongTimePattern = "HH':'mm':'ss",
                MonthDayPattern = "MMMM dd",
                PMDesignator = "PM",
                ShortDatePattern = "yyyy-MM-dd",
                ShortTimePattern = "HH:mm",
                TimeSeparator = ":",
                YearMonthPattern = "yyyy MMMM",
            };

            // Wrapped read-only so callers cannot alter the returned formats.
            return CultureInfo.ReadOnly(ci);
        }
    }
}
