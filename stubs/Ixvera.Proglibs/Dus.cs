// Stand-in for the maker's Ixvera.Proglibs.Dus (not the real library): assertions that throw with their message.
using System;

namespace Ixvera.Proglibs.Dus
{
	public static class Dus
	{
		public static void Assert(bool condition, string message)
		{
			if (!condition)
				Fatal(message);
		}

		public static void Fatal(string message)
		{
			throw new InvalidOperationException(message);
		}
	}
}
