/*
 * Runs the game's home menu as a small state machine over STEP_HOME values. A fading title leads
 * to a top menu, which opens the player, name entry, difficulty, music, course and track lists; a
 * fade-out then hands the chosen race back to the caller. Players, settings and best times are
 * read from and written to the sollavel.global saves, and the list labels are rebuilt from them.
 * Input handlers and fades never switch steps directly: they write next_step, and render_ui
 * applies it after drawing and then runs step_change. render_ui returns true only once the END
 * step has released the resources, after which return_step and return_string hold the choice.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;

namespace NightRiders
{
	/// <summary>
	/// Every list is built once in the constructor except player_list, which update_player
	/// recreates because its length follows the saved player count.
	/// </summary>
	public class step_home
	{
		// steps
		private STEP_HOME current_step;
		/// <summary>
		/// Pending step, where NONE means no change. Input handlers and fade completions write it,
		/// and render_ui consumes and resets it, so a switch takes effect only after the current
		/// frame is drawn.
		/// </summary>
		private STEP_HOME next_step;
		/// <summary>
		/// Race mode set by the course or track handlers (RACE_COURSE or RACE_TRACK). The caller
		/// reads it together with return_string once render_ui reports the end.
		/// </summary>
		public  STEP      return_step;

		/// <summary>
		/// Lower-case identifier of the chosen course or track, such as "beginner" or "nature".
		/// start clears it so a previous choice does not carry over.
		/// </summary>
		public string return_string = "";

		// scene
		public STEP next_activity;

		private sollavel.c_texture title_texture = new sollavel.c_texture();
		/// <summary>
		/// Drives the title's opacity: it fades in from 0, then fades out, and the end of the
		/// fade-out moves START to TOP.
		/// </summary>
		private sollavel.c_fade    title_fade    = new sollavel.c_fade();

		private sollavel.c_gfx_lines  lines         = new sollavel.c_gfx_lines();

		private sollavel.c_ui_list top_list        = new sollavel.c_ui_list();
		private sollavel.c_ui_list player_list     = new sollavel.c_ui_list();
		private sollavel.c_ui_list new_player_list = new sollavel.c_ui_list();
		private sollavel.c_ui_list difficulty_list = new sollavel.c_ui_list();
		private sollavel.c_ui_list music_list      = new sollavel.c_ui_list();
		private sollavel.c_ui_list course_list     = new sollavel.c_ui_list();
		private sollavel.c_ui_list track_list      = new sollavel.c_ui_list();

		/// <summary>
		/// Menu area inside the global screen margins. gfx computes it, and every list's
		/// size_change uses it, including the one inside update_player; these fields stay 0 until
		/// gfx runs.
		/// </summary>
		private int          list_left;
		private int          list_top;
		private int          list_width;
		private int          list_height;

		/// <summary>
		/// Letters typed for a new player name, at most three. Only the first chars_idx entries
		/// count, so DEL just decrements chars_idx and leaves the old letter in place to be
		/// overwritten.
		/// </summary>
		private char[]      chars     = new char[3] { ' ', ' ', ' ' };
		private int         chars_idx;
		/// <summary>
		/// Display text built by update_string, with a trailing underscore while fewer than three
		/// letters are typed.
		/// </summary>
		private string      name;

		/// <summary>
		/// Final fade, started by step_change on entering FADE_OUT; when it ends, update queues
		/// END.
		/// </summary>
		private sollavel.c_fade fade_out = new sollavel.c_fade();

		/// <summary>
		/// Kept in a field because Shell.Execute takes the action by ref.
		/// </summary>
		private Shell.Action web;

		// constructor
		public step_home()
		{
			// groups init
			top_list.create(6, 2, 1);
			// input_top switches on top menu indices 0 to 5. Row 1 of items 0, 1 and 2 is filled
			// later by update_player, update_difficulty and update_music with the current player,
			// difficulty and music.
			top_list.items[0].set_icon("icon_player",     1, 1, true);
			top_list.items[1].set_icon("icon_difficulty", 1, 1, true);
			top_list.items[2].set_icon("icon_music",      1, 1, true);
			top_list.items[3].set_icon("icon_courses",    1, 1, true);
			top_list.items[4].set_icon("icon_tracks",     1, 1, true);
			top_list.items[5].set_icon("icon_web",        1, 1, true);
			top_list.items[0].set(0, "Player",     TXT_TYPE.LABEL, 1, 1);
			top_list.items[1].set(0, "Difficulty", TXT_TYPE.LABEL, 1, 1);
			top_list.items[2].set(0, "Music",      TXT_TYPE.LABEL, 1, 1);
			top_list.items[3].set(0, "Courses",    TXT_TYPE.LABEL, 1, 1);
			top_list.items[3].set(1, "Play here !", TXT_TYPE.HELP,  1, 1);
			top_list.items[4].set(0, "Tracks",     TXT_TYPE.LABEL, 1, 1);
			top_list.items[4].set(1, "Unlocked by progressing in the \"Courses\" section", TXT_TYPE.HELP, 1, 1);
			top_list.items[5].set(0, "© Copyright 2013 studio.example",     TXT_TYPE.LABEL, 1, 1);
			top_list.items[5].set(1, "Visit the official website !", TXT_TYPE.HELP, 1, 1);

			// Index 0 is the back entry; input_difficulty maps indices 1 to 4 to saved difficulty
			// values 0 to 3.
			difficulty_list.create(5, 2, 1);
			difficulty_list.items[0].set_icon("icon_return",       1, 1, true);
			difficulty_list.items[1].set_icon("icon_difficulty_1", 1, 1, true);
			difficulty_list.items[2].set_icon("icon_difficulty_2", 1, 1, true);
			difficulty_list.items[3].set_icon("icon_difficulty_3", 1, 1, true);
			difficulty_list.items[4].set_icon("icon_difficulty_4", 1, 1, true);
			difficulty_list.items[1].set(0, "Very easy", TXT_TYPE.LABEL, 1, 1);
			difficulty_list.items[2].set(0, "Easy",      TXT_TYPE.LABEL, 1, 1);
			difficulty_list.items[3].set(0, "Normal",    TXT_TYPE.LABEL, 1, 1);
			difficulty_list.items[4].set(0, "Hard",      TXT_TYPE.LABEL, 1, 1);

			// Index 0 goes back, index 1 saves music_mode 0, and index 2 saves music_mode 1 with
			// track 0.
			music_list.create(3, 2, 1);
			music_list.items[0].set_icon("icon_return", 1, 1, true);
			music_list.items[1].set_icon("icon_mute",   1, 1, true);
			music_list.items[1].set(0, "None",         TXT_TYPE.LABEL, 1, 1);
			music_list.items[2].set(0, "Ride the Night", TXT_TYPE.LABEL, 1, 1);

			// update_course fills the labels and best-time lines. Indices 1 to 4 must keep the
			// same order as the course names in input_course and update_player.
			course_list.create(5, 2, 1);
			course_list.items[0].set_icon("icon_return",            1, 1, true);
			course_list.items[1].set_icon("course_icon_beginner",   4, 1, false);
			course_list.items[2].set_icon("course_icon_intermediate", 4, 1, false);
			course_list.items[3].set_icon("course_icon_advanced",   4, 1, false);
			course_list.items[4].set_icon("course_icon_ultimate",   4, 1, false);

			// The icons do not follow road_icon numbering. This order must stay aligned with the
			// track names used by input_track and update_player, from index 1 "nature" to index 10
			// "light".
			track_list.create(11, 2, 1);
			track_list.items[0].set_icon("icon_return",     1, 1, true);
			track_list.items[1].set_icon("road_icon_2",     2, 1, false);
			track_list.items[2].set_icon("road_icon_5",     2, 1, false);
			track_list.items[3].set_icon("road_icon_4",     2, 1, false);
			track_list.items[4].set_icon("road_icon_6",     2, 1, false);
			track_list.items[5].set_icon("road_icon_7",     2, 1, false);
			track_list.items[6].set_icon("road_icon_3",     2, 1, false);
			track_list.items[7].set_icon("road_icon_9",     2, 1, false);
			track_list.items[8].set_icon("road_icon_1",     2, 1, false);
			track_list.items[9].set_icon("road_icon_8",     2, 1, false);
			track_list.items[10].set_icon("road_icon_10",   2, 1, false);

			// 30 entries: 0 back, 1 the name display, 2 OK, 3 DEL, and 4 to 29 the letters A to Z.
			new_player_list.create(30, 2, 5);
			new_player_list.items[0].set_icon("icon_return", 1, 1, true);
			new_player_list.items[2].set(0, "OK",     TXT_TYPE.LABEL, 2, 1);
			new_player_list.items[3].set(0, "DEL",    TXT_TYPE.LABEL, 2, 1);
			for (int i = 0; i < 26; i ++)
			{
				// 65 is the character code of 'A', so i = 0 puts "A" at index 4 and i = 25 puts
				// "Z" at index 29. input_new_player reverses this with 65 + (_idx - 4).
				new_player_list.items[i + 4].set(0, System.Convert.ToString(System.Convert.ToChar(65 + i)), TXT_TYPE.LABEL, 2, 1);
			}
		}

		// start
		public void start()
		{
			// init steps
			current_step = STEP_HOME.START;
			// Clearing next_step drops any step left queued from a previous visit.
			next_step    = STEP_HOME.NONE;

			// scene
			title_fade.reset();
			// Starts from full transparency so the fade-in begins invisible.
			title_fade.opacity = 0.0f;
			title_fade.set_fade(FADE.IN, 0.5f, 0.5f);

			// Recreates player_list from the save and refreshes the course and track best times
			// for the current player.
			update_player(true);
			update_difficulty();
			update_music();

			return_string = "";

			lines.reset();
		}

		// on step change
		public bool step_change()
		{
			// Runs once per applied step change, called from render_ui. Returning true tells
			// render_ui's caller that the menu is finished.
			switch(current_step)
			{
			case STEP_HOME.FADE_OUT:
				// Resetting here means every entry into FADE_OUT plays the whole fade from its
				// start.
				fade_out.reset();
				fade_out.set_fade(FADE.IN, 1.0f, 0.0f);
				break;
			case STEP_HOME.END:
				// Resources are freed before returning true, so this instance draws nothing from
				// its lists or title texture afterwards.
				release();
				return true;
			}
			return false;
		}

		// init gfx
		public void gfx(GraphicsContext _graphics)
		{
			list_left   = sollavel.global.margin_w;
			list_top    = sollavel.global.margin_h;
			// Example: screen_width 960 with margin_w 20 gives list_width 960 - 40 = 920.
			list_width  = sollavel.global.screen_width  - sollavel.global.margin_w * 2;
			list_height = sollavel.global.screen_height - sollavel.global.margin_h * 2;

			title_texture.load("home_title", false);

			top_list.size_change(list_left, list_top, list_width, list_height);
			player_list.size_change(list_left, list_top, list_width, list_height);
			new_player_list.size_change(list_left, list_top, list_width, list_height);
			difficulty_list.size_change(list_left, list_top, list_width, list_height);
			music_list.size_change(list_left, list_top, list_width, list_height);
			course_list.size_change(list_left, list_top, list_width, list_height);
			track_list.size_change(list_left, list_top, list_width, list_height);
		}

		// update
		public void update(long _time_difference, long _current_time)
		{
			// Nothing is animated and no input is read while no step is set.
			if(current_step == STEP_HOME.NONE)
			{
				return;
			}

			// bg lines update
			lines.update(_time_difference);

			// title update
			if(title_fade.update(_time_difference) == FADE_STATUS.ENDING)
			{
				// The end of the fade-in chains into the fade-out. The end of the fade-out
				// advances the menu only while still in START, so the title sequence plays once.
				if(title_fade.fade_direction == FADE.IN)
				{
					title_fade.set_fade(FADE.OUT, 0.5f, 1.0f);
				}
				else if(current_step == STEP_HOME.START)
				{
					// Queued rather than assigned, so render_ui still draws this frame in START
					// and switches afterwards.
					next_step = STEP_HOME.TOP;
					top_list.set_step_in();
				}
			}

			// list items update
			top_list.update(_time_difference);
			// Every list is updated each frame regardless of step, so a list told to step in or
			// out keeps being updated after the step has moved on.
			player_list.update(_time_difference);
			new_player_list.update(_time_difference);
			difficulty_list.update(_time_difference);
			music_list.update(_time_difference);
			course_list.update(_time_difference);
			track_list.update(_time_difference);

			// fade out
			if(current_step == STEP_HOME.FADE_OUT)
			{
				// fade_out advances only during FADE_OUT, so it stays idle until step_change has
				// started it.
				if(fade_out.update(_time_difference) == FADE_STATUS.ENDING) 
				{
					next_step = STEP_HOME.END;
				}
			}

			// inputs
			input_key();
			// Keys are checked before touches, and both route by current_step. That still holds
			// the old step, because any change they queue waits for render_ui. Their return values
			// are not used here.
			input_touch(_current_time);
		}

		// render
		public bool render_ui(GraphicsContext _graphics)
		{
			if(current_step == STEP_HOME.NONE)
			{
				return false;
			}

			// title
			// conversion to 16:9
			int title_height = sollavel.global.screen_width * 9 / 16;
			// The title is drawn at 16:9 of the screen width and centred vertically. For a 960 by
			// 544 screen, the height is 960 * 9 / 16 = 540 and title_top is (544 - 540) / 2 = 2.
			int title_top    = (sollavel.global.screen_height - title_height) / 2;

			// bg lines
			if(current_step != STEP_HOME.FADE_OUT)
			{
				// Background lines are hidden during the final fade.
				lines.draw(_graphics);
			}

			// title
			if(current_step == STEP_HOME.START)
			{
				sollavel.global.renderer_sprite.render(_graphics, title_texture.texture, 0, title_top, sollavel.global.screen_width, title_height, title_fade.opacity);
			}

			// groups
			top_list.draw(_graphics);
			player_list.draw(_graphics);
			new_player_list.draw(_graphics);
			difficulty_list.draw(_graphics);
			music_list.draw(_graphics);
			course_list.draw(_graphics);
			track_list.draw(_graphics);

			// update step
			if(next_step != STEP_HOME.NONE)
			{
				// The pending step is applied after all drawing, so each frame renders entirely in
				// one step. step_change's result is passed straight out.
				current_step = next_step;
				next_step    = STEP_HOME.NONE;
				return step_change();
			}

			return false;
		}

		// input key
		private bool input_key()
		{
			int idx;

			// Only the active step's list reads input; steps without a case here, such as START
			// and FADE_OUT, read none.
			switch(current_step)
			{
			case STEP_HOME.TOP:
				idx = top_list.input_key();
				if(idx != -1) { return input_top(idx); }
				break;
			case STEP_HOME.PLAYER:
				// In every sub-menu, Circle acts as back and is checked before the list's own key
				// handling. Back moves call set_step_out_inv on the leaving list and set_step_in
				// on the target.
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.TOP; player_list.set_step_out_inv(); top_list.set_step_in(); return true; }
				// The list returns -1 when nothing was chosen this frame; otherwise the chosen
				// index goes to the step's handler.
				idx = player_list.input_key();
				if(idx != -1) { return input_player(idx); }
				break;
			case STEP_HOME.NEW_PLAYER:
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.PLAYER; new_player_list.set_step_out_inv(); player_list.set_step_in(); return true; }
				idx = new_player_list.input_key();
				if(idx != -1) { return input_new_player(idx); }
				break;
			case STEP_HOME.DIFFICULTY:
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.TOP; difficulty_list.set_step_out_inv(); top_list.set_step_in(); return true; }
				idx = difficulty_list.input_key();
				if(idx != -1) { return input_difficulty(idx); }
				break;
			case STEP_HOME.MUSIC:
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.TOP; music_list.set_step_out_inv(); top_list.set_step_in(); return true; }
				idx = music_list.input_key();
				if(idx != -1) { return input_music(idx); }
				break;
			case STEP_HOME.COURSE:
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.TOP; course_list.set_step_out_inv(); top_list.set_step_in(); return true; }
				idx = course_list.input_key();
				if(idx != -1) { return input_course(idx); }
				break;
			case STEP_HOME.TRACK:
				if((sollavel.global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0) { sollavel.global.sfx_menu.play(); next_step = STEP_HOME.TOP; track_list.set_step_out_inv(); top_list.set_step_in(); return true; }
				idx = track_list.input_key();
				if(idx != -1) { return input_track(idx); }
				break;
			}
			return false;
		}

		// input touch
		private bool input_touch(long _current_time)
		{
			// Same routing as input_key but without the Circle shortcut; on touch, going back
			// comes from each list's index 0 entry instead.
			int idx;

			switch(current_step)
			{
			case STEP_HOME.TOP:
				idx = top_list.input_touch(_current_time);
				if(idx != -1) { return input_top(idx); }
				break;
			case STEP_HOME.PLAYER:
				idx = player_list.input_touch(_current_time);
				if(idx != -1) { return input_player(idx); }
				break;
			case STEP_HOME.NEW_PLAYER:
				idx = new_player_list.input_touch(_current_time);
				if(idx != -1) { return input_new_player(idx); }
				break;
			case STEP_HOME.DIFFICULTY:
				idx = difficulty_list.input_touch(_current_time);
				if(idx != -1) { return input_difficulty(idx); }
				break;
			case STEP_HOME.MUSIC:
				idx = music_list.input_touch(_current_time);
				if(idx != -1) { return input_music(idx); }
				break;
			case STEP_HOME.COURSE:
				idx = course_list.input_touch(_current_time);
				if(idx != -1) { return input_course(idx); }
				break;
			case STEP_HOME.TRACK:
				idx = track_list.input_touch(_current_time);
				if(idx != -1) { return input_track(idx); }
				break;
			}
			return false;
		}

		// input top
		private bool input_top(int _idx)
		{
			// Each handler plays the menu sound and then stores the chosen index as the list's
			// selection, so returning to the list shows the same item highlighted.
			sollavel.global.sfx_menu.play();

			// change list item
			top_list.current_selection = _idx;
			switch(_idx)
			{
			// Moving deeper calls set_step_out on the leaving list and set_step_in_inv on the
			// entering one, mirroring the back moves.
			case 0: next_step = STEP_HOME.PLAYER;     top_list.set_step_out();     player_list.set_step_in_inv();     return true;
			case 1: next_step = STEP_HOME.DIFFICULTY; top_list.set_step_out();     difficulty_list.set_step_in_inv(); return true;
			case 2: next_step = STEP_HOME.MUSIC;      top_list.set_step_out();     music_list.set_step_in_inv();      return true;
			case 3: next_step = STEP_HOME.COURSE;     top_list.set_step_out();     course_list.set_step_in_inv();     return true;
			case 4: next_step = STEP_HOME.TRACK;      top_list.set_step_out();     track_list.set_step_in_inv();      return true;
			// Opens the site through the platform shell's browser action and stays in TOP.
			case 5: web = Shell.Action.BrowserAction("http://studio.example"); Shell.Execute(ref web); return true;
			}

			return false;
		}

		// input player
		private bool input_player(int _idx)
		{
			sollavel.global.sfx_menu.play();

			// change list item
			player_list.current_selection = _idx;
			// Player list layout: 0 back, 1 new player, 2 delete the current player, and 3 onwards
			// the saved players in players_save key order.
			if(_idx == 0) { next_step = STEP_HOME.TOP;        player_list.set_step_out_inv();     top_list.set_step_in();     return true; }

			// new player
			if(_idx == 1) { next_step = STEP_HOME.NEW_PLAYER; player_list.set_step_out(); new_player_list.set_step_in_inv();  name = ""; chars[0] = ' '; chars[1] = ' '; chars[2] = ' '; chars_idx = 0; update_string(); return true; }

			// delete player
			if(_idx == 2)
			{
				// Removes the current player's entry from the player save and from every course
				// and track time save, writing each save right after its delete.
				int player_id_del = sollavel.global.global_save.get("current_player_id", 0);
				sollavel.global.players_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.players_save.write();
				sollavel.global.course_beginner_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.course_beginner_save.write();
				sollavel.global.course_intermediate_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.course_intermediate_save.write();
				sollavel.global.course_advanced_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.course_advanced_save.write();
				sollavel.global.course_ultimate_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.course_ultimate_save.write();
				sollavel.global.track_nature_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_nature_save.write();
				sollavel.global.track_desert_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_desert_save.write();
				sollavel.global.track_night_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_night_save.write();
				sollavel.global.track_metropole_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_metropole_save.write();
				sollavel.global.track_sakura_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_sakura_save.write();
				sollavel.global.track_canyon_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_canyon_save.write();
				sollavel.global.track_dawn_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_dawn_save.write();
				sollavel.global.track_dark_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_dark_save.write();
				sollavel.global.track_beach_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_beach_save.write();
				sollavel.global.track_light_save.delete(System.Convert.ToString(player_id_del));
				sollavel.global.track_light_save.write();

				// true recreates player_list because the player count has changed.
				update_player(true);
				return true;
			}

			// select player
			int player_idx = _idx - 3;
			// Example: with keys "1", "4" and "5", index 4 gives player_idx 1 and player id 4.
			int player_id = System.Convert.ToInt32(sollavel.global.players_save.keys[player_idx]);
			sollavel.global.global_save.set("current_player_id", player_id);
			sollavel.global.global_save.write();

			// false keeps the existing items and only moves the Selected marks, the top menu's
			// player line and the best times.
			update_player(false);
			return true;
		}

		// input new player
		private bool input_new_player(int _idx)
		{
			sollavel.global.sfx_menu.play();

			new_player_list.current_selection = _idx;

			// cancel
			if(_idx == 0) { next_step = STEP_HOME.PLAYER; new_player_list.set_step_out_inv(); player_list.set_step_in(); return true; }

			// name
			if(_idx == 1) { return false; }

			// ok
			if(_idx == 2)
			{
				// Ids come from a counter in global_save that only grows. With last_player_id 4,
				// the new player gets id 5 and becomes current, so ids of deleted players are not
				// handed out again.
				int last_player_id = sollavel.global.global_save.get("last_player_id", 0);
				last_player_id ++;
				sollavel.global.global_save.set("last_player_id", last_player_id);
				sollavel.global.global_save.set("current_player_id", last_player_id);

				string final_name = "";
				// Only the chars_idx typed letters form the name. update_string locks OK while
				// chars_idx is 0.
				for(int i = 0; i < chars_idx; i ++)
				{
					final_name += System.Convert.ToString(chars[i]);
				}

				sollavel.global.players_save.set(System.Convert.ToString(last_player_id), final_name);

				// Both saves are written only after both values are set.
				sollavel.global.global_save.write();
				sollavel.global.players_save.write();

				// Recreated so the new player appears and carries the Selected mark.
				update_player(true);

				next_step = STEP_HOME.PLAYER;
				new_player_list.set_step_out_inv();
				player_list.set_step_in();
				return true;
			}

			// delete
			if(_idx == 3)
			{
				// DEL only lowers the count; update_string then redraws the shorter name.
				if(chars_idx > 0) { chars_idx --; update_string(); }
				return true;
			}

			// add char
			if(chars_idx < 3)
			{
				// Letters are added only while fewer than three are typed. The third letter makes
				// update_string lock the letter keys and move the selection to OK.
				if(_idx >= 4 && _idx < 30) 
				{
					// Example: index 6 gives 65 + 2, the letter 'C'.
					chars[chars_idx] = System.Convert.ToChar(65 + (_idx - 4));
				}
				chars_idx ++;
				update_string();
			}
			return false;
		}

		// input difficulty
		private bool input_difficulty(int _idx)
		{
			sollavel.global.sfx_menu.play();

			difficulty_list.current_selection = _idx;
			if(_idx == 0) { next_step = STEP_HOME.TOP; difficulty_list.set_step_out_inv(); top_list.set_step_in(); return true; }
			else if(_idx >= 1 && _idx <= 4)
			{
				// Example: "Easy" at index 2 saves difficulty 1.
				int difficulty_id = _idx - 1;
				sollavel.global.global_save.set("difficulty", difficulty_id);
				sollavel.global.global_save.write();

				// Refreshes the labels and copies the saved value into sollavel.global.difficulty.
				update_difficulty();
				return true;
			}
			return false;
		}

		// input music
		private bool input_music(int _idx)
		{
			sollavel.global.sfx_menu.play();

			music_list.current_selection = _idx;
			if(_idx == 0) { next_step = STEP_HOME.TOP; music_list.set_step_out_inv(); top_list.set_step_in(); return true; }
			else if(_idx == 1)
			{
				sollavel.global.global_save.set("music_mode", 0);
				sollavel.global.global_save.write();
				update_music();
				return true;
			}
			else if(_idx == 2)
			{
				// Choosing this entry also resets music_current_track to 0, the only track this
				// menu lists.
				sollavel.global.global_save.set("music_mode", 1);
				sollavel.global.global_save.set("music_current_track", 0);
				sollavel.global.global_save.write();
				update_music();
				return true;
			}
			return false;
		}

		// input course
		private bool input_course(int _idx)
		{
			sollavel.global.sfx_menu.play();

			course_list.current_selection = _idx;
			// A course choice sets return_string and return_step and queues FADE_OUT. Control
			// leaves this menu only after that fade ends and the END step makes render_ui return
			// true.
			if(_idx == 0) { next_step = STEP_HOME.TOP; course_list.set_step_out_inv(); top_list.set_step_in(); return true; }
			else if(_idx == 1) { return_string = "beginner";     return_step = STEP.RACE_COURSE; course_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			else if(_idx == 2) { return_string = "intermediate"; return_step = STEP.RACE_COURSE; course_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			else if(_idx == 3) { return_string = "advanced";     return_step = STEP.RACE_COURSE; course_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			else if(_idx == 4) { return_string = "ultimate";     return_step = STEP.RACE_COURSE; course_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			return false;
		}

		// input track
		private bool input_track(int _idx)
		{
			sollavel.global.sfx_menu.play();

			track_list.current_selection = _idx;
			if(_idx ==  0) { next_step = STEP_HOME.TOP; track_list.set_step_out_inv(); top_list.set_step_in(); return true; }
			// Track choices work like courses but with RACE_TRACK. The strings match the ids
			// passed to update_track, so a track's index here and there must agree.
			if(_idx ==  1) { return_string = "nature";     return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  2) { return_string = "desert";     return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  3) { return_string = "night";      return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  4) { return_string = "metropole";  return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  5) { return_string = "sakura";     return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  6) { return_string = "canyon";     return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  7) { return_string = "dawn";       return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  8) { return_string = "dark";       return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx ==  9) { return_string = "beach";      return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			if(_idx == 10) { return_string = "light";      return_step = STEP.RACE_TRACK; track_list.set_step_out(); next_step = STEP_HOME.FADE_OUT; return true; }
			return false;
		}

		// update string
		private void update_string()
		{
			// Example: chars 'A', 'B' with chars_idx 2 give "AB_". With all three typed, the
			// underscore cursor is dropped, giving for instance "ABC".
			name = "";
			for(int i = 0; i < chars_idx; i ++)
			{
				name += System.Convert.ToString(chars[i]);
			}

			if(chars_idx < 3) { name += '_'; }

			// Row 0 of item 1 is the name display, which input_new_player ignores as a choice.
			new_player_list.items[1].set(0, name,        TXT_TYPE.HELP,  2, 1);

			// OK and DEL are locked while nothing is typed.
			if(chars_idx == 0) { new_player_list.items[2].is_locked = true; new_player_list.items[3].is_locked = true; }
			else               { new_player_list.items[2].is_locked = false; new_player_list.items[3].is_locked = false; }

			// With three letters typed, scrolling is reset, the selection moves to OK (index 2)
			// and every letter key is locked. Below three, the letters are unlocked again.
			if(chars_idx == 3)
			{
				new_player_list.trans_y = 0.0f;
				new_player_list.old_trans_y = 0.0f;
				new_player_list.current_selection = 2;
				for(int i = 0; i < 26; i ++) { new_player_list.items[i + 4].is_locked = true; }
			}
			else
			{
				for(int i = 0; i < 26; i ++) { new_player_list.items[i + 4].is_locked = false; }
			}
		}

		// update player
		private void update_player(bool _is_need_create)
		{
			// get player count
			int count = sollavel.global.players_save.cnt;

			// get current player id
			int current_player = sollavel.global.global_save.get("current_player_id", 0);

			// need create
			if(_is_need_create)
			{
				// Three fixed items plus one per saved player; for example, two players give five
				// items.
				player_list.create(3 + count, 2, 1);

				player_list.items[0].set_icon("icon_return",        1, 1, true);
				player_list.items[1].set_icon("icon_new_player",    1, 1, true);
				player_list.items[2].set_icon("icon_delete_player", 1, 1, true);

				player_list.items[1].set(0, "New player",            TXT_TYPE.LABEL, 1, 1);
				player_list.items[2].set(0, "Delete selected player", TXT_TYPE.LABEL, 1, 1);
			}

			// Placeholder for the top menu's player line, replaced below only when a saved player
			// matches current_player_id.
			top_list.items[0].set(1, "?", TXT_TYPE.HELP, 1, 1);

			for(int i = 0; i < count; i ++)
			{
				// Player ids are stored as string keys; each is parsed so it can be compared with
				// current_player_id.
				int player_id = System.Convert.ToInt32(sollavel.global.players_save.keys[i]);

				if(_is_need_create)
				{
					player_list.items[i + 3].set(0, sollavel.global.players_save.get(System.Convert.ToString(player_id), ""), TXT_TYPE.LABEL, 1, 1);
				}

				if(player_id == current_player) 
				{
					player_list.items[i + 3].set(1, "Selected", TXT_TYPE.HELP,  1, 1);
					top_list.items[0].set(1, sollavel.global.players_save.get(System.Convert.ToString(player_id), ""), TXT_TYPE.HELP, 1, 1);
				}
				else
				{
					player_list.items[i + 3].set(1, "",        TXT_TYPE.HELP,  1, 1);
				}
			}

			// Best times depend on the current player, so courses and tracks are refreshed on
			// every player update.
			update_course(1, "Beginner",     "beginner");
			update_course(2, "Intermediate", "intermediate");
			update_course(3, "Advanced",     "advanced");
			update_course(4, "Ultimate",     "ultimate");

			update_track(1,  "Nature",       "nature");
			update_track(2,  "Desert",       "desert");
			update_track(3,  "Night",        "night");
			update_track(4,  "Metropole",    "metropole");
			update_track(5,  "Sakura",       "sakura");
			update_track(6,  "Canyon",       "canyon");
			update_track(7,  "Dawn",         "dawn");
			update_track(8,  "Dark",         "dark");
			update_track(9,  "Beach",        "beach");
			update_track(10, "Light",        "light");

			// The recreated list gets the layout again; this uses the values gfx stored.
			if(_is_need_create) { player_list.size_change(list_left, list_top, list_width, list_height); }
		}

		// update difficulty
		private void update_difficulty()
		{
			// get save difficulty
			int difficulty = sollavel.global.global_save.get("difficulty", 2);
			// Copied to the global so the rest of the game sees the choice. The default of 2 is
			// "Normal".
			sollavel.global.difficulty = difficulty;

				 // One of items 1 to 4 gets "Selected" and the top menu's difficulty line mirrors
				 // it. A saved value outside 0 to 3 changes no label.
				 if(difficulty == 0) { difficulty_list.items[1].set(1, "Selected", TXT_TYPE.HELP, 1, 1); difficulty_list.items[2].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[3].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[4].set(1, "" , TXT_TYPE.HELP, 1, 1); top_list.items[1].set(1, "Very easy", TXT_TYPE.HELP, 1, 1); }
			else if(difficulty == 1) { difficulty_list.items[1].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[2].set(1, "Selected", TXT_TYPE.HELP, 1, 1); difficulty_list.items[3].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[4].set(1, "" , TXT_TYPE.HELP, 1, 1); top_list.items[1].set(1, "Easy",      TXT_TYPE.HELP, 1, 1); }
			else if(difficulty == 2) { difficulty_list.items[1].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[2].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[3].set(1, "Selected", TXT_TYPE.HELP, 1, 1); difficulty_list.items[4].set(1, "" , TXT_TYPE.HELP, 1, 1); top_list.items[1].set(1, "Normal",    TXT_TYPE.HELP, 1, 1); }
			else if(difficulty == 3) { difficulty_list.items[1].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[2].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[3].set(1, "" , TXT_TYPE.HELP, 1, 1); difficulty_list.items[4].set(1, "Selected", TXT_TYPE.HELP, 1, 1); top_list.items[1].set(1, "Hard",      TXT_TYPE.HELP, 1, 1); }
		}

		// update music
		private void update_music()
		{
			// get save music
			int music_mode     = sollavel.global.global_save.get("music_mode", 1);
			// Defaults to music_mode 1 with track 0, so a fresh save shows "Ride the Night" as
			// selected.
			int music_track    = sollavel.global.global_save.get("music_current_track", 0);

			if(music_mode == 0) { music_list.items[1].set(1, "Selected",       TXT_TYPE.HELP,  1, 1); music_list.items[2].set(1, "",           TXT_TYPE.HELP,  1, 1); top_list.items[2].set(1, "None",         TXT_TYPE.HELP, 1, 1); }
			else
			{
				music_list.items[1].set(1, "",              TXT_TYPE.HELP,  1, 1);
				// Only track 0 has a list entry, so only it sets "Selected" and the top menu
				// label.
				if(music_track == 0) { music_list.items[2].set(1, "Selected",   TXT_TYPE.HELP,  1, 1); top_list.items[2].set(1, "Ride the Night", TXT_TYPE.HELP, 1, 1); }
			}
		}


		// update course
		private void update_course(int _idx, string _name, string _id)
		{
			// Row 0 is the course name; row 1 becomes the best-time line.
			course_list.items[_idx].set(0, _name, TXT_TYPE.LABEL, 1, 1);

			int player_id = sollavel.global.global_save.get("current_player_id", 0);
			// Times are milliseconds keyed by player id; 0 means the current player has no time
			// for this course.
			int player_time = sollavel.global.get_course(_id).get(System.Convert.ToString(player_id), 0);
			// A negative result is treated as no recorded times and leaves row 1 blank.
			int min_idx = sollavel.global.get_course(_id).get_min_idx();

			if(min_idx < 0) { course_list.items[_idx].set(1, "", TXT_TYPE.HELP, 1, 1); return; }

			int min_time      = System.Convert.ToInt32(sollavel.global.get_course(_id).values[min_idx]);
			int min_player_id = System.Convert.ToInt32(sollavel.global.get_course(_id).keys[min_idx]);
			// The record holder's name, or "?" when their id is no longer in players_save.
			string min_player = sollavel.global.players_save.get(System.Convert.ToString(min_player_id), "?");

			// When the current player holds the record, or has no time, only the best time is
			// shown. Otherwise their gap to it is appended.
			if(min_player_id == player_id)
			{
				course_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\"", TXT_TYPE.HELP, 1, 1);
			}
			else if(player_time > 0)
			{
				// Example: best 83460 and own time 85210 show "name : 83.5\" (- 1.75\")", since
				// (85210 - 83460) / 1000 = 1.75 at two decimals and 83.46 at one decimal is 83.5.
				course_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\" (- " + string.Format ("{0:F2}", (player_time - min_time) / 1000.0f) + "\")", TXT_TYPE.HELP, 1, 1);
			}
			else
			{
				course_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\"", TXT_TYPE.HELP, 1, 1);
			}
		}

		// update track
		private void update_track(int _idx, string _name, string _id)
		{
			// Same label and best-time logic as update_course, plus locking.
			track_list.items[_idx].set(0, _name, TXT_TYPE.LABEL, 1, 1);

			int player_id = sollavel.global.global_save.get("current_player_id", 0);
			int player_time = sollavel.global.get_track(_id).get(System.Convert.ToString(player_id), 0);
			int min_idx = sollavel.global.get_track(_id).get_min_idx();
			if(min_idx >= 0)
			{
				int min_time      = System.Convert.ToInt32(sollavel.global.get_track(_id).values[min_idx]);
				int min_player_id = System.Convert.ToInt32(sollavel.global.get_track(_id).keys[min_idx]);
				string min_player = sollavel.global.players_save.get(System.Convert.ToString(min_player_id), "?");

				if(min_player_id == player_id)
				{
					track_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\"", TXT_TYPE.HELP, 1, 1);
				}
				else if(player_time > 0)
				{
					track_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\" (- " + string.Format ("{0:F2}", (player_time - min_time) / 1000.0f) + "\")", TXT_TYPE.HELP, 1, 1);
				}
				else
				{
					track_list.items[_idx].set(1, min_player + " : " + string.Format ("{0:F1}", min_time / 1000.0f) + "\"", TXT_TYPE.HELP, 1, 1);
				}
			}
			else { track_list.items[_idx].set(1, "", TXT_TYPE.HELP, 1, 1); }

			// A track stays locked until the current player has a stored time for it; course items
			// are not locked anywhere here.
			if(player_time == 0) { track_list.items[_idx].is_locked = true;  }
			else                 { track_list.items[_idx].is_locked = false; }
		}

		// release
		public void release()
		{
			// Called by step_change on END; frees the background lines, the title texture and
			// every list.
			lines.release();
			title_texture.release();

			top_list.release();
			player_list.release();
			new_player_list.release();
			difficulty_list.release();
			music_list.release();
			course_list.release();
			track_list.release();
		}
	}
}
