/*
 * Hands out sequentially numbered connection contexts from a shared static counter, starting at 1,
 * and builds indented log prefixes carrying the number.
 */
namespace PLMPerformanceAnalytics.Service
{
	/// <summary>
	/// Keeps a connection number and generates a message prefix for logging.
	/// </summary>
	internal class ConnectionContext
	{
		private static int lastConnectionNumber;

		private ConnectionContext(int number)
		{
			Number = number;
		}

		public int Number { get; }
		
		public string GetMessagePrefix(int indentionLevel = 0)
		{
			if (indentionLevel == 0)
				return $"[Conn:{Number}] ";
			if (indentionLevel == 1)
				return $"   [C:{Number}] ";

			// Level 2 with number 7 gives six spaces then "[C:7] "; level 0 alone uses the "Conn"
			// tag.
			var indent = new string(' ', indentionLevel * 3);
			return $"{indent}[C:{Number}] ";
		}

		public static ConnectionContext GetNext()
		{
			return new ConnectionContext(lastConnectionNumber = lastConnectionNumber + 1);
		}

		public override string ToString()
		{
			return $"ConnectionContext #{Number}";
		}
	}
}
