/*
 * Converts between DateTime and Unix-epoch seconds or milliseconds, shifts times by the GameClient
 * server offset, and formats second counts as text in the styles of DisplayType. Most helpers are
 * stateless; RealTimeSeconds keeps a start time set on its first read.
 */
using System;
using TaldaRio;
using UnityEngine;

public static class TimeUtils
{
	public enum DisplayType
	{
		Seconds = 0,
		SecondsNoZeros,
		MinutesSeconds,
		MinutesSecondsNoZeros,
		HoursMinutesSeconds,
		DaysHoursMinutesSeconds,
		Days,
		DaysNoZeros,
		HoursMinutesSecondsSpecial,
		//Outputs: 1 minuto, 10 segundos, 1 dia, 2 dias, 1 hora, 2 horas, etc...
		OneDataLocalized,
		//Outputs in the following format: 00 D : 00 H : 00 M : 00 S
		WithZerosLettersAndDoublePoints,
		IgnoreZeros
	}

	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	private static DateTime? startTime = null;

	public static double RealTimeSeconds
	{
		get
		{
			if (!startTime.HasValue)
			{
				// The first read fixes the start, so it returns about 0 and later reads count from
				// there.
				startTime = DateTime.UtcNow;
			}
			return (DateTime.UtcNow - startTime.Value).TotalSeconds;
		}
	}

	public static long GetUnixTimestampMilliseconds(DateTime dateTime)
	{
		var timeSpan = (dateTime - UnixEpoch);
		// DateTime subtraction ignores Kind, so a local-time input is treated as if it were UTC;
		// Convert.ToInt64 rounds to the nearest millisecond.
		return Convert.ToInt64(timeSpan.TotalMilliseconds);

	}

	public static DateTime DateTimeFromUnixTimestampMilliseconds(this long milliseconds)
	{
		return UnixEpoch.AddMilliseconds((double)milliseconds);
	}


	public static double GetUnixTimestampSeconds(DateTime dateTime)
	{
		var timeSpan = (dateTime - UnixEpoch);
		// Rounded to whole seconds despite the double return type.
		return Convert.ToInt64(timeSpan.TotalSeconds);
	}

	public static long TotalSeconds(this DateTime dateTime)
	{
		return (long)GetUnixTimestampSeconds(dateTime);
	}

	public static long GetStraightOuttaComptom(this DateTime dateTime)
	{
		// Integer division truncates, so 1999 ms gives 1.
		return GetUnixTimestampMilliseconds(dateTime) / 1000;
	}

	public static DateTime DateTimeFromUnixTimestampSeconds(double seconds)
	{
		return UnixEpoch.AddSeconds(seconds);
	}

	public static float CurrentSeconds()
	{
		return (float)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
	}

