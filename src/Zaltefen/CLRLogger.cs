/*
 * Routes managed log calls into the native logger. The five one-letter methods pass their level to
 * the shared LogMessage. Start and SetLoggingLevel translate the managed level into the native
 * enum, then either start logging or change its threshold. Console output and system output are
 * each switched on through a separate native call.
 */
using Zaltefen.Native;

namespace Zaltefen
{
	public partial class CLRLogger
	{
		public static void D(string tag, string message)
		{
			LogMessage(LogLevel.D, tag, message);
		}

		public static void E(string tag, string message)
		{
			LogMessage(LogLevel.E, tag, message);
		}

		public static void I(string tag, string message)
		{
			LogMessage(LogLevel.I, tag, message);
		}

		public static void V(string tag, string message)
		{
			LogMessage(LogLevel.V, tag, message);
		}

		public static void W(string tag, string message)
		{
			LogMessage(LogLevel.W, tag, message);
		}

		public static void EnableConsoleOutput()
		{
			Module1.SQLogEnableConsoleOutput();
		}

		public static void EnableSystemOutput()
		{
			Module1.SQLogEnableSystemOutput();
		}

		public static void SetLoggingLevel(LogLevel level)
		{
			// Starting at verbose means that a level value outside the five cases falls back to
			// the most detailed native level.
			_SQLogLevel _level = _SQLogLevel.SQLogLevelVerbose;
			switch (level)
			{
				case LogLevel.E:
					_level = _SQLogLevel.SQLogLevelError;
					break;
				case LogLevel.W:
					_level = _SQLogLevel.SQLogLevelWarning;
					break;
				case LogLevel.I:
					_level = _SQLogLevel.SQLogLevelInfo;
					break;
				case LogLevel.D:
					_level = _SQLogLevel.SQLogLevelDebug;
					break;
				case LogLevel.V:
					_level = _SQLogLevel.SQLogLevelVerbose;
					break;
				default:
					break;
			}
			Module1.SQLogUpdateLevel(_level);
		}

		public static void Start(LogLevel level)
		{
			// This uses the same mapping as SetLoggingLevel, including the verbose fallback, but
			// calls the native start routine instead of the update routine.
			_SQLogLevel _level = _SQLogLevel.SQLogLevelVerbose;
			switch (level)
			{
				case LogLevel.E:
					_level = _SQLogLevel.SQLogLevelError;
					break;
				case LogLevel.W:
					_level = _SQLogLevel.SQLogLevelWarning;
					break;
				case LogLevel.I:
					_level = _SQLogLevel.SQLogLevelInfo;
					break;
				case LogLevel.D:
					_level = _SQLogLevel.SQLogLevelDebug;
					break;
				case LogLevel.V:
					_level = _SQLogLevel.SQLogLevelVerbose;
					break;
				default:
					break;
			}
			Module1.SQLogStart(_level);
		}
	}
}
