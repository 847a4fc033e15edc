using System;

namespace Selvania.Common.Extension {
	/// <summary>
	/// 晟奀扢离團玨
	/// </summary>
	public static class DateTimeEx {
		/// <summary>
		/// 儂眒腴扂盓厥
		/// </summary>
		/// <param name="date">な奀扂</param>
		/// <param name="dayOfWeek">眒腴</param>
		public static DateTime ToWeekDay(this DateTime date, System.DayOfWeek dayOfWeek) {
			if (date.DayOfWeek == dayOfWeek) return date;
			int day = (int)dayOfWeek;
			// Sunday counts as 7 so weeks run Monday to Sunday: from Wednesday, Sunday adds 4 days
			// and Monday subtracts 2.
			if (day == 0) day = 7;
			int curr = (int)date.DayOfWeek;
			if (curr == 0) curr = 7;
			return date.AddDays(day - curr);
		}
		/// <summary>
		/// 儂⺼腴扂盓厥
		/// </summary>
		/// <param name="date">な奀扂</param>
		/// <param name="day">⺼腴</param>
		public static DateTime ToMonthDay(this DateTime date, int day) {
			if (date.Day == day) return date;
			// Day past the month's end rolls over, e.g. April 10 to day 31 gives May 1.
			return date.AddDays(day - date.Day);
		}
	}
}
