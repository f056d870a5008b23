/*
 * Shares one static DateTime, lastRefresh, which starts at DateTime.MinValue.
 */
using System;

public class CalendarManager
{
	public static DateTime lastRefresh;
}
