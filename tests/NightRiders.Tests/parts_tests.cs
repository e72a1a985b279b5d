/*
 * Runs four groups of xUnit checks on separate game parts: keyed animation lookup, skinning of
 * normals under a joint rotation, the score save file and the bike hit test. The constructor runs
 * before each test and resets the saves through game.fresh_saves, so a test that writes
 * track_dawn.sav starts from an empty store.
 */
using System.Collections.Generic;
using System.IO;
using sollavel;
using Xunit;

namespace NightRiders.Tests
{
	public class parts_tests
	{
		public parts_tests()
		{
			game.fresh_saves();
		}

		[Fact]
		public void an_animation_interpolates_between_its_keys()
		{
			c_mesh_anis anis = new c_mesh_anis();
			anis.on_create(1);
			anis.load("bike");
			c_mesh_ani ani = anis.get_from_idx(1);

			// At time 16 the value lies between keys, so it is compared to three decimals; at 61
			// an exact -30 is expected.
			Assert.Equal(15f, ani.get(1, 6, 16f, 99f), 3);
			Assert.Equal(-30f, ani.get(1, 6, 61f, 99f));
			// held before the first key
			Assert.Equal(30f, ani.get(1, 6, 0.5f, 99f));
			// the default where the channel or the joint has no key
			Assert.Equal(99f, ani.get(1, 5, 16f, 99f));
			Assert.Equal(99f, ani.get(2, 6, 16f, 99f));
		}

		[Fact]
		public void a_skinned_mesh_turns_its_normals_without_moving_them()
		{
			c_mesh_skinned biker = new c_mesh_skinned();
			biker.on_create("biker", 1, 1);
			biker.load();
			// the lean's first key, 30 degrees, about a pivot at the rider's feet
			game.field<List<c_mesh_joint>>(biker, "joints")[0].wy = 0.3f;
			biker.update(16, 0f, 0f, 0f, 0f, 0f, 0f, 1, 1f, 1f);

			// Only the first normal is checked: it must come out as the unit z vector, with no
			// offset from the pivot added to it.
			float[] normals = game.field<float[]>(biker, "skinned_normal_arr");
			Assert.Equal(0f, normals[0], 3);
			Assert.Equal(0f, normals[1], 3);
			Assert.Equal(1f, normals[2], 3);
		}

		[Fact]
		public void a_save_keeps_its_pairs_and_finds_the_best_time()
		{
			c_save save = global.track_dawn_save;
			save.set("1", 15000);
			save.set("2", 14000);
			save.set("3", 14000);
			// Setting "1" again replaces 15000 in place, so the file below keeps the order 1, 2.
			save.set("1", 13000);
			save.delete("3");
			save.write();
			// Each key and value is followed by one space, including the last.
			Assert.Equal("1 13000 2 14000 ", File.ReadAllText("/Documents/track_dawn.sav"));

			save.read();
			Assert.Equal(2, save.cnt);
			// Index 0 is key "1", whose 13000 is lower than the 14000 of "2".
			Assert.Equal(0, save.get_min_idx());
			Assert.Equal(14000, save.get("2", 0));
			// A deleted or absent key gives back the default passed in, here 0.
			Assert.Equal(0, save.get("3", 0));

			// a pair cut short is dropped
			File.WriteAllText("/Documents/track_dawn.sav", "1 13000 2 14");
			save.read();
			// read replaces what was held, so the count is 1 and not 2 plus 1.
			Assert.Equal(1, save.cnt);
		}

		[Fact]
		public void a_rival_is_hit_only_just_ahead_in_the_same_lane()
		{
			c_bikes bikes = new c_bikes();

			// With the other arguments fixed, a gap of 0.5 between the first and fourth arguments
			// is a hit, while 0.8 and -0.1 are not.
			Assert.True(bikes.is_bike_collision(-2f, 0f, 0f, -2.5f, 0.2f, 0f));
			Assert.False(bikes.is_bike_collision(-2f, 0f, 0f, -2.8f, 0.2f, 0f));
			Assert.False(bikes.is_bike_collision(-2f, 0f, 0f, -1.9f, 0f, 0f));
			// the rider's lean reaches into the next lane
			Assert.False(bikes.is_bike_collision(-2f, 0f, 0f, -2.5f, 0.333f, 0f));
			// Only the third argument changes, 0 to 45, and the same positions become a hit.
			Assert.True(bikes.is_bike_collision(-2f, 0f, 45f, -2.5f, 0.333f, 0f));
		}
	}
}
