/*
 * Plays the home screen through the pad and checks the screen's step and what lands in the save
 * files under /Documents. xUnit builds a new instance for each test, so the constructor's
 * fresh_saves gives every test empty saves and Normal difficulty, even though the game's state is
 * static. The helpers read private fields by reflection: the screen's current step, and the second
 * text line of an entry in a named list.
 */
using System;
using System.IO;
using NightRiders;
using Sce.PlayStation.Core.Input;
using sollavel;
using Xunit;

namespace NightRiders.Tests
{
	public class home_tests
	{
		public home_tests()
		{
			game.fresh_saves();
		}

		private static STEP_HOME step(step_home _home)
		{
			return game.field<STEP_HOME>(_home, "current_step");
		}

		private static string second_line(step_home _home, string _list, int _idx)
		{
			return game.field<string>(game.field<c_txt[]>(game.field<c_ui_list>(_home, _list).items[_idx], "lines")[1], "str");
		}

		[Fact]
		public void the_game_starts_and_reaches_the_top_menu()
		{
			// Runs AppMain's own update and render 200 times, the same wait game.home uses, before
			// the step is read.
			for(int i = 0; i < 200; i++)
			{
				AppMain.update();
				AppMain.render();
			}

			Assert.Equal(STEP.HOME, game.static_field<STEP>(typeof(AppMain), "current_step"));
			Assert.Equal(STEP_HOME.TOP, step(game.static_field<step_home>(typeof(AppMain), "my_step_home")));
		}

		[Fact]
		public void a_new_player_is_saved_and_selected()
		{
			step_home home = game.home();
			// Each press is one frame with the button down, then 25 idle frames so the lists
			// finish sliding; Cross, Down, Cross ends on the new-player step.
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);
			Assert.Equal(STEP_HOME.NEW_PLAYER, step(home));

			// OK is locked while the name is empty, again after DEL
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Cross);
			Assert.Equal(STEP_HOME.NEW_PLAYER, step(home));
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Left);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Left);
			game.press(home, GamePadButtons.Cross);
			Assert.Equal(STEP_HOME.NEW_PLAYER, step(home));
			// Every attempt so far left the name empty, so nothing is saved.
			Assert.Equal(0, global.players_save.cnt);

			// A, B, C fill the name and move the selection onto OK
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Right);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Cross);

			Assert.Equal(STEP_HOME.PLAYER, step(home));
			// The players save is written as id, space, name, space; the first player gets id 1.
			Assert.Equal("1 ABC ", File.ReadAllText("/Documents/players.sav"));
			// Reading again from the file checks what was written, not only the value in memory.
			global.global_save.read();
			Assert.Equal(1, global.global_save.get("current_player_id", 0));
		}

		private static void save_two_players()
		{
			// Two players with one beginner course time and one nature track time each; player 1
			// is current and 2 is the last id given.
			global.players_save.set("1", "ABC");
			global.players_save.set("2", "XYZ");
			global.global_save.set("last_player_id", 2);
			global.global_save.set("current_player_id", 1);
			global.course_beginner_save.set("1", 40000);
			global.course_beginner_save.set("2", 41000);
			global.track_nature_save.set("1", 13000);
			global.track_nature_save.set("2", 14000);
		}

		[Fact]
		public void selecting_a_player_saves_it_as_the_current_one()
		{
			save_two_players();
			step_home home = game.home();
			game.press(home, GamePadButtons.Cross);
			for(int i = 0; i < 4; i++) { game.press(home, GamePadButtons.Down); }
			game.press(home, GamePadButtons.Cross);

			global.global_save.read();
			// The saved current_player_id of 2 shows the four Downs landed on the second player.
			Assert.Equal(2, global.global_save.get("current_player_id", 0));
		}

		[Fact]
		public void deleting_the_selected_player_deletes_its_times()
		{
			save_two_players();
			step_home home = game.home();
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);

			// Deleting ABC removes id 1 from the players save and from each time save, while
			// player 2's entries stay.
			Assert.Equal("2 XYZ ", File.ReadAllText("/Documents/players.sav"));
			Assert.Equal("2 41000 ", File.ReadAllText("/Documents/course_beginner.sav"));
			Assert.Equal("2 14000 ", File.ReadAllText("/Documents/track_nature.sav"));

			// XYZ, the one player left with times, selected and deleted: no time is shown any more
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Up);
			game.press(home, GamePadButtons.Cross);
			Assert.Equal("", second_line(home, "course_list", 1));
			Assert.Equal("", second_line(home, "track_list", 1));
		}

		[Fact]
		public void choosing_a_difficulty_saves_it_for_the_races()
		{
			step_home home = game.home();
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);

			// Normal, 2, becomes 1 both in global and in global.sav, stored as key, space, value,
			// space.
			Assert.Equal(1, global.difficulty);
			Assert.Contains("difficulty 1 ", File.ReadAllText("/Documents/global.sav"));
		}

		[Fact]
		public void choosing_no_music_saves_it()
		{
			step_home home = game.home();
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);
			game.press(home, GamePadButtons.Down);
			game.press(home, GamePadButtons.Cross);

			Assert.Contains("music_mode 0 ", File.ReadAllText("/Documents/global.sav"));
		}

		[Fact]
		public void the_website_entry_hands_its_address_to_the_shell()
		{
			step_home home = game.home();
			for(int i = 0; i < 5; i++) { game.press(home, GamePadButtons.Down); }

			// The stub shell prints the address instead of opening a browser, so output is
			// captured, and finally restores the console even if the press throws.
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try { game.press(home, GamePadButtons.Cross); }
			finally { Console.SetOut(console); }

			Assert.Equal("browser: http://studio.example" + Environment.NewLine, output.ToString());
		}
	}
}
