/*
 * Checks the road against its model: how the road's two theme types and its opacity change as the
 * position crosses into a new theme, where the drawn strip's vertices land against the model's
 * projected edges, and how a course lays out its tracks. The constructor resets the saves and
 * calls road.create before each test, and every test loads a track or course into the model before
 * using it.
 */
using sollavel;
using Xunit;

namespace NightRiders.Tests
{
	public class road_tests
	{
		private c_road_model model = new c_road_model();
		private c_road road = new c_road();

		public road_tests()
		{
			game.fresh_saves();
			road.create();
		}

		[Fact]
		public void a_new_theme_fades_in_over_the_last_one()
		{
			model.load_track("nature");
			// At position 0 the lower layer is type 0 and the upper one type 11.
			road.update(16, 0f, 0f, model);
			Assert.Equal(0, road.current_type_1);
			Assert.Equal(11, road.current_type_2);

			// Past the new theme's start, the old upper type 11 moves down and the new type 2
			// fades in over it from near zero opacity.
			road.update(16, 61f, 0f, model);
			Assert.Equal(11, road.current_type_1);
			Assert.Equal(2, road.current_type_2);
			Assert.True(road.opacity.opacity < 0.1f);
			// 70 more updates of 16 each bring the fade to full while type_1 stays 11.
			for(int i = 0; i < 70; i++) { road.update(16, 61f, 0f, model); }
			Assert.Equal(1f, road.opacity.opacity);
			Assert.Equal(11, road.current_type_1);

			// as the race's restart leaves it
			road.current_type_1 = 0;
			road.current_type_2 = 0;
			// With both types zeroed, the update only sets the new upper type and leaves type_1 at
			// 0.
			road.update(16, 61f, 0f, model);
			Assert.Equal(0, road.current_type_1);
			Assert.Equal(2, road.current_type_2);
		}

		[Fact]
		public void the_strip_follows_the_bends_and_hills_ahead()
		{
			model.load_track("nature");
			road.on_size_change(model);
			model.update(120f);
			c_camera camera = new c_camera();
			camera.set_view(0f, 0.75f, 0f, 0f, 0.74f, -1f, 0f, 1f, 0f);

			road.draw(game.graphics, 0f, 0f, 0f, 0f, camera, game.lights, 0, model, model.get_theme(120f), game.shadow);

			// Each row of the strip takes six vertices of three floats each, so row i starts at (i
			// * 6) * 3.
			float[] v = global.renderer_road.skinned_quad_vertex;
			int n = global.line_cnt;
			Assert.NotEqual(0f, model.onscreen_xs[n - 1]);
			Assert.NotEqual(0f, model.onscreen_ys[n - 1]);
			for(int i = 0; i < n; i++)
			{
				// corner 0: right, near edge (line n - i - 1); corner 2: left, far edge (line n - i)
				int near = n - i - 1;
				// For i = 0 the far line n would pass the last line, so it is held at n - 1 and
				// both edges of that row use line n - 1.
				int far = (n - i > n - 1) ? n - 1 : n - i;
				Assert.Equal(0.5f + model.onscreen_xs[near], v[(i * 6) * 3]);
				Assert.Equal(model.onscreen_ys[near], v[(i * 6) * 3 + 1]);
				Assert.Equal(-0.5f + model.onscreen_xs[far], v[(i * 6 + 2) * 3]);
				Assert.Equal(model.onscreen_ys[far], v[(i * 6 + 2) * 3 + 1]);
			}
			// the depth stays: the far edge of the strip, then the near edge of its last row
			Assert.Equal(-0.5f, v[(1) * 3 + 2]);
			// The first value is vertex 1 of row 0; the second is vertex 0 of the last row.
			Assert.Equal(-0.00078125f, v[((n - 1) * 6) * 3 + 2]);
		}

		[Fact]
		public void a_course_lays_its_tracks_between_the_start_and_the_finish()
		{
			global.difficulty = 2;
			model.load_course("beginner");

			// The three tracks sit between a prerace and a postrace part, in the course file's
			// order.
			Assert.Equal(new[] { "prerace", "nature", "desert", "night", "postrace" }, model.ts.ConvertAll(t => t.id).ToArray());
			// the file's timer with Normal's bonus
			Assert.Equal(20500, model.ts[1].timer);
			// Just before the first track's start the theme is still prerace; at the start it
			// switches.
			Assert.Equal("prerace", model.get_theme(model.ts[1].start - 0.01f).id);
			Assert.Equal("nature", model.get_theme(model.ts[1].start).id);
			Assert.Equal("0/3", model.get_lap(0f));
			Assert.Equal("2/3", model.get_lap(model.ts[2].start));
			// 120 before the end the lap counter reads 3/3 while the theme is already postrace.
			Assert.Equal("3/3", model.get_lap(model.length - 120f));
			Assert.Equal("postrace", model.get_theme(model.length - 120f).id);
		}
	}
}
