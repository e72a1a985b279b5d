/*
 * Simulates and renders a group of rival bikes moving along a road. on_create fills parallel
 * per-bike arrays (road distance, sideways offset, colour, speed, wheel angle, visibility) and
 * gives each bike its own pose sets for the rider, back wheel and front wheel. Each frame, update
 * advances speeds and positions and decides which bikes fall in the window ahead of _zpos. For
 * those bikes it writes root positions into the pose sets through the shared meshes and tests them
 * against the player. check_enemies_collisions reads those root positions, so update must run
 * first in the frame; draw and draw_shadow render only bikes that update marked visible.
 */
using Sce.PlayStation.Core.Graphics;

namespace sollavel
{
  public class c_bikes
  {

    /// <summary>
    /// Number of bikes, taken from the road in on_create; every per-bike array below has this
    /// length and is indexed by the same bike number.
    /// </summary>
    int cnt;
    c_functions functions = new c_functions();

    /// <summary>
    /// Per-bike wheel spin angle in degrees, written into the wheel joints' rx on each visible
    /// update.
    /// </summary>
    float[] wheel_bikes;
    /// <summary>
    /// Distance of each bike along the road, wrapped back to 0 once it passes the road length.
    /// </summary>
    float[] zs;
    float[] xs;
    /// <summary>
    /// Per-bike colour number; draw uses it to pick textures and update divides the top speed by
    /// it, so higher values give slower bikes.
    /// </summary>
    int[] color_idxs;
    /// <summary>
    /// Per-bike current speed, kept between global.accel_z_min and the bike's own maximum.
    /// </summary>
    float[] current_accel_z;
    /// <summary>
    /// Set by update; only bikes marked true are tested against each other and drawn.
    /// </summary>
    bool[] is_visibles;

    /// <summary>
    /// Pose sets filled by update through the shared meshes, one per bike, so one mesh object can
    /// place every bike.
    /// </summary>
    c_mesh_poses[] poses_rival;
    c_mesh_poses[] poses_wheel_back;
    c_mesh_poses[] poses_wheel_front;

    public void on_create(c_road_model _road)
    {
      this.cnt = _road.bike_cnt;
      this.is_visibles = new bool[this.cnt];
      this.zs = new float[this.cnt];
      this.xs = new float[this.cnt];
      this.current_accel_z = new float[this.cnt];
      this.poses_rival = new c_mesh_poses[this.cnt];
      this.poses_wheel_back = new c_mesh_poses[this.cnt];
      this.poses_wheel_front = new c_mesh_poses[this.cnt];
      this.wheel_bikes = new float[this.cnt];
      this.color_idxs = new int[this.cnt];
      for (int i = 0; i < this.cnt; i++)
      {
        this.zs[i] = this.functions.get_random(0, (int)_road.length);
        // Centres bikes on the middle five sixths of the road: with a road_width of 12 this is
        // get_random(0, 10) shifted by -5.
        this.xs[i] = this.functions.get_random(0, (int)(global.road_width * 5 / 6)) - global.road_width * 5 / 6 / 2;
        this.color_idxs[i] = this.functions.get_random(1, 5);
        this.current_accel_z[i] = 0;
        this.is_visibles[i] = false;
        this.poses_rival[i] = new c_mesh_poses();
        this.poses_rival[i].on_create(1);
        this.poses_wheel_back[i] = new c_mesh_poses();
        this.poses_wheel_back[i].on_create(2);
        this.poses_wheel_front[i] = new c_mesh_poses();
        this.poses_wheel_front[i].on_create(2);
        this.wheel_bikes[i] = 0;
      }
    }

