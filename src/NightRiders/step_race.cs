/*
 * Runs one race session. The constructor builds the road renderer, the pause menu and the meshes,
 * and start_course or start_track loads a road and runs step_change for RESTART, which resets the
 * player state and queues RACE. On each frame, update reads the gamepad, integrates speed and
 * lateral position along the road, and moves the camera, light, player meshes and rival bikes; it
 * also detects theme boundaries to time laps and store best times. draw, draw_shadow and draw_bg
 * render from the zpos, camera_eye and background offsets that update leaves behind. Phase changes
 * are only queued in next_step and are applied at the end of draw_ui, which then calls
 * step_change, so draw_ui has to run after update on every frame.
 */
using System;
using sollavel;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace NightRiders
{
    public class step_race
    {
        /// <summary>
        /// Phase that update and draw_ui branch on. It is set by start_course and start_track, and
        /// otherwise only where draw_ui applies next_step.
        /// </summary>
        private STEP_RACE current_step;
        /// <summary>
        /// Pending phase, where NONE means no transition. update and input write it, and draw_ui
        /// consumes it and resets it to NONE.
        /// </summary>
        private STEP_RACE next_step;
        /// <summary>
        /// Set to HOME when the menu's Home item is picked, just before END is queued.
        /// </summary>
        public STEP return_step;
        public STEP next_activity;

        float ry;
        float light_x;
        /// <summary>
        /// Animation frame passed to every player mesh. In RACE it follows the stick, so -1 gives
        /// 1, 0 gives 31 and +1 gives 61; ENDRACE pins it at 31.
        /// </summary>
        float frame = 1f;
        c_road my_road;
        c_camera camera_eye = new c_camera();

        // --------------- player1

        private float zpos;
        /// <summary>
        /// Lateral offset from the road centre, kept within road_half_width + offroad_width on
        /// either side.
        /// </summary>
        private float xpos;
        /// <summary>
        /// xpos plus the road angle. It is the shared x for the camera, the player meshes and the
        /// rival bikes.
        /// </summary>
        private float xpos_out;
        private float xpos_steer;
        private float xpos_curve;
        private float xpos_diff;
        /// <summary>
        /// Raw speed, clamped to [accel_z_min, accel_z_max]. It is zeroed on a collision with a
        /// rival.
        /// </summary>
        private float current_accel_z;
        /// <summary>
        /// current_accel_z divided by accel_z_max, so 1 means top speed. It scales steering,
        /// forward motion, wheel spin, engine pitch and the speed label.
        /// </summary>
        private float accel_z;
        private float angle;
        /// <summary>
        /// Road height on screen 2 units ahead, used as the y of every player mesh.
        /// </summary>
        private float height;

        // --------------- road1

        private c_road_model road_1 = new c_road_model();
        /// <summary>
        /// Distance the player meshes drift forward after the finish; it is subtracted from their z
        /// of -2.
        /// </summary>
        private float zpos_raceend;
        private c_road_theme current_theme;
        /// <summary>
        /// Wheel rotation in degrees, reduced by 360 whenever it passes 360.
        /// </summary>
        private float wheel_bike0;
        /// <summary>
        /// Time spent in the current road section; it is reset whenever a section ends.
        /// </summary>
        private long current_millis;
        /// <summary>
        /// Sum of finished section durations, counted from the end of prerace.
        /// </summary>
        private long total_millis;
        private float current_duration;
        private float total_duration;

        // --------------- bikes

        private c_bikes bikes = new c_bikes();

        // --------------- notifications

        private c_notification track_notification = new c_notification();
        /// <summary>
        /// Shows each lap time, coloured against the best stored time for that section.
        /// </summary>
        private c_notification duration_notification = new c_notification();
        /// <summary>
        /// Shows the total time at the finish. Once its fade ends while it is off, the menu opens.
        /// </summary>
        private c_notification endrace_notification = new c_notification();
        private c_notification endrace2_notification = new c_notification();
        private c_notification gameover_notification = new c_notification();

        // --------------- others

        private float current_x;
        private float trans_x;
        private float trans_y;
        /// <summary>
        /// Forward step handed to my_road.update each frame: a quarter of the zpos advance, boosted
        /// above accel_z_max_control and zeroed at the finish.
        /// </summary>
        private float from_y_diff;
        /// <summary>
        /// True while xpos is past road_half_width on either side; while it holds, speed drains
        /// instead of building.
        /// </summary>
        private bool is_offroad;
        /// <summary>
        /// Set when the prerace section is left. In course mode it enables the countdown.
        /// </summary>
        private bool is_race_started;
        /// <summary>
        /// Countdown in milliseconds. Each new section adds its theme timer, and hitting 0 in
        /// course mode queues GAMEOVER.
        /// </summary>
        private long timer;
        /// <summary>
        /// Used only to colour the countdown text in draw_ui.
        /// </summary>
        private long max_timer = 25000;

        /// <summary>
        /// Three items whose indices match input: 0 Home, 1 Restart, 2 Resume.
        /// </summary>
        private c_ui_list menu = new c_ui_list();

        private int list_left;
        private int list_top;
        private int list_width;
        private int list_height;

        private string lap = "";
        private bool is_track;

        /// <summary>
        /// Throttle ramp between 0 and 1 while Triangle is held; it decays when Triangle is
        /// released.
        /// </summary>
        float bt1_value;
        bool bt1_is_on;
        /// <summary>
        /// True while Circle is held; acts as a brake in update.
        /// </summary>
        bool bt2_is_on;
        float stick_x;

        c_mesh_skinned mesh_biker = new c_mesh_skinned();
        c_mesh_notskinned mesh_rival = new c_mesh_notskinned();
        
        c_mesh_notskinned mesh_bike = new c_mesh_notskinned();
        c_mesh_notskinned mesh_wheel_back = new c_mesh_notskinned();
        c_mesh_notskinned mesh_wheel_front = new c_mesh_notskinned();

        /// <summary>
        /// One pose set per player mesh; the wheel rotation is written into the joint with id 2 of
        /// each wheel pose.
        /// </summary>
        c_mesh_poses pose_player_bike = new c_mesh_poses();
        c_mesh_poses pose_player_wheel_back = new c_mesh_poses();
        c_mesh_poses pose_player_wheel_front = new c_mesh_poses();

        private c_functions functions = new c_functions();

        // --------------- 

        public step_race()
        {
            // Only the renderer is set up here. road_1 gets its content later from start_course or
            // start_track.
            my_road = new c_road();
            my_road.create();
            // Creates three menu items; the icons are assigned by index in the same order as input
            // handles them.
            menu.create(3, 2, 1);
            menu.items[0].set_icon("icon_return", 1, 1, true);
            menu.items[1].set_icon("icon_restart", 1, 1, true);
            menu.items[2].set_icon("icon_resume", 1, 1, true);
            
            // Meshes are only named and sized here. Their data is loaded in size_change.
            mesh_biker.on_create("biker", 1, 1);
            mesh_rival.on_create("rival", 5, 1);
            
            mesh_bike.on_create("bike", 6, 1);
            mesh_wheel_back.on_create("wheel_back", 1, 1);
            mesh_wheel_front.on_create("wheel_front", 1, 1);
        }

        /// <summary>
        /// Loads a course into road_1, rebuilds the rival bikes from it and runs RESTART at once.
        /// is_track false enables the countdown and saving of the course total.
        /// </summary>
        public void start_course(string _course)
        {
            current_step = STEP_RACE.RESTART;
            next_step = STEP_RACE.NONE;
            is_track = false;

            road_1.load_course(_course);
            bikes.on_create(road_1);

            step_change();
        }

        /// <summary>
        /// Same setup as start_course but with a track. In track mode there is no countdown, and
        /// the finish shows FINISH without saving a total.
        /// </summary>
        public void start_track(string _track)
        {
            current_step = STEP_RACE.RESTART;
            next_step = STEP_RACE.NONE;
            is_track = true;

            road_1.load_track(_track);
            bikes.on_create(road_1);

            step_change();
        }

        /// <summary>
        /// Performs the entry actions of current_step. It returns true only for END, after
        /// releasing resources, which tells the caller to leave the race.
        /// </summary>
        public bool step_change()
        {
            // -----------------ENDRACE
            if (current_step == STEP_RACE.ENDRACE)
            {
                menu.current_selection = 0;
                // Converts the summed lap times to seconds; 83450 ms becomes 83.45, shown as
                // "83.5".
                total_duration = total_millis / 1000f;

                if (!is_track)
                {
                    int id = global.global_save.get("current_player_id", 0);
                    // A negative index means the course has no stored time yet, so the total is
                    // shown in white and stored as this player's time.
                    int idx = global.get_course(road_1.course).get_min_idx();
                    if (idx < 0)
                    {
                        endrace_notification.set("TOTAL TIME: " + string.Format("{0:F1}", total_duration), 1f, 1f, 1f, 2.25f);
                        global.get_course(road_1.course).set(Convert.ToString(id), Convert.ToString(total_millis));
                    }
                    else
                    {
                        // Compares the total with the course best. With a best of 90000 and a
                        // total of 87500, it shows green "(-2.50)"; with a total of 92000, red
                        // "(+2.00)".
                        long min_value = Convert.ToInt32(global.get_course(road_1.course).values[idx]);
                        if (total_millis < min_value)
                            endrace_notification.set("TOTAL TIME: " + string.Format("{0:F1}", total_duration) + " (-" + string.Format("{0:F2}", (min_value - total_millis) / 1000f) + ")", 0f, 1f, 0f, 2.25f);
                        else
                            endrace_notification.set("TOTAL TIME: " + string.Format("{0:F1}", total_duration) + " (+" + string.Format("{0:F2}", (total_millis - min_value) / 1000f) + ")", 1f, 0f, 0f, 2.25f);

                        long local_value = global.get_course(road_1.course).get(Convert.ToString(id), 0);
                        // The player's own entry is replaced when it is unset (0) or slower than
                        // this run.
                        if (local_value == 0 || local_value > total_millis)
                        {
                            global.get_course(road_1.course).set(Convert.ToString(id), Convert.ToString(total_millis));
                        }
                    }
                    // Persists the course times in both branches.
                    global.get_course(road_1.course).write();
                    endrace2_notification.set("COMPLETED !", 1f, 1f, 1f, 2.25f);
                }
                else
                    endrace2_notification.set("FINISH !", 1f, 1f, 1f, 2.25f);

                global.sfx_speed.stop();
            }
            else if (current_step == STEP_RACE.GAMEOVER)
            {
                // GAMEOVER preselects Restart in the menu.
                menu.current_selection = 1;
                global.sfx_speed.stop();
            }
            // -----------------RESTART
            else if (current_step == STEP_RACE.RESTART)
            {
                // Resets every per-run value and preselects Resume.
                menu.current_selection = 2;

                zpos = 0f;
                xpos = 0f;
                xpos_out = 0f;
                current_accel_z = 0f;
                accel_z = 0f;
                angle = 0f;
                height = 0f;

                current_x = 0f;
                trans_x = 0f;
                trans_y = 0f;
                is_offroad = false;

                zpos_raceend = 0f;
                wheel_bike0 = 0f;
                current_millis = 0;
                total_millis = 0;
                current_duration = 0f;
                total_duration = 0f;

                from_y_diff = 0f;
                is_race_started = false;
                timer = 0;
                // A null theme makes the next update treat the first section as a change, which
                // starts the engine loop and the music and zeroes the timer.
                current_theme = null;

                my_road.current_type_1 = 0;
                my_road.current_type_2 = 0;

                menu.set_off();
                menu.current_selection = 2;
                global.music.stop_audio();
                endrace_notification.reset();
                endrace2_notification.reset();
                gameover_notification.reset();
                
                // RACE takes effect at the next draw_ui.
                next_step = STEP_RACE.RACE;
                lap = "";

                global.sfx_speed.stop();
            }
            // -----------------END
            else if (current_step == STEP_RACE.END)
            {
                global.sfx_speed.stop();
                // Frees the menu, road, meshes and poses before returning true.
                release();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lays out the menu inside the screen margins, sets its labels, then loads the meshes and
        /// builds the poses. The poses are created only here, and update indexes into them, so this
        /// has to run before the first update.
        /// </summary>
        public void size_change()
        {
            list_left = global.margin_w;
            list_top = global.margin_h;
            // With a screen width of 960 and a margin of 20, the list is 920 wide.
            list_width = global.screen_width - (global.margin_w * 2);
            list_height = global.screen_height - (global.margin_h * 2);

            my_road.on_size_change(road_1);

            menu.items[0].set(0, "Home", TXT_TYPE.LABEL, 1, 1);
            menu.items[1].set(0, "Restart", TXT_TYPE.LABEL, 1, 1);
            menu.items[2].set(0, "Resume", TXT_TYPE.LABEL, 1, 1);
            menu.items[2].set(1, "Return to the game", TXT_TYPE.HELP, 1, 1);
            menu.size_change(list_left, list_top, list_width, list_height);
            
            mesh_biker.on_size_change();
            mesh_rival.on_size_change();

            mesh_bike.on_size_change();
            mesh_wheel_back.on_size_change();
            mesh_wheel_front.on_size_change();

            // Loading runs after on_size_change for every mesh.
            mesh_biker.load();
            mesh_rival.load();

            mesh_bike.load();
            mesh_wheel_back.load();
            mesh_wheel_front.load();

            // Pose arrays are sized from joint_cnt, which is known only after load.
            pose_player_bike.on_create(mesh_bike.joint_cnt);
            pose_player_wheel_back.on_create(mesh_wheel_back.joint_cnt);
            pose_player_wheel_front.on_create(mesh_wheel_front.joint_cnt);
        }

        /// <summary>
        /// Always returns 0. Input is read first so that a menu choice is queued before the menu
        /// check below.
        /// </summary>
        public int update(long _time_difference, long _current_time, c_lights _lights)
        {
            input_key();
            input_touch(_current_time);

            if ((global.gamepadData.Buttons & GamePadButtons.Triangle) != 0)
            {
                bt1_is_on = true;
                // Rates are scaled to 60 fps steps of 16.6666 ms. At that rate the throttle fills
                // in 100 frames and empties at twice the speed, in 50 frames.
                bt1_value = bt1_value + (0.01f * (_time_difference / 16.6666f));
            }
            else
            {
                bt1_is_on = false;
                bt1_value = bt1_value - (0.02f * (_time_difference / 16.6666f));
            }

            if (bt1_value > 1f)
            {
                bt1_value = 1f;
            }
            else if (bt1_value < 0f)
            {
                bt1_value = 0f;
            }

            if ((global.gamepadData.Buttons & GamePadButtons.Circle) != 0)
            {
                bt2_is_on = true;
            }
            else
            {
                bt2_is_on = false;
            }

            stick_x = global.gamepadData.AnalogLeftX;

            menu.update(_time_difference);
            // While the menu is open, everything below is skipped: race physics, countdown and
            // notification fades.
            if (menu.is_on())
            {
                return 0;
            }

            // -----------------

            if (current_step == STEP_RACE.RACE)
            {
                // The countdown runs only in course mode, and only after prerace.
                if (is_race_started && !is_track)
                {
                    timer -= _time_difference;
                    if (timer < 0)
                    {
                        timer = 0;
                        gameover_notification.set("Game Over !", 1f, 0f, 0f, 0.5f);
                        next_step = STEP_RACE.GAMEOVER;
                    }
                }

                // Maps the stick's -1..1 range to frames 1..61.
                frame = ((stick_x + 1f) * 30f) + 1f;

                current_millis += _time_difference;

                // Off the road, speed drains by 0.05 per frame whatever the throttle. On the road
                // it gains 0.01 × bt1_value, and coasting with Triangle released costs another
                // 0.025.
                if (is_offroad)
                {
                    current_accel_z = current_accel_z - (0.05f * (_time_difference / 16.6666f));
                }
                else
                {
                    current_accel_z = current_accel_z + (0.01f * bt1_value * (_time_difference / 16.6666f));
                    if (!bt1_is_on)
                    {
                        current_accel_z = current_accel_z - (0.025f * (_time_difference / 16.6666f));
                    }
                }
                // The brake stacks on top of the above.
                if (bt2_is_on)
                {
                    current_accel_z = current_accel_z - (0.05f * (_time_difference / 16.6666f));
                }

                if (current_accel_z > global.accel_z_max)
                {
                    current_accel_z = global.accel_z_max;
                }
                else if (current_accel_z < global.accel_z_min)
                {
                    current_accel_z = global.accel_z_min;
                }
                accel_z = current_accel_z / global.accel_z_max;

                // Engine pitch goes from 0.5 at standstill to 2.0 at top speed.
                global.sfx_speed.rate(0.5f + (1.5f * accel_z));

                // At top speed zpos advances 0.5 units per 60 fps frame.
                float zpos_diff = accel_z * 0.5f * (_time_difference / 16.6666f);
                zpos = zpos + zpos_diff;
                from_y_diff = zpos_diff / 4;

                // (max - current) / max simplifies to current / max, so above accel_z_max_control
                // the scenery step grows by up to 1.5 times at top speed.
                if (current_accel_z > global.accel_z_max_control)
                {
                    from_y_diff = from_y_diff * (1f + 0.5f * (1f - ((global.accel_z_max - current_accel_z) / global.accel_z_max)));
                }
            }
            else if (current_step == STEP_RACE.ENDRACE)
            {
                // After the finish the player meshes hold a neutral pose and drift forward 0.5
                // units per frame.
                frame = 31f;
                zpos_raceend = zpos_raceend + 0.5f * (_time_difference / 16.6666f);
            }

            // -----------------

            if (current_step != STEP_RACE.GAMEOVER)
            {
                // In GAMEOVER the whole scene freezes. In ENDRACE it still updates, but zpos no
                // longer advances.
                my_road.update(_time_difference, zpos, from_y_diff, road_1);
                road_1.update(zpos);

                // Height and angle are sampled 2 units ahead, where the player meshes sit at z -2.
                height = road_1.get_onscreen_height(2f);
                angle = road_1.get_angle(zpos + 2f);

                if (current_step == STEP_RACE.RACE)
                {
                    // The smoother handling applies unless full throttle is held above
                    // accel_z_max_control without braking. Steering power runs from 0.025 at
                    // standstill to 0.05 at top speed, clamped to that range, and the curve pulls
                    // the bike with factor 0.25.
                    if (!bt1_is_on || bt2_is_on || current_accel_z <= global.accel_z_max_control)
                    {
                        // asphalt
                        float factor_1 = (global.accel_z_max - current_accel_z) / global.accel_z_max;
                        float power = 0.05f - 0.025f * factor_1;
                        if (power > 0.05f) { power = 0.05f; }
                        if (power < 0.025f) { power = 0.025f; }
                        xpos_steer = accel_z * stick_x * power * (_time_difference / 16.6666f);
                        xpos_curve = 0.25f * accel_z * -angle * (_time_difference / 16.6666f);
                    }
                    else
                    {
                        // gravel
                        xpos_steer = accel_z * stick_x * 0.05f * (_time_difference / 16.6666f);
                        // In the other case steering power is fixed at 0.05 and the curve pull is
                        // four times stronger, pushing the bike outward in bends.
                        xpos_curve = 1f * accel_z * -angle * (_time_difference / 16.6666f);
                    }

                    xpos_diff = xpos_steer + xpos_curve;
                    xpos += xpos_diff;

                    // road left
                    if (xpos < -global.road_half_width)
                    {
                        // Leaving the road sets is_offroad; xpos is then clamped at the outer edge
                        // of the offroad band.
                        is_offroad = true;
                        if (xpos < -(global.road_half_width + global.offroad_width))
                        {
                            xpos = -(global.road_half_width + global.offroad_width);
                        }
                    }
                    // road right
                    else if (xpos > global.road_half_width)
                    {
                        is_offroad = true;
                        if (xpos > global.road_half_width + global.offroad_width)
                        {
                            xpos = global.road_half_width + global.offroad_width;
                        }
                    }
                    else
                    {
                        is_offroad = false;
                    }
                }

                // current_x only positions the light. It is the angle times 4, clamped to
                // ±road_width.
                current_x = angle * 4;
                if (current_x > global.road_width)
                {
                    current_x = global.road_width;
                }
                if (current_x < -global.road_width)
                {
                    current_x = -global.road_width;
                }

                // The background scrolls sideways through curves in proportion to speed, and moves
                // vertically with the road height ahead.
                trans_x += 0.05f * accel_z * angle * (_time_difference / 16.6666f);
                trans_y = -(road_1.get_height(2f + zpos)) * 0.25f;

                // The camera sits at the player's x at height 0.75 and looks down -z, tilted
                // slightly downward.
                xpos_out = angle + xpos;
                camera_eye.set_view(xpos_out, 0.75f, 0f,
                                    xpos_out, 0.74f, -1f,
                                    0f, 1f, 0f);

                light_x = current_x / 2f;
                _lights.lights[0].set_view(light_x, 4f, -3f,
                                           0f, 0f, 0f,
                                           0f, 0f, 1f);

                // Wheels turn 32 degrees per frame at top speed, with the same boost above
                // accel_z_max_control as the scenery.
                float delta_y = accel_z * 32 * (_time_difference / 16.6666f);
                if (current_accel_z > global.accel_z_max_control)
                {
                    delta_y = delta_y * (1f + 0.5f * (1f - ((global.accel_z_max - current_accel_z) / global.accel_z_max)));
                }
                wheel_bike0 += delta_y;
                if (wheel_bike0 > 0)
                {
                    while (wheel_bike0 > 360)
                        wheel_bike0 -= 360;
                }

                pose_player_wheel_back.poses[mesh_wheel_back.get_joint_idx_from_id(2)].rx = wheel_bike0;
                pose_player_wheel_front.poses[mesh_wheel_front.get_joint_idx_from_id(2)].rx = wheel_bike0;

                // All four player meshes share one position. The bike and the wheels are turned
                // 180 degrees about y relative to the biker.
                mesh_biker.update(_time_difference, xpos_out, height, -2f - zpos_raceend, 0, 0, 0, 1, frame, 1f);
                mesh_bike.update(_time_difference, xpos_out, height, -2f - zpos_raceend, 0, 180f, 0, 1, frame, 1f, pose_player_bike);
                mesh_wheel_back.update(_time_difference, xpos_out, height, -2f - zpos_raceend, 0, 180f, 0, 1, frame, 1f, pose_player_wheel_back);
                mesh_wheel_front.update(_time_difference, xpos_out, height, -2f - zpos_raceend, 0, 180f, 0, 1, frame, 1f, pose_player_wheel_front);

                // Rivals get the player's z, x and a lean of stick_x × 45 degrees. A true result
                // stops the player dead.
                bool collision = bikes.update(_time_difference, road_1, zpos, -2f - zpos_raceend, xpos_out, stick_x * 45f,
                                            mesh_rival, mesh_wheel_back, mesh_wheel_front);
                if (collision)
                {
                    current_accel_z = 0f;
                    global.sfx_collision.play();
                }

                bikes.check_enemies_collisions();

                // -----------------
                c_road_theme new_theme = road_1.get_theme(zpos);

                // A change of theme at zpos marks a section boundary and is handled once per
                // boundary. A null current_theme means a fresh start, leaving prerace starts the
                // race clock, and any other change means a lap was just completed.
                if (current_theme != new_theme)
                {
                    if (current_theme == null)
                    {
                        timer = 0;

                        global.sfx_speed.stop();
                        global.sfx_speed.loop(0.5f, 0.5f);
                        global.music.play_audio();
                    }
                    else if (current_theme.id.Equals("prerace"))
                    {
                        // Timing begins here, so time spent in prerace never counts, and the
                        // countdown starts from the first section's timer.
                        current_millis = 0;
                        total_millis = 0;
                        timer = new_theme.timer;
                        is_race_started = true;

                        global.sfx_laptime.play();
                    }
                    else
                    {
                        global.sfx_laptime.play();
                        // Stores the finished lap on its theme; 41234 ms is shown as "41.2".
                        current_theme.duration_millis = current_millis;
                        current_duration = current_theme.duration_millis / 1000f;
                        total_millis += current_theme.duration_millis;
                        int id = global.global_save.get("current_player_id", 0);
                        int idx = global.get_track(current_theme.id).get_min_idx();
                        if (idx < 0)
                        {
                            duration_notification.set("LAP TIME: " + string.Format("{0:F1}", current_duration), 1f, 1f, 1f, 0f);
                            // With no stored best, this lap becomes the player's time for this
                            // section.
                            global.get_track(current_theme.id).set(Convert.ToString(id), Convert.ToString(current_theme.duration_millis));
                        }
                        else
                        {
                            // Same comparison and colouring as the course total, but against the
                            // best for this section.
                            long min_value = Convert.ToInt32(global.get_track(current_theme.id).values[idx]);
                            if (current_theme.duration_millis < min_value)
                                duration_notification.set("LAP TIME: " + string.Format("{0:F1}", current_duration) + " (-" + string.Format("{0:F2}", (min_value - current_theme.duration_millis) / 1000f) + ")", 0f, 1f, 0f, 0f);
                            else
                                duration_notification.set("LAP TIME: " + string.Format("{0:F1}", current_duration) + " (+" + string.Format("{0:F2}", (current_theme.duration_millis - min_value) / 1000f) + ")", 1f, 0f, 0f, 0f);

                            long local_value = global.get_track(current_theme.id).get(Convert.ToString(id), 0);
                            if (local_value == 0 || local_value > current_theme.duration_millis)
                            {
                                global.get_track(current_theme.id).set(Convert.ToString(id), Convert.ToString(current_theme.duration_millis));
                            }
                        }
                        global.get_track(current_theme.id).write();
                        // Restarts the clock for the next section.
                        current_millis = 0;

                        if (new_theme.id.Equals("postrace"))
                        {
                            // Entering postrace moves zpos to 120 units before the road end and
                            // queues ENDRACE; any other section adds its timer to the countdown.
                            zpos = road_1.length - 120f;
                            zpos_raceend = 0f;
                            from_y_diff = 0f;
                            next_step = STEP_RACE.ENDRACE;
                        }
                        else
                            timer += new_theme.timer;
                    }

                    // Shows the new section's name and updates the lap label before current_theme
                    // is replaced.
                    track_notification.set(road_1.get_name(zpos), 1f, 1f, 1f, 0f);
                    lap = road_1.get_lap(zpos);
                    current_theme = new_theme;
                }
            }

            // -----------------FADE

            if (track_notification.update(_time_difference) == FADE_STATUS.ENDING)
            {
                // When the fade reports ENDING while the notification is still on, it is faded out
                // over 2.
                if (track_notification.is_on)
                {
                    track_notification.hide(2f);
                }
            }

            if (duration_notification.update(_time_difference) == FADE_STATUS.ENDING)
            {
                if (duration_notification.is_on)
                {
                    duration_notification.hide(2f);
                }
            }

            if (endrace_notification.update(_time_difference) == FADE_STATUS.ENDING)
            {
                // The menu opens only after this notification has turned off, and only if the menu
                // is not already open.
                if (!endrace_notification.is_on)
                {
                    if (!menu.is_on())
                    {
                        show_menu();
                    }
                }
            }

            if (endrace2_notification.update(_time_difference) == FADE_STATUS.ENDING)
            {
                // The first ENDING fades the notification out over 4, and a later ENDING while it
                // is off opens the menu.
                if (endrace2_notification.is_on)
                {
                    endrace2_notification.hide(4f);
                }
                else
                {
                    if (!menu.is_on())
                    {
                        show_menu();
                    }
                }
            }

            if (gameover_notification.update(_time_difference) == FADE_STATUS.ENDING)
            {
                // Same two-stage close as endrace2, so Game Over leads to the menu with Restart
                // preselected.
                if (gameover_notification.is_on)
                {
                    gameover_notification.hide(4f);
                }
                else
                {
                    if (!menu.is_on())
                    {
                        show_menu();
                    }
                }
            }

            return 0;
        }

        public void draw(GraphicsContext _graphics, c_lights _lights, Texture2D _shadow)
        {
            // The theme is blended by the road's current opacity, and the same blend is passed to
            // every mesh so all of them use matching theme values.
            c_road_theme theme = road_1.get_interpolled_theme(zpos, my_road.opacity.opacity);

            mesh_biker.draw(_graphics, _lights, camera_eye, 1, _shadow, theme);
            // Player meshes are drawn first, then the rivals, then the road.
            mesh_bike.draw(_graphics, _lights, camera_eye, 1, _shadow, theme, pose_player_bike);

            // -----------------

            mesh_wheel_back.draw(_graphics, _lights, camera_eye, 1, _shadow, theme, pose_player_wheel_back);
            mesh_wheel_front.draw(_graphics, _lights, camera_eye, 1, _shadow, theme, pose_player_wheel_front);

            bikes.draw(_graphics, _lights, camera_eye, theme, mesh_rival, mesh_bike, mesh_wheel_back, mesh_wheel_front, _shadow);
            my_road.draw(_graphics, 0f, 0f, 0f, 0f, camera_eye, _lights, 0, road_1, theme, _shadow);
        }

        /// <summary>
        /// Shadow pass over the same meshes and rivals, with the same blended theme; the road is
        /// left out.
        /// </summary>
        public void draw_shadow(GraphicsContext _graphics, c_lights _lights)
        {
            c_road_theme theme = road_1.get_interpolled_theme(zpos, my_road.opacity.opacity);

            mesh_biker.draw_shadow(_graphics, _lights, camera_eye, 1, theme);
            mesh_bike.draw_shadow(_graphics, _lights, camera_eye, 1, theme, pose_player_bike);

            mesh_wheel_back.draw_shadow(_graphics, _lights, camera_eye, 1, theme, pose_player_wheel_back);
            mesh_wheel_front.draw_shadow(_graphics, _lights, camera_eye, 1, theme, pose_player_wheel_front);

            bikes.draw_shadow(_graphics, _lights, camera_eye, theme, mesh_rival, mesh_bike, mesh_wheel_back, mesh_wheel_front);
        }

        public void draw_bg(GraphicsContext _graphics)
        {
            // -----------------BACKGROUND

            my_road.draw_bg(_graphics, 0f, 0f, 0f, 0f, camera_eye, trans_x, trans_y);
        }

        /// <summary>
        /// Draws the HUD and then applies any queued phase, returning step_change's result, so true
        /// means the race has ended and been released.
        /// </summary>
        public bool draw_ui(GraphicsContext _graphics)
        {
            // The speed text shifts from green at rest to red at top speed.
            float r = accel_z;
            float g = 1f - accel_z;
            float b = 0;

            // Shows accel_z × accel_z_max × 50; with accel_z_max 4 and accel_z 0.5 it reads 100.
            c_font.draw(_graphics, "SPEED: " + (int)((accel_z * global.accel_z_max) * 50f) + " K/H",
                                global.margin_w, global.margin_h,
                                global.screen_width - (global.margin_w * 2), 1f, ALIGN.RIGHT,
                                r, g, b, 1f);

            if (current_step == STEP_RACE.RACE)
            {
                track_notification.draw(_graphics, 4, 2f, ALIGN.CENTER);
                duration_notification.draw(_graphics, 6, 1f, ALIGN.CENTER);
            }
            else if (current_step == STEP_RACE.ENDRACE)
            {
                endrace_notification.draw(_graphics, 6, 1f, ALIGN.CENTER);
                endrace2_notification.draw(_graphics, 4, 2f, ALIGN.CENTER);
                track_notification.draw(_graphics, 4, 2f, ALIGN.CENTER);
                duration_notification.draw(_graphics, 6, 1f, ALIGN.CENTER);
            }
            else if (current_step == STEP_RACE.GAMEOVER)
            {
                gameover_notification.draw(_graphics, 4, 2f, ALIGN.CENTER);
                duration_notification.draw(_graphics, 6, 1f, ALIGN.CENTER);
            }

            // The countdown text is green when timer equals max_timer and red at 0. Green is
            // capped at 1 because bonus timers can push timer above max_timer.
            r = (float)(max_timer-timer) / max_timer;
            g = (float)timer / max_timer;
            b = 0;
            if (r > 1f) { r = 1f; }
            if (g > 1f) { g = 1f; }

            c_font.draw(_graphics, string.Format("{0:F1}", (timer / 1000f)),
                                    global.margin_w, global.margin_h,
                                    global.screen_width - (global.margin_w * 2), 2f, ALIGN.LEFT,
                                    r, g, b, 1f);

            c_font.draw(_graphics, "LAP: " + this.lap,
                                    global.margin_w, global.margin_h + global.txt_size,
                                    global.screen_width - (global.margin_w * 2), 1f, ALIGN.RIGHT,
                                    1f, 1f, 1f, 1f);

            // -----------------DRAW MENU

            menu.draw(_graphics);

            // -----------------

            if (next_step != STEP_RACE.NONE)
            {
                // The phase is switched only here, after drawing, so update and draw never see a
                // mid-frame change.
                current_step = next_step;
                next_step = STEP_RACE.NONE;
                return step_change();
            }

            return false;
        }

        /// <summary>
        /// Handles a menu choice. Resume closes the menu, Restart closes it and queues RESTART, and
        /// Home stops the audio, sets return_step and queues END. It always returns true.
        /// </summary>
        private bool input(int _idx)
        {
            global.sfx_menu.play();
            menu.current_selection = _idx;
            if (_idx == 2) { hide_menu(); }
            else if (_idx == 1) { hide_menu(); next_step = STEP_RACE.RESTART; }
            else if (_idx == 0)
            {
                global.music.stop_audio();
                global.sfx_speed.stop();
                return_step = STEP.HOME;
                next_step = STEP_RACE.END;
            }

            return true;
        }

        public bool input_key()
        {
            // A key selection in the menu takes priority over the toggle buttons.
            int idx = menu.input_key();
            if (idx != -1)
            {
                return input(idx);
            }

            switch (current_step)
            {
                case STEP_RACE.RACE:
                case STEP_RACE.ENDRACE:
                case STEP_RACE.GAMEOVER:
                    // During play, the finish or game over, L toggles the menu and Circle closes
                    // it if it is open.
                    if ((global.gamepadData.ButtonsDown & GamePadButtons.L) != 0)
                    {
                        if (menu.is_on())
                        {
                            hide_menu();
                        }
                        else
                        {
                            show_menu();
                        }
                        return true;
                    }
                    else if ((global.gamepadData.ButtonsDown & GamePadButtons.Circle) != 0)
                    {
                        if (menu.is_on())
                        {
                            hide_menu();
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }

        private bool input_touch(long _current_time)
        {
            // Touch is handled only while the menu is open.
            if (this.menu.is_on())
            {
                int menu_idx = this.menu.input_touch(_current_time);
                if (menu_idx != -1)
                {
                    return input(menu_idx);
                }
            }

            return false;
        }

        /// <summary>
        /// Opening the menu pauses the music and silences the engine loop.
        /// </summary>
        private void show_menu()
        {
            global.sfx_menu.play();
            global.music.pause_audio();
            global.sfx_speed.stop();
            menu.set_step_in();
        }

        /// <summary>
        /// Closing the menu resumes the music and restarts the engine loop at its base rate.
        /// </summary>
        private void hide_menu()
        {
            global.sfx_menu.play();
            global.music.resume_audio();
            global.sfx_speed.loop(0.5f, 0.5f);
            menu.set_step_out();
        }

        /// <summary>
        /// Releases everything this step created or loaded.
        /// </summary>
        private void release()
        {
            menu.release();
            my_road.release(road_1);
            mesh_biker.release();
            mesh_rival.release();
            mesh_bike.release();
            mesh_wheel_back.release();
            mesh_wheel_front.release();
            pose_player_bike.release();
            pose_player_wheel_back.release();
            pose_player_wheel_front.release();
        }
    }
}
