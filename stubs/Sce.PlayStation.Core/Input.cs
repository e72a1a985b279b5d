// Stands in for the handheld SDK (Sce.PlayStation.Core.Input): the pad and the touch screen are read from
// standard input, one line per frame. A line names the GamePadButtons held in that frame ("Cross",
// "Triangle Left"), and may add "Stick=<-1..1>" for AnalogLeftX and "Touch=<Down|Move|Up>,<x>,<y>" with x and y
// from -0.5 to 0.5. An empty line is a frame with nothing held. Lines are read in the background, so a frame
// with no line waiting has nothing held.

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons
	{
		Left = 1 << 0, Up = 1 << 1, Right = 1 << 2, Down = 1 << 3,
		Square = 1 << 4, Triangle = 1 << 5, Circle = 1 << 6, Cross = 1 << 7,
		Start = 1 << 8, Select = 1 << 9, L = 1 << 10, R = 1 << 11,
	}

	public struct GamePadData
	{
		public GamePadButtons Buttons;
		// Held now and not in the frame before.
		public GamePadButtons ButtonsDown;
		public float AnalogLeftX;
	}

	public enum TouchStatus { None, Down, Up, Move }

	public struct TouchData
	{
		public TouchStatus Status;
		public float X, Y;
	}

	public static class GamePad
	{
		public static GamePadData GetData(int device) { return StandardInputPad.NextFrame(); }
	}

	public static class Touch
	{
		// The touches of the frame that GamePad.GetData read last.
		public static List<TouchData> GetData(int device) { return new List<TouchData>(StandardInputPad.touches); }
	}

	internal static class StandardInputPad
	{
		private static ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		private static volatile bool is_ended;
		private static GamePadButtons held;
		internal static List<TouchData> touches = new List<TouchData>();

		static StandardInputPad()
		{
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null) lines.Enqueue(line);
				is_ended = true;
			});
			reader.IsBackground = true;
			reader.Start();
		}

		// Standard input has ended and every line of it has been used.
		internal static bool IsFinished { get { return is_ended && lines.IsEmpty; } }

		internal static GamePadData NextFrame()
		{
			GamePadData data = new GamePadData();
			touches.Clear();
			string line;
			if (lines.TryDequeue(out line))
			{
				foreach (string word in line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				{
					GamePadButtons button;
					if (word.StartsWith("Stick="))
					{
						data.AnalogLeftX = float.Parse(word.Substring(6), CultureInfo.InvariantCulture);
					}
					else if (word.StartsWith("Touch="))
					{
						string[] parts = word.Substring(6).Split(',');
						touches.Add(new TouchData
						{
							Status = (TouchStatus)Enum.Parse(typeof(TouchStatus), parts[0]),
							X = float.Parse(parts[1], CultureInfo.InvariantCulture),
							Y = float.Parse(parts[2], CultureInfo.InvariantCulture),
						});
					}
					else if (Enum.TryParse(word, out button))
					{
						data.Buttons |= button;
					}
					else
					{
						Console.Error.WriteLine("pad: unknown input '" + word + "'");
					}
				}
			}
			data.ButtonsDown = data.Buttons & ~held;
			held = data.Buttons;
			return data;
		}
	}
}