	public static long CurrentTimeMillis()
	{
		var diff = (DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
		return (long)diff;
	}

	public static float CurrentAdjustedServerTimeSeconds()
	{
		return AdjustedServerTimeSeconds(CurrentSeconds());
	}

	public static long CurrentAdjustedServerTimeMillis()
	{
		return tAdjustedServerTimeMillis(CurrentTimeMillis());
	}

	public static float AdjustedServerTimeSeconds(float serverTime)
	{
		// Subtracts the client's offset, or nothing when no GameClient instance exists.
		return serverTime - ((GameClient.Instance != null) ? GameClient.Instance.TimeOffsetSeconds : 0);
	}

	public static long tAdjustedServerTimeMillis(long serverTime)
	{
		return serverTime - ((GameClient.Instance != null) ? GameClient.Instance.TimeOffset : 0);
	}

	public static long GetOffsetedTimeSpanInMiliSeconds(long timeSpan)
	{
		// Unlike the adjusted methods, GameClient.Instance must exist here.
		long ret = GameClient.Instance.TimeOffset + timeSpan;
		return ret;
	}

	public static int GetOffsetedTimeSpanInSeconds(float timeSpan)
	{
		// The millisecond offset becomes seconds before adding; Convert.ToInt32 rounds, so an
		// offset of 1500 ms plus 2 gives 3.5, rounded to 4.
		int ret = Convert.ToInt32(TimeSpan.FromMilliseconds(GameClient.Instance.TimeOffset).TotalSeconds + timeSpan);
		return ret;
	}

	public static string ParseTime(long time, DisplayType dislpayTipe)
	{
		string result = string.Empty;
		// time is in seconds; a second is 10,000,000 ticks.
		TimeSpan remainingTime = new TimeSpan(time * 10000000);

		switch (dislpayTipe)
		{
			case DisplayType.Seconds:
				{
					// Hours and days are dropped: 3725 s (1 h 2 m 5 s) shows as "125".
					result = string.Format("{0,2:D2}", remainingTime.Seconds + remainingTime.Minutes * 60);
					break;
				}
			case DisplayType.SecondsNoZeros:
				{
					result = string.Format("{0,2:D1}", remainingTime.Seconds + remainingTime.Minutes * 60);
					break;
				}
			case DisplayType.MinutesSeconds:
				{
					result = string.Format("{0,2:D2}:{1,2:D2}", remainingTime.Minutes, remainingTime.Seconds);
					break;
				}
			case DisplayType.MinutesSecondsNoZeros:
				{
					result = string.Format("{0,2:D1}:{1,2:D2}", remainingTime.Minutes, remainingTime.Seconds);
					break;
				}
			case DisplayType.HoursMinutesSeconds:
				{
					result = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}", remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds );
					break;
				}
			case DisplayType.DaysHoursMinutesSeconds:
				{
					result = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}:{3,2:D2}",
						remainingTime.Days, remainingTime.Hours,
						remainingTime.Minutes, remainingTime.Seconds);
					break;
				}
			case DisplayType.Days:
				{
					result = string.Format("{0,2:D2}", remainingTime.Days);
					break;
				}
			case DisplayType.DaysNoZeros:
				{
					result = string.Format("{0,2:D1}", remainingTime.Days);
					break;
				}
			case DisplayType.HoursMinutesSecondsSpecial:
				{
					if (remainingTime.Hours > 0 || remainingTime.Days > 0)
					{
						// Days fold into hours: 90000 s shows "25:00:00"; under one hour only
						// minutes and seconds show.
						result = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}", remainingTime.Hours + 24 * remainingTime.Days, remainingTime.Minutes, remainingTime.Seconds);
					}
					else
					{
						result = string.Format("{0,2:D2}:{1,2:D2}", remainingTime.Minutes, remainingTime.Seconds);
					}
					break;
				}
			case DisplayType.OneDataLocalized:
				{
					// Only the largest non-zero unit is shown, so 3725 s gives "1" and the
					// localized hours text.
					if (remainingTime.Days > 0)
					{
						result = string.Format("{0,2:D0} {1}", remainingTime.Days, Locales.Instance.Get("Time.Days"));
					}
					else if (remainingTime.Hours > 0)
					{
						result = string.Format("{0,2:D0} {1}", remainingTime.Hours, Locales.Instance.Get("Time.Hours"));
					}
					else if (remainingTime.Minutes > 0)
					{
						result = string.Format("{0,2:D0} {1}", remainingTime.Minutes, Locales.Instance.Get("Time.Minutes"));
					}
					else
					{
						result = string.Format("{0,2:D0} {1}", remainingTime.Seconds, Locales.Instance.Get("Time.Seconds"));
					}
					break;
				}
			case DisplayType.WithZerosLettersAndDoublePoints:
				{
					result = string.Format("{0,2:D2} D : {1,2:D2} H : {2,2:D2} M : {3,2:D2} S",
						remainingTime.Days, remainingTime.Hours,
						remainingTime.Minutes, remainingTime.Seconds);
					break;
				}
			default:
				{
					// Covers IgnoreZeros and any other value; leading zero units are left out, so
					// 3725 s formats as " 1 h,  2 m,  5 s".
					if (remainingTime.Days > 0)
					{
						result = string.Format("{0,2:D0} D, {1,2:D0} h, {2,2:D0} m, {3,2:D0} s",
						remainingTime.Days, remainingTime.Hours,
						remainingTime.Minutes, remainingTime.Seconds);
					}
					else if (remainingTime.Hours > 0)
					{
						result = string.Format("{0,2:D0} h, {1,2:D0} m, {2,2:D0} s",
							remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds);
					}
					else if (remainingTime.Minutes > 0)
					{
						result = string.Format("{0,2:D0} m, {1,2:D0} s", remainingTime.Minutes,
							remainingTime.Seconds);
					}
					else
					{
						result = string.Format("{0,2:D0} s", remainingTime.Seconds);
					}
					break;
				}
		}

		// Removes the width-2 padding from the first field only; inner double spaces remain.
		return result.Trim();
	}

	public static long GetTargetTime(float targetLapse)
	{
		long nowMilli = CurrentTimeMillis();
		// The lapse is floored to whole seconds: 2.7 adds 2000 ms.
		long target = nowMilli + Convert.ToInt64(Mathf.Floor(targetLapse)) * 1000;
		return (target);
	}

	public static DateTime GetUtcTimeNow()
	{
		return DateTime.UtcNow;
	}

	public static DateTime GetUtcTimeFromString(string utcString)
	{
		// RoundtripKind keeps the Kind the string implies: a trailing "Z" gives Utc, an offset
		// gives Local, neither gives Unspecified.
		return DateTime.Parse(utcString,null, System.Globalization.DateTimeStyles.RoundtripKind);
	}
}
