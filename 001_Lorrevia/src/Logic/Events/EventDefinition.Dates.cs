using System;

namespace Logic.Events
{
	public partial class EventDefinition
	{
		/// <summary>
		/// The event's window around currentDate, as CheckDate builds it: a yearly event gets this
		/// year's window (last year's while a window that crosses the new year is still open); the
		/// end day is included up to 23:59:59.
		/// </summary>
		public void GetDates(DateTime currentDate, out DateTime startDate, out DateTime endDate)
		{
			int startYear = StartYear;
			int endYear = EndYear;
			if (RepeatYearly)
			{
				bool endIsNextYear = EndMonth < StartMonth;
				startYear = currentDate.Year;
				endYear = currentDate.Year + (endIsNextYear ? 1 : 0);
				if (endIsNextYear && currentDate.Month <= EndMonth)
				{
					startYear--;
					endYear--;
				}
			}
			startDate = new DateTime(startYear, StartMonth, StartDay, 0, 0, 0, DateTimeKind.Utc);
			endDate = new DateTime(endYear, EndMonth, EndDay, 23, 59, 59, DateTimeKind.Utc);
		}
	}
}
