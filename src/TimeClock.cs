/*
 * Keeps an in-game clock of day, hour, minute, second and a period 0 to 3 for the quarters of the
 * day. Time advances through the s, m, h, p and d properties, which carry overflow upward and
 * raise the new_minute, new_hour and new_day flags for other code to read. Only new_minute is
 * reset here, on a set that does not overflow. With per_active set, hours no longer wrap and days
 * advance through the period instead, and the stamp methods clamp to the period's last minute.
 */
using System.Windows.Forms;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace RPGView {
	public class TimeClock
	{	
		//stan
		private int day;
		private int hour;
		private int minute;
		private int second;
		private int period;

		//zmienne informujace
		public bool new_minute = false;
		public bool new_day = false;
		public bool new_hour = false;

		public bool per_active = false; //uzywa periodu czy nie
		
		public void Save(BinaryWriter w)
		{
			w.Write(day);
			w.Write(hour);
			w.Write(minute);
			w.Write(second);
			// period is written only when per_active is set, otherwise -1; Load reads it back into
			// period either way and does not restore per_active.
			if (per_active)
				w.Write(period);
			else w.Write(-1);
			w.Write(0);
			w.Write(0);
			w.Write(11111);
		}
		public void Load(BinaryReader r)
		{
			day = r.ReadInt32();
			hour = r.ReadInt32();
			minute = r.ReadInt32();
			second = r.ReadInt32();
			period = r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
			r.ReadInt32();
		}
		
		public TimeClock()
		{
			// New clocks start on day 1 at 7:30:00 with period 0.
			day = 1;
			hour = 7;
			minute = 30;
			second = 0;
		}

		/// <summary>
		/// Copies the five state fields only; the flags and per_active keep their own values.
		/// </summary>
		public void Copy(TimeClock src)
		{
			day = src.day;
			hour = src.hour;
			minute = src.minute;
			second = src.second;
			period = src.period;
		}
		
		public int GetMinutes()
		{
			return hour*60+minute;
		}
		
		/// <summary>
		/// Minutes until one past the next quarter boundary at 6, 12, 18 or 24 h; e.g. 10:30 is 630
		/// minutes, so 721-630 gives 91.
		/// </summary>
		public int GetMinutesToPeriod()
		{
			int res = 0;
			if (hour < 6)
				res = 361-(hour*60+minute);			
			else
			if (hour < 12)
				res = 721-(hour*60+minute);
			else
			if (hour < 18)
				res = 1081-(hour*60+minute);
			else
				res = 1441-(hour*60+minute);
			return res;
		}
		
		public int GetDateStamp()
		{
			if (!per_active)
				return day*24*60+hour*60+minute;
			else
			{
				int res = day*24*60+hour*60+minute;
				// If the hour has passed the end of the current period, the stamp is clamped to
				// that period's last minute; e.g. day 2, period 0 at 8:15 gives 2*1440+359 = 3239,
				// while at 4:00 it stays 2*1440+240 = 3120.
				if (period == 0 && hour < 6)
					{}
				else
				if (period == 0)
					res = day*24*60+(5*60+59);
				if (period == 1 && hour < 12)
					{}
				else
				if (period == 1)
					res = day*24*60+(11*60+59);
				if (period == 2 && hour < 18)
					{}
				else
				if (period == 2)
					res = day*24*60+(17*60+59);
				if (period == 3 && hour < 24)
					{}
				else
				if (period == 3)
					res = day*24*60+(23*60+59);
				return res;
			}
			
		}
		
		public int GetTimeStamp()
		{
			if (!per_active)
				return hour*60+minute;
			else
			{
				// Same clamping as GetDateStamp, without the day part.
				int res = hour*60+minute;
				if (period == 0 && hour < 6)
					{}
				else
				if (period == 0)
					res = (5*60+59);
				if (period == 1 && hour < 12)
					{}
				else
				if (period == 1)
					res = (11*60+59);
				if (period == 2 && hour < 18)
					{}
				else
				if (period == 2)
					res = (17*60+59);
				if (period == 3 && hour < 24)
					{}
				else
				if (period == 3)
					res = (23*60+59);
				return res;
			}
		}
		public int GetDayTimeStamp() {
			return day*24*60;
		}
		
		public int s
		{
			get {
				return second;
			}
			// A minute holds 200 seconds here: setting 205 adds a minute through m, leaves 5 and
			// sets new_minute; any lower value clears new_minute.
			set{
				second = value;
				if (second > 199)
				{
					m++;
					second = second-200;
					new_minute = true;
				}
				else
					new_minute = false;
			}
		}
		public int m
		{
			get {
				return minute;
			}
			set{
				// Only one 60-minute carry is applied per set, and that carry goes on to h.
				minute = value;
				if (minute > 59)
				{
					h++;
					minute = minute-60;
					new_hour = true;
				}				
			}
		}
		public int h
		{
			get {
				return hour;
			}
			set {
				// new_hour is set on every assignment; with per_active the hour is not wrapped, so
				// it can go past 23.
				hour = value;
				new_hour = true;
				if (!per_active)
				{
					if (hour > 23)
					{
						d++;
						hour = hour - 24;
						new_day = true;				
					}
				}
			}
		}
		public int p
		{
			get {
				return period;
			}
			set {
				// With per_active, values above 3 roll into days: setting 5 adds a day, sets
				// new_day and leaves period 1.
				period = value;
				if (per_active)
				{
					while (p > 3)
					{
						d++;
						p = p-4;
						new_day = true;
					}
				}				
			}
		}
		public int d
		{
			get {
				return day;
			}
			set
			{
				day = value;
				new_day = true;
			}			
		}
		
		public int dlim
		{
			// Together with ulim, gives the start and end hours of the current period: 0-6, 6-12,
			// 12-18, 18-24; any period outside 1 to 3 gives 0-6.
			get {
				int res = 0;
				if (period == 1)
					res = 6;
				if (period == 2)
					res = 12;
				if (period == 3)
					res = 18;
				return res;
			}
		}
		public int ulim
		{
			get {
				int res = 6;
				if (period == 1)
					res = 12;
				if (period == 2)
					res = 18;
				if (period == 3)
					res = 24;
				return res;
			}			
		}

	}
}
