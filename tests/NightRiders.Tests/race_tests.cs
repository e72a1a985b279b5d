/*
 * Drives a step_race one frame at a time through game.frame, holding or pressing pad buttons, and
 * reads its private fields by reflection to check laps, position, notifications and the saves
 * written at the end. The constructor resets the saves and stores player id 1, which is why the
 * track and course saves are read back under key "1". xUnit makes a new instance for each test, so
 * each gets its own race. Each test calls start_course or start_track and then size_change before
 * its first frame.
 */
using NightRiders;
using Sce.PlayStation.Core.Input;
using sollavel;
using Xunit;

namespace NightRiders.Tests
{
	public class race_tests
	{
		private step_race race = new step_race();

		public race_tests()
		{
			game.fresh_saves();
			global.global_save.set("current_player_id", 1);
		}

		/// <summary>
		/// Reads a private field of the race by name, so a renamed field fails at run time rather
		/// than at compile time.
		/// </summary>
		private T field<T>(string _name)
		{
			return game.field<T>(race, _name);
		}

		/// <summary>
		/// Gets the text of a notification that is itself a private field of the race.
		/// </summary>
		private string text(string _notification)
		{
			return game.field<string>(field<c_notification>(_notification), "text");
		}

		/// <summary>
		/// Frames with the pad held until the condition holds; fails after _max_frames.
		/// </summary>
		private void run_until(System.Func<bool> _condition, GamePadButtons _held, int _max_frames)
		{
			// The condition is checked before each frame, so one already true costs no frames.
			for(int i = 0; i < _max_frames; i++)
			{
				if(_condition()) { return; }
				game.frame(race, _held);
			}
			// Checks once more after the last frame, so a condition met on that frame still
			// passes.
			Assert.True(_condition(), "not reached in " + _max_frames + " frames");
		}

		private void press(GamePadButtons _button)
		{
			// One frame with the button given as both arguments, then 25 frames with nothing held,
			// so the next press is seen as a new one.
			game.frame(race, _button, _button);
			for(int i = 0; i < 25; i++) { game.frame(race, 0); }
		}

		[Fact]
		public void a_course_driven_to_its_end_saves_its_total_and_lap_times()
		{
			race.start_course("beginner");
			race.size_change();
			c_ui_list menu = field<c_ui_list>("menu");

			// Triangle is held throughout; the loop stops at the first entry in the course save.
			run_until(() => global.course_beginner_save.cnt > 0, GamePadButtons.Triangle, 5000);
			int nature = global.track_nature_save.get("1", 0);
			int desert = global.track_desert_save.get("1", 0);
			int night = global.track_night_save.get("1", 0);
			Assert.True(nature > 0 && desert > 0 && night > 0);
			// The course stores the sum of the three track times, e.g. 20000 + 21000 + 22000 =
			// 63000.
			Assert.Equal(nature + desert + night, global.course_beginner_save.get("1", 0));

			// the saves on file, as the home screen reads them
			global.course_beginner_save.read();
			Assert.Equal(nature + desert + night, global.course_beginner_save.get("1", 0));

			run_until(() => menu.is_on(), GamePadButtons.Triangle, 1000);
			Assert.Equal("COMPLETED !", text("endrace2_notification"));
			// After a completed course the menu starts on entry 0; after game over it starts on
			// entry 1.
			Assert.Equal(0, menu.current_selection);
		}

		[Fact]
		public void the_timer_running_out_is_game_over_and_opens_the_menu_on_restart()
		{
			race.start_course("beginner");
			race.size_change();
			c_ui_list menu = field<c_ui_list>("menu");

			// No button is held, so the bike never gets far enough before the timer ends.
			run_until(() => menu.is_on(), 0, 5000);
			Assert.Equal("Game Over !", text("gameover_notification"));
			Assert.Equal(1, menu.current_selection);
			// Neither the course save nor the first track's save gets an entry on game over.
			Assert.Equal(0, global.course_beginner_save.cnt);
			Assert.Equal(0, global.track_nature_save.cnt);
		}

		[Fact]
		public void a_track_runs_three_laps_and_saves_its_lap_times()
		{
			race.start_track("nature");
			race.size_change();
			c_ui_list menu = field<c_ui_list>("menu");

			run_until(() => menu.is_on(), GamePadButtons.Triangle, 5000);
			Assert.Equal("FINISH !", text("endrace2_notification"));
			Assert.Equal("3/3", field<string>("lap"));
			Assert.True(global.track_nature_save.get("1", 0) > 0);
			// A single track writes only its own save and leaves the course save empty.
			Assert.Equal(0, global.course_beginner_save.cnt);
		}

		[Fact]
		public void the_menu_resumes_restarts_and_goes_home()
		{
			race.start_course("beginner");
			race.size_change();
			c_ui_list menu = field<c_ui_list>("menu");
			// Brings the bike past z 40 so that a return to the start can be told apart below.
			run_until(() => field<float>("zpos") > 40f, GamePadButtons.Triangle, 1000);

			// the race stands still while the menu is on; Resume goes on with it
			press(GamePadButtons.L);
			float zpos = field<float>("zpos");
			Assert.True(menu.is_on());
			press(GamePadButtons.Triangle);
			Assert.Equal(zpos, field<float>("zpos"));
			// Cross takes the entry the menu opened on, Resume, which turns the menu off.
			press(GamePadButtons.Cross);
			Assert.False(menu.is_on());
			run_until(() => field<float>("zpos") > zpos, GamePadButtons.Triangle, 100);

			// Restart takes the bike back to the start
			press(GamePadButtons.L);
			// One Up moves the selection from Resume to Restart.
			press(GamePadButtons.Up);
			press(GamePadButtons.Cross);
			Assert.True(field<float>("zpos") < 5f);
			Assert.False(menu.is_on());

			// Home ends the race
			press(GamePadButtons.L);
			press(GamePadButtons.Up);
			press(GamePadButtons.Up);
			// game.frame gives true on the frame the race ends, and return_step then says which
			// step follows.
			Assert.True(game.frame(race, GamePadButtons.Cross, GamePadButtons.Cross));
			Assert.Equal(STEP.HOME, race.return_step);
		}
	}
}
