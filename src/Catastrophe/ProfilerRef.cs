/*
 * Begin pushes a name with the clock's current ticks, and End pops the latest one and adds the
 * ticks since then to that name's total. Nested sections therefore close in reverse order.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Catastrophe
{
	/// <summary>Profiling markers: Begin/End pairs time named sections, adding up the time spent in each.</summary>
	public static class ProfilerRef
	{
		static Stack<KeyValuePair<string, long>> sOpen = new Stack<KeyValuePair<string, long>>();
		static Dictionary<string, long> sTicks = new Dictionary<string, long>();
		static Stopwatch sClock = Stopwatch.StartNew();

		public static void Begin(string name)
		{
			sOpen.Push(new KeyValuePair<string, long>(name, sClock.ElapsedTicks));
		}

		public static void End()
		{
			if (sOpen.Count > 0)
			{
				KeyValuePair<string, long> section = sOpen.Pop();
				long ticks;
				// A name seen for the first time leaves ticks at 0.
				sTicks.TryGetValue(section.Key, out ticks);
				sTicks[section.Key] = ticks + sClock.ElapsedTicks - section.Value;
			}
		}
	}
}
