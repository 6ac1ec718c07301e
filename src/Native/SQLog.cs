// The module's log: a level below which messages are dropped, and the outputs they go to.
using System;
using System.Diagnostics;

internal partial class Module1
{
	private static _SQLogLevel logLevel = _SQLogLevel.SQLogLevelVerbose;
	/// <summary>
	/// Nothing is logged until SQLogStart sets this, whatever the level.
	/// </summary>
	private static bool logStarted;
	private static bool logToConsole;
	private static bool logToSystem;

	internal static void SQLogStart(_SQLogLevel level)
	{
		logLevel = level;
		logStarted = true;
	}

	internal static void SQLogUpdateLevel(_SQLogLevel level)
	{
		logLevel = level;
	}

	internal static void SQLogEnableConsoleOutput()
	{
		logToConsole = true;
	}

	internal static void SQLogEnableSystemOutput()
	{
		logToSystem = true;
	}

	internal static void SQLog(_SQLogLevel level, string tag, string message)
	{
		// Larger levels are more verbose: a message passes when its level is at most logLevel.
		if (!logStarted || level > logLevel)
		{
			return;
		}
		// Levels start at 1, so level 1 takes 'E' and level 5 takes 'V'. Level 2 with tag "Net"
		// gives "W/Net: " followed by the message.
		string line = "EWIDV"[(int)level - 1] + "/" + tag + ": " + message;
		if (logToConsole)
		{
			Console.WriteLine(line);
		}
		if (logToSystem)
		{
			Trace.WriteLine(line);
		}
	}
}

namespace Zaltefen
{
	public partial class CLRLogger
	{
		private static void LogMessage(LogLevel level, string tag, string message)
		{
			// CLR levels are one lower than _SQLogLevel, so 0 maps to 1.
			Module1.SQLog((_SQLogLevel)((int)level + 1), tag, message);
		}
	}
}
