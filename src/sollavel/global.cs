/*** Usings ***/

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using System.Collections.Generic;

/*** c_global ***/

namespace sollavel
{
	/// <summary>
	/// Static state shared by the whole program: preferences, sizes that depend on resolution, the
	/// renderers, input snapshots, save slots and race settings.
	/// </summary>
	public class @global
	{
		/*** Public ***/

		// tag / key

		public static string app_tag = "nightriders";

		// fps or lag

		public static bool is_fps = false;

		// preferences

		public static int internal_size_multiplier = 12;

		public static bool is_ingame_ui = true;

		// fading

		public static float fade_duration = 0.25f;
		/// <summary>
		/// Both values are in seconds, the units c_fade.set_fade takes.
		/// </summary>
		public static float fade_wait = 0.125f;

		// scrolling animation speed

		public static float animation_speed = 4.0f * 64.0f;

		// // // Resolution-dependent parameters
		// (call set_preferences())

		// internal

		public static int internal_width;
		/// <summary>
		/// Set by set_preferences from internal_size_multiplier.
		/// </summary>
		public static int internal_height;

		// UI / fonts

		public static int size_multiplier;

		/// <summary>
		/// These stay zero until set_preferences runs, and size_multiplier must be set before that
		/// call.
		/// </summary>
		public static int bt_size;
		public static int sep_size;

		public static int txt_size;
		/// <summary>
		/// The font size minus 3/16 of it. For example, txt_size 32 gives 32 - 6 = 26.
		/// </summary>
		public static int txt_actual_size; // minus margins

		// // // End of resolution-dependents parameters

		// screen size

		public static int screen_width;
		/// <summary>
		/// Set outside this class. The renderers' matrices and the list layout divide by these
		/// values or scale by them.
		/// </summary>
		public static int screen_height;

		// margin

		public static int margin_w;
		public static int margin_h;

		// renderers

		public static c_renderer_sprite renderer_sprite = new c_renderer_sprite();
		/// <summary>
		/// One shared renderer per kind. gfx must be called on each before its first render.
		/// </summary>
		public static c_renderer_color renderer_color = new c_renderer_color();
		public static c_renderer_road renderer_road = new c_renderer_road();
		public static c_renderer_model renderer_model = new c_renderer_model();
		public static c_renderer_shadow renderer_shadow = new c_renderer_shadow();
		public static c_renderer_txt renderer_txt = new c_renderer_txt();

		// fonts

		public static Font font_1 = null;
		public static Font font_2 = null;

		// touch / input

		public static GamePadData gamepadData;
		/// <summary>
		/// Per-frame input snapshots that c_ui_list reads. This class never assigns them.
		/// </summary>
		public static List<TouchData> touchData;

		// save

		public static c_save global_save = new c_save("global");
		/// <summary>
		/// Each c_save is built from its own name.
		/// </summary>
		public static c_save players_save = new c_save("players");

		// hi-scores

		public static c_save course_beginner_save = new c_save("course_beginner");
		public static c_save course_intermediate_save = new c_save("course_intermediate");
		public static c_save course_advanced_save = new c_save("course_advanced");
		public static c_save course_ultimate_save = new c_save("course_ultimate");

		public static c_save track_nature_save = new c_save("track_nature");
		public static c_save track_desert_save = new c_save("track_desert");
		public static c_save track_night_save = new c_save("track_night");
		public static c_save track_metropole_save = new c_save("track_metropole");
		public static c_save track_sakura_save = new c_save("track_sakura");
		public static c_save track_canyon_save = new c_save("track_canyon");
		public static c_save track_dawn_save = new c_save("track_dawn");
		public static c_save track_dark_save = new c_save("track_dark");
		public static c_save track_beach_save = new c_save("track_beach");
		public static c_save track_light_save = new c_save("track_light");

		// race

		public static int difficulty;

		// lines

		public static int line_cnt = 32;
		public static float road_width = 4.0f;
		/// <summary>
		/// These are separate fields, so changing road_width does not update road_half_width.
		/// </summary>
		public static float road_half_width = 2.0f;
		public static float offroad_width = 0.125f;

		// speed

		public static float accel_z_max = 3.5f;
		public static float accel_z_max_control = 2.0f;

		public static float accel_z_min = 0.6f;

		public static float accel_z_step = 0.005f;

		// // line height

		public static float line_depth = 4.0f;

		// // Stars

		public static bool is_stars = true;

		// cnt

		public static int stars_cnt = 16;

		// // // background themes

		public static int theme_cnt = 11;

		// texture memory

		public static int texture_memory = 0;

		// SFX

		public static c_sfx sfx_collision = new c_sfx();
		public static c_sfx sfx_laptime = new c_sfx();
		public static c_sfx sfx_menu = new c_sfx();
		public static c_sfx sfx_speed = new c_sfx();

		// music

		public static c_music music = new c_music();

		/*** Static methods ***/

		public static void set_preferences()
		{
			// // width and height

			internal_width = 80 * internal_size_multiplier;
			// Gives a 16:9 size. For example, the default multiplier 12 gives 960x540.
			internal_height = 45 * internal_size_multiplier;

			// separators

			sep_size = size_multiplier;

			// button size

			bt_size = 16 * size_multiplier;

			// txt font size

			txt_size = 8 * size_multiplier;
			txt_actual_size = txt_size - ((txt_size*3) / 16);
		}

		// //

		public static c_save get_course(string _id)
		{
			// Compares strings exactly and returns null for an unknown id.
			if(_id == "beginner")
			{
				return course_beginner_save;
			}
			else if(_id == "intermediate")
			{
				return course_intermediate_save;
			}
			else if(_id == "advanced")
			{
				return course_advanced_save;
			}
			else if(_id == "ultimate")
			{
				return course_ultimate_save;
			}

			return null;
		}

		public static c_save get_track(string _id)
		{
			// Compares strings exactly and returns null for an unknown id.
			if(_id == "nature")
			{
				return track_nature_save;
			}
			else if(_id == "desert")
			{
				return track_desert_save;
			}
			else if(_id == "night")
			{
				return track_night_save;
			}
			else if(_id == "metropole")
			{
				return track_metropole_save;
			}
			else if(_id == "sakura")
			{
				return track_sakura_save;
			}
			else if(_id == "canyon")
			{
				return track_canyon_save;
			}
			else if(_id == "dawn")
			{
				return track_dawn_save;
			}
			else if(_id == "dark")
			{
				return track_dark_save;
			}
			else if(_id == "beach")
			{
				return track_beach_save;
			}
			else if(_id == "light")
			{
				return track_light_save;
			}

			return null;
		}
	}
}