    public bool update(
      long _time_difference,
      c_road_model _road,
      float _zpos,
      float _p1_z,
      float _p1_x,
      float _p1_a,
      c_mesh_notskinned _mesh_rival,
      c_mesh_notskinned _mesh_wheel_back,
      c_mesh_notskinned _mesh_wheel_front
      )
    {
      bool is_collision = false;
      for (int i = 0; i < this.cnt; i++)
      {
        //bike update
        float max_accel_z = global.accel_z_min + (global.accel_z_max - global.accel_z_min) * 0.85f / this.color_idxs[i];
        // The /2 and *2 cancel, so speed rises by accel_z_step for every 16.6666 units of
        // _time_difference; a frame with twice that difference adds two steps.
        this.current_accel_z[i] += (global.accel_z_step / 2) * (_time_difference) / 16.6666f * 2;
        if (this.current_accel_z[i] > max_accel_z)
        {
          this.current_accel_z[i] = max_accel_z;
        }
        // This lower clamp also undoes the zero set after a collision, so a blocked bike restarts
        // from accel_z_min on its next update.
        if (this.current_accel_z[i] < global.accel_z_min)
        {
          this.current_accel_z[i] = global.accel_z_min;
        }
        // At a speed equal to accel_z_max the bike moves 0.5 units per 16.6666 time units; at half
        // of it, 0.25.
        this.zs[i] += this.current_accel_z[i] / global.accel_z_max * 0.5f * _time_difference / 16.6666f;
        if (this.zs[i] > _road.length)
        {
          this.zs[i] = 0;
        }
        // The wheel turns up to 32 degrees per 16.6666 time units, in proportion to speed over
        // accel_z_max.
        this.wheel_bikes[i] += (this.current_accel_z[i] / global.accel_z_max) * 32f * _time_difference / 16.6666f;
        if (this.wheel_bikes[i] > 0)
        {
          // Subtracting 360 in a loop keeps the angle at or below 360 even after a long frame
          // covering several turns.
          while (this.wheel_bikes[i] > 360)
          {
            this.wheel_bikes[i] -= 360;
          }
        }
        // Bikes behind _zpos or more than line_cnt * 2 units ahead are hidden. They skip pose
        // updates and player tests, and their stale poses are not drawn because draw checks
        // is_visibles.
        if (this.zs[i] < _zpos || this.zs[i] > _zpos + global.line_cnt * 4 / 2)
        {
          this.is_visibles[i] = false;
        }
        else
        {
          // y1 is the road's on-screen bend at the bike and shifts it sideways by y1 * road_width;
          // y2 samples the bend 6 units further on to choose the lean frame.
          float y1 = _road.get_onscreen_angle((this.zs[i] - _zpos));
          float y2 = _road.get_onscreen_angle((this.zs[i] - _zpos) + 6);
          // Frame 31 is the pose for a straight road; y2 = 0.5 gives frame 47, and y2 beyond about
          // ±0.94 is clamped to frames 1 and 61.
          float frame = 31f + (y2 * 32);
          if (frame < 1)
          {
            frame = 1;
            y2 = -1;
          }
          if (frame > 61)
          {
            frame = 61;
            y2 = 1;
          }


          // Joint id 2 of each wheel mesh gets the spin angle; c_mesh_notskinned.update uses a
          // non-root pose's rx as that joint's base X rotation.
          this.poses_wheel_back[i].poses[_mesh_wheel_back.get_joint_idx_from_id(2)].rx = this.wheel_bikes[i];
          this.poses_wheel_front[i].poses[_mesh_wheel_front.get_joint_idx_from_id(2)].rx = this.wheel_bikes[i];

          // All three meshes get the same root position, a 180 degree yaw, animation index 1 and
          // scale 1, so rider and wheels stay together; z is the negated distance ahead.
          _mesh_rival.update(_time_difference, this.xs[i] + y1 * global.road_width, _road.get_onscreen_height((this.zs[i] - _zpos)), -(this.zs[i] - _zpos), 0, 180, 0, 1, frame, 1, this.poses_rival[i]);
          _mesh_wheel_back.update(_time_difference, this.xs[i] + y1 * global.road_width, _road.get_onscreen_height((this.zs[i] - _zpos)), -(this.zs[i] - _zpos), 0, 180, 0, 1, frame, 1, this.poses_wheel_back[i]);
          _mesh_wheel_front.update(_time_difference, this.xs[i] + y1 * global.road_width, _road.get_onscreen_height((this.zs[i] - _zpos)), -(this.zs[i] - _zpos), 0, 180, 0, 1, frame, 1, this.poses_wheel_front[i]);

          this.is_visibles[i] = true;
          // The player is the first rider and the bike the second, so this is true when the bike
          // is at or up to 0.75 ahead of the player and overlaps sideways; once one hit is found,
          // later bikes skip this test.
          if (!is_collision && this.is_bike_collision(
            _p1_z,
            _p1_x,
            _p1_a,
            -(this.zs[i] - _zpos),
            this.xs[i] + y1 * global.road_width,
            0
            ))
          {
            is_collision = true;
          }

          // The roles are swapped here: if the player is just ahead of this bike and overlaps it,
          // the bike's speed drops to 0.
          if (this.is_bike_collision(
            -(this.zs[i] - _zpos),
            this.xs[i] + y1 * global.road_width,
            0,
            _p1_z,
            _p1_x,
            _p1_a
            ))
          {
            this.current_accel_z[i] = 0;
          }
        }
      }
      return is_collision;
    }
    /// <summary>
    /// True when the second rider is at or up to 0.75 further along in |z| than the first and their
    /// sideways extents overlap. Each rider's extent toward the other is 0.125 when upright or
    /// leaning away, and sin(|a|)/2 + cos(a)/8 when leaning toward the other, with angles in
    /// degrees. Example: at angle 0 both extents are 0.125, so centres closer than 0.25 collide; a
    /// 30 degree lean toward the other widens that side to about 0.25 + 0.108 = 0.358. Riders with
    /// equal x always collide.
    /// </summary>
    public bool is_bike_collision(float _p1_z, float _p1_x, float _p1_a, float _p2_z, float _p2_x, float _p2_a)
    {
      _p1_z = System.Math.Abs(_p1_z);
      _p2_z = System.Math.Abs(_p2_z);
      if (_p2_z >= _p1_z && _p2_z - _p1_z <= 0.75f)
      {

        if (_p2_x < _p1_x)
        {
          float x1 = _p1_x;
          if (_p1_a < 0)
          {
            x1 -= (float)System.Math.Sin(System.Math.Abs(_p1_a) * System.Math.PI / 180f) / 2;
            x1 -= (float)System.Math.Sin((90 - System.Math.Abs(_p1_a)) * System.Math.PI / 180f) / 8;
          }
          else
          {
            x1 -= 0.125f;
          }

          float x2 = _p2_x;
          if (_p2_a > 0)
          {
            x2 += (float)System.Math.Sin(System.Math.Abs(_p2_a) * System.Math.PI / 180f) / 2;
            x2 += (float)System.Math.Sin((90 - System.Math.Abs(_p2_a)) * System.Math.PI / 180f) / 8;
          }
          else
          {
            x2 += 0.125f;
          }
          if (x1 < x2)
          {
            return true;
          }
        }
        else if (_p1_x < _p2_x)
        {
          float x1 = _p1_x;
          if (_p1_a > 0)
          {
            x1 += (float)System.Math.Sin(System.Math.Abs(_p1_a) * System.Math.PI / 180f) / 2;
            x1 += (float)System.Math.Sin((90 - System.Math.Abs(_p1_a)) * System.Math.PI / 180f) / 8;
          }
          else
          {
            x1 += 0.125f;
          }

          float x2 = _p2_x;
          if (_p2_a < 0)
          {
            x2 -= (float)System.Math.Sin(System.Math.Abs(_p2_a) * System.Math.PI / 180f) / 2;
            x2 -= (float)System.Math.Sin((90 - System.Math.Abs(_p2_a)) * System.Math.PI / 180f) / 8;
          }
          else
          {
            x2 -= 0.125f;
          }
          if (x2 < x1)
          {
            return true;
          }
        }
        else
        {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Stops any visible bike that has another visible bike at or up to 0.75 ahead in |root_z| and
    /// within 0.25 sideways, using the roots written by update; the break ends the search at the
    /// first blocker. Two bikes at equal z block each other, so both stop.
    /// </summary>
    public void check_enemies_collisions()
    {
      for (int i = 0; i < this.cnt; i++)
      {
        if (this.is_visibles[i])
        {

          float z1 = System.Math.Abs(this.poses_rival[i].root_z);
          for (int j = 0; j < this.cnt; j++)
          {
            if (i != j && this.is_visibles[j])
            {
              float z2 = System.Math.Abs(this.poses_rival[j].root_z);
              if (z2 >= z1 && z2 - z1 <= 0.75f && System.Math.Abs(this.poses_rival[i].root_x - this.poses_rival[j].root_x) <= 0.25f)
              {
                current_accel_z[i] = 0;
                break;
              }
            }
          }

        }
      }
    }
    /// <summary>
    /// The rider uses texture color_idxs[i] and the bike body color_idxs[i] + 1, both placed by the
    /// rider's pose set; the wheels always use texture 1 with their own pose sets.
    /// </summary>
    public void draw(GraphicsContext _graphics, c_lights _lights, c_camera _camera, c_road_theme _theme, c_mesh_notskinned _mesh_rival, c_mesh_notskinned _mesh_bike, c_mesh_notskinned _mesh_wheel_back, c_mesh_notskinned _mesh_wheel_front, Texture2D _shadow)
    {
      for (int i = 0; i < this.cnt; i++)
      {
        if (this.is_visibles[i])
        {
          _mesh_rival.draw(_graphics, _lights, _camera, this.color_idxs[i], _shadow, _theme, this.poses_rival[i]);
          _mesh_bike.draw(_graphics, _lights, _camera, this.color_idxs[i] + 1, _shadow, _theme, this.poses_rival[i]);
          _mesh_wheel_back.draw(_graphics, _lights, _camera, 1, _shadow, _theme, this.poses_wheel_back[i]);
          _mesh_wheel_front.draw(_graphics, _lights, _camera, 1, _shadow, _theme, this.poses_wheel_front[i]);
        }
      }
    }
    /// <summary>
    /// Uses the same mesh and pose pairing as draw, sent through each mesh's shadow pass.
    /// </summary>
    public void draw_shadow(GraphicsContext _graphics, c_lights _lights, c_camera _camera, c_road_theme _theme, c_mesh_notskinned _mesh_rival, c_mesh_notskinned _mesh_bike, c_mesh_notskinned _mesh_wheel_back, c_mesh_notskinned _mesh_wheel_front)
    {
      for (int i = 0; i < this.cnt; i++)
      {
        if (this.is_visibles[i])
        {

          _mesh_rival.draw_shadow(_graphics, _lights, _camera, this.color_idxs[i], _theme, this.poses_rival[i]);
          _mesh_bike.draw_shadow(_graphics, _lights, _camera, this.color_idxs[i] + 1, _theme, this.poses_rival[i]);
          _mesh_wheel_back.draw_shadow(_graphics, _lights, _camera, 1, _theme, this.poses_wheel_back[i]);
          _mesh_wheel_front.draw_shadow(_graphics, _lights, _camera, 1, _theme, this.poses_wheel_front[i]);

        }
      }

    }
  }
}
