/*
 * Writes a duration in seconds as its non-zero units from days down to seconds, separated by
 * spaces: 90061 gives "1d 1h 1m 1s", 3600 gives "1h" and 0 gives "0s".
 */
namespace BE
{
	public static class BENumber
	{
		public static string SecToString(int sec)
		{
			string s = Part(sec / 86400, "d") + Part(sec / 3600 % 24, "h") + Part(sec / 60 % 60, "m") + Part(sec % 60, "s");
			return s == "" ? "0s" : s.TrimEnd();
		}

		static string Part(int value, string unit)
		{
			return value > 0 ? value + unit + " " : "";
		}
	}
}
