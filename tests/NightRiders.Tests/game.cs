using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NightRiders;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using sollavel;
using Xunit;

// The game's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NightRiders.Tests
{
	/// <summary>
	/// Starts the game once, as AppMain.Main does before its loop, and plays frames of 16 ms with the pad
	/// held as a test says. Run through stubs/mount.sh, so /Documents is the tests' own saves folder.
	/// </summary>
	public static class game
	{
		public static GraphicsContext graphics = new GraphicsContext();
		public static c_lights lights = new c_lights();
		public static Texture2D shadow = new Texture2D(16, 16, false, PixelFormat.Rgba);
		public static long clock = 0;

		static game()
		{
			delete_saves();
			AppMain.ini();
			lights.create(1, 1);
		}

		private static void delete_saves()
		{
			foreach(string file in Directory.GetFiles("/Documents", "*.sav")) { File.Delete(file); }
		}

		/// <summary>
		/// No saves: every c_save of global is read again from an empty folder; difficulty is Normal.
		/// </summary>
		public static void fresh_saves()
		{
			delete_saves();
			foreach(FieldInfo f in typeof(global).GetFields())
			{
				if(f.FieldType == typeof(c_save)) { ((c_save)f.GetValue(null)).read(); }
			}
			global.difficulty = 2;
		}

		public static void pad(GamePadButtons _held, GamePadButtons _down, float _stick)
		{
			global.gamepadData = new GamePadData { Buttons = _held, ButtonsDown = _down, AnalogLeftX = _stick };
			global.touchData = new List<TouchData>();
		}

		// home: one frame as AppMain runs it; true once the home screen has ended

		public static bool frame(step_home _home, GamePadButtons _down)
		{
			pad(_down, _down, 0f);
			clock += 16;
			_home.update(16, clock);
			return _home.render_ui(graphics);
		}

		/// <summary>
		/// Presses a button for one frame, then lets the lists slide for a while.
		/// </summary>
		public static void press(step_home _home, GamePadButtons _button, int _frames = 25)
		{
			frame(_home, _button);
			for(int i = 0; i < _frames; i++) { frame(_home, 0); }
		}

		/// <summary>
		/// A home screen as AppMain starts it, on its top menu.
		/// </summary>
		public static step_home home()
		{
			step_home home = new step_home();
			home.start();
			home.gfx(graphics);
			for(int i = 0; i < 200; i++) { frame(home, 0); }
			return home;
		}

		// race: one frame as AppMain updates and renders it; true once the race has ended

		public static bool frame(step_race _race, GamePadButtons _held, GamePadButtons _down = 0)
		{
			pad(_held, _down, 0f);
			clock += 16;
			_race.update(16, clock, lights);
			_race.draw_shadow(graphics, lights);
			_race.draw_bg(graphics);
			_race.draw(graphics, lights, shadow);
			return _race.draw_ui(graphics);
		}

		public static T field<T>(object _o, string _name)
		{
			return (T)_o.GetType().GetField(_name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).GetValue(_o);
		}

		public static T static_field<T>(System.Type _type, string _name)
		{
			return (T)_type.GetField(_name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}
	}
}
