/*
 * A shared counter: Init(5) returns 5, and each Inc after it returns 6, 7 and so on.
 */
namespace LORVIVIOLib.utility
{
	public static class Enum
	{
		private static int m_counter;

		public static int Init(int _start = 0)
		{
			m_counter = _start;
			return m_counter;
		}

		public static int Inc()
		{
			return ++m_counter;
		}
	}
}
