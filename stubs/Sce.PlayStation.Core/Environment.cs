// Stands in for the handheld SDK (Sce.PlayStation.Core.Environment): the system's events and its shell.

using System;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		// Once standard input has ended and all its lines are used, the system closes the app.
		public static void CheckEvents()
		{
			if (StandardInputPad.IsFinished) System.Environment.Exit(0);
		}
	}

	public static class Shell
	{
		public struct Action
		{
			internal string url;

			public static Action BrowserAction(string url) { return new Action { url = url }; }
		}

		// Prints the address where the handheld would open its browser.
		public static void Execute(ref Action action)
		{
			Console.WriteLine("browser: " + action.url);
		}
	}
}
