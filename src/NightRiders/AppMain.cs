/*
 * Runs the game loop: ini sets up the graphics context, renderers, fonts, save data, off-screen
 * buffers and sounds once, then each pass polls system events, calls update to time the frame and
 * advance the active step, and calls render to draw that step and swap buffers. Steps change only
 * after a frame is shown: a step sets its return_step, render copies it into next_step, and
 * step_change starts the new step. Course and track choices pass through a second change before
 * reaching RACE. render returns true only when step_change meets STEP.END, which ends the loop and
 * disposes the context.
 */
using System;
using System.Diagnostics;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;
using sollavel;

namespace NightRiders
{
	public class AppMain
	{
		static GraphicsContext graphics;

		/// <summary>
		/// Race scene target at the internal resolution; its colour texture is later stretched
		/// across the screen width.
		/// </summary>
		static FrameBuffer OffScreenFrame;
		static Texture2D RenderToTexture;
		static DepthBuffer DepthBufferTexture;
		/// <summary>
		/// Shadow pass target; it shares DepthBufferTexture with OffScreenFrame, and each pass
		/// clears depth before drawing.
		/// </summary>
		static FrameBuffer ShadowFrame;
		static Texture2D ShadowTexture;

		static float screen_left;
		static float screen_right;
		static float screen_top;
		static float screen_bottom;
		static Matrix4 viewprojection_matrix_screen;

		static float internal_left;
		static float internal_right;
		static float internal_top;
		static float internal_bottom;
		static Matrix4 viewprojection_matrix_internal;

		/// <summary>
		/// Starting at NONE with HOME pending means the first render draws nothing and then calls
		/// step_change to start the home screen.
		/// </summary>
		static STEP current_step = STEP.NONE;
		static STEP next_step = STEP.HOME;

		static step_home my_step_home=new step_home();
		static step_race my_step_race=new step_race();

		//holder fps-us

		static long old_time = 0;
		/// <summary>
		/// time_difference is the milliseconds since the previous update; temp_time adds these up
		/// to close a one-second FPS window.
		/// </summary>
		static long current_time=0;
		static long time_difference = 0;
		static long temp_time = 0;
		static long frame_count=0;
		static long fps=0;
		/// <summary>
		/// Managed heap size split into whole megabytes plus leftover kilobytes, refreshed only
		/// while is_fps is set.
		/// </summary>
		static long mb = 0;
		static long kb =0;
		static Stopwatch stopwatch = new Stopwatch();

		static c_lights lights=new c_lights();

		static public void Main (string[] args)
		{
			ini();
			while(true)
			{
				SystemEvents.CheckEvents();

				update();
				if(render())break;
			}
			release();

		}

		// branden...
		static public void ini()
		{
			//graphics---------------------------------------------------------
			graphics = new Sce.PlayStation.Core.Graphics.GraphicsContext();
			//ekraan...
			sollavel.global.screen_width= graphics.Screen.Rectangle.Width;
			sollavel.global.screen_height= graphics.Screen.Rectangle.Height;
			sollavel.global.margin_w=(int) (sollavel.global.screen_width/10f);
			sollavel.global.margin_h=(int) (sollavel.global.screen_height/10f);
			// Scales sizes with screen width: for 960 pixels, 85*960/22400 is about 3.64, which
			// rounds to 4. Widths under about 132 round to 0, so the value is clamped to 1.
			sollavel.global.size_multiplier=(int)System.Math.Round(85f * sollavel.global.screen_width / 22400f);
			if(sollavel.global.size_multiplier<1)
			{
				sollavel.global.size_multiplier=1;
			}

			sollavel.global.set_preferences();
			//------------------------------------
			lights.create(1,1);

			//core
			sollavel.global.renderer_sprite.gfx();
			sollavel.global.renderer_color.gfx();
			sollavel.global.renderer_road.gfx();
			sollavel.global.renderer_model.gfx();
			sollavel.global.renderer_shadow.gfx();
			sollavel.global.renderer_txt.gfx();

			//fonts..
			sollavel.global.font_1 =new Sce.PlayStation.Core.Imaging.Font(FontAlias.System, sollavel.global.txt_actual_size*1, FontStyle.Regular);
			sollavel.global.font_2 =new Sce.PlayStation.Core.Imaging.Font(FontAlias.System, sollavel.global.txt_actual_size*2, FontStyle.Regular);

			//records...
			sollavel.global.global_save.read();
			sollavel.global.players_save.read();

			sollavel.global.course_beginner_save.read();
			sollavel.global.course_intermediate_save.read();
			sollavel.global.course_advanced_save.read();
			sollavel.global.course_ultimate_save.read();
			sollavel.global.track_nature_save.read();
			sollavel.global.track_desert_save.read();
			sollavel.global.track_night_save.read();
			sollavel.global.track_metropole_save.read();
			sollavel.global.track_sakura_save.read();
			sollavel.global.track_canyon_save.read();
			sollavel.global.track_dawn_save.read();
			sollavel.global.track_dark_save.read();
			sollavel.global.track_beach_save.read();
			sollavel.global.track_light_save.read();

			//view matrix stuff..
			screen_left =-sollavel.global.screen_width/2;
			screen_right =sollavel.global.screen_width/2;
			screen_top =-sollavel.global.screen_height/2;
			screen_bottom =sollavel.global.screen_height/2;

			viewprojection_matrix_screen = Matrix4.Ortho(screen_left, screen_right, screen_bottom, screen_top, 1, 512) * Matrix4.LookAt(new Vector3(0,0,1),new Vector3(0,0,-1),new Vector3(0,1,0));
			// Sprite and text renderers start in screen coordinates; the race pass switches the
			// sprite renderer to internal coordinates and back.
			sollavel.global.renderer_sprite.viewprojection_matrix=viewprojection_matrix_screen;
			sollavel.global.renderer_sprite.screen_left=screen_left;
			sollavel.global.renderer_sprite.screen_top=screen_top;
			sollavel.global.renderer_txt.viewprojection_matrix=viewprojection_matrix_screen;
			sollavel.global.renderer_txt.screen_left=screen_left;
			sollavel.global.renderer_txt.screen_top=screen_top;

			// Same layout for the internal resolution, used while drawing sprites into the
			// off-screen race frame.
			internal_left =-sollavel.global.internal_width/2;
			internal_right =sollavel.global.internal_width/2;
			internal_top =-sollavel.global.internal_height/2;
			internal_bottom =sollavel.global.internal_height/2;
			viewprojection_matrix_internal = Matrix4.Ortho(internal_left, internal_right, internal_bottom, internal_top, 1, 512) * Matrix4.LookAt(new Vector3(0,0,1),new Vector3(0,0,-1),new Vector3(0,1,0));

			//off screen texture
			OffScreenFrame = new FrameBuffer();
			RenderToTexture = new Texture2D(sollavel.global.internal_width, sollavel.global.internal_height, false, PixelFormat.Rgba, PixelBufferOption.Renderable);
			OffScreenFrame.SetColorTarget(RenderToTexture, 0);
			// One 16-bit depth buffer, later attached to both off-screen frames.
			DepthBufferTexture = new DepthBuffer(sollavel.global.internal_width, sollavel.global.internal_height, PixelFormat.Depth16);

			OffScreenFrame.SetDepthTarget(DepthBufferTexture);

			ShadowFrame = new FrameBuffer();
			ShadowTexture = new Texture2D(sollavel.global.internal_width,sollavel.global.internal_height,false,PixelFormat.Rgba,PixelBufferOption.Renderable);
			ShadowFrame.SetColorTarget(ShadowTexture, 0);
			ShadowFrame.SetDepthTarget(DepthBufferTexture);

			sollavel.c_font.gfx();

			//audio
			sollavel.global.sfx_collision.on_create("sfx_collision");
			sollavel.global.sfx_laptime.on_create("sfx_laptime");
			sollavel.global.sfx_menu.on_create("sfx_menu");
			sollavel.global.sfx_speed.on_create("sfx_speed");
			sollavel.global.music.on_create("music_1");

			//init
			stopwatch.Start();
		}

		static public void update()
		{
			current_time=stopwatch.ElapsedMilliseconds;
			// On the first frame old_time is still 0, so a nominal 16 ms step is used. step_change
			// resets old_time, so time spent loading is not counted in the next step.
			time_difference=16;
			if(old_time!=0)
			{
				time_difference=current_time-old_time;
			}
			old_time=current_time;

			//fps & memory-us
			temp_time=temp_time+time_difference;
			// Once more than 1000 ms has built up, the frames counted become fps and the window
			// restarts. The frame that closes a window is not counted, and time past 1000 is
			// dropped.
			if(temp_time>1000)
			{
				fps=frame_count;
				temp_time=0;
				frame_count=0;

				if(sollavel.global.is_fps)
				{
					long total_memory=System.GC.GetTotalMemory(false);
					mb=total_memory/1024/1024;
					// For example, 5,767,168 bytes gives mb 5 and kb (5,767,168 - 5,242,880) /
					// 1024 = 512.
					kb=(total_memory-mb*1024*1024)/1024;
				}
			}
			else
			{
				frame_count++;
			}

			//inputs
			sollavel.global.gamepadData = GamePad.GetData(0);
			sollavel.global.touchData = Touch.GetData(0);


			// Only HOME and RACE are updated; RACE also receives the lights.
			switch(current_step)
			{
				case STEP.HOME: my_step_home.update(time_difference,current_time); break;
				case STEP.RACE: my_step_race.update(time_difference,current_time,lights); break;
			}
		}


		//kali
		static public bool render()
		{
			// Colour uses standard alpha blending, while destination alpha builds up as src alpha
			// plus dest alpha times (1 - src alpha).
			graphics.SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha);
			graphics.SetBlendFuncAlpha(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.OneMinusSrcAlpha);

			int y,height;
			// Height that keeps the internal aspect at full screen width, centred at y. A 960x544
			// screen with a 480x200 internal size gives 960*200/480 = 400 and y = (544-400)/2 =
			// 72.
			int new_height=(sollavel.global.screen_width*sollavel.global.internal_height)/sollavel.global.internal_width;
			y=(sollavel.global.screen_height-new_height)/2;
			height=new_height;

			graphics.SetFrameBuffer(null);
			graphics.SetViewport(0, 0, sollavel.global.screen_width, sollavel.global.screen_height);

			graphics.Enable(EnableMode.Blend);	
			graphics.Disable(EnableMode.DepthTest);
			graphics.Disable(EnableMode.CullFace);
			
			graphics.SetClearColor(0.0f, 0.0f, 0.0f, 1.0f);
			graphics.Clear(ClearMask.Depth|ClearMask.Color);

			switch(current_step)
			{
				case STEP.HOME:
					graphics.SetClearColor(0.0f, 0.0f, 0.0f, 1.0f);
					graphics.Clear();
					
					// A true result means the step asked for a change; return_step is copied and
					// then reset so the same request is not applied twice.
					if(my_step_home.render_ui(graphics))
					{
						next_step=my_step_home.return_step;
						my_step_home.return_step=STEP.NONE;
					}
					break;
					
				case STEP.RACE:

					// Drawing into the internal-size targets needs the sprite renderer in internal
					// coordinates until compositing.
					sollavel.global.renderer_sprite.viewprojection_matrix=viewprojection_matrix_internal;
					sollavel.global.renderer_sprite.screen_left=internal_left;
					sollavel.global.renderer_sprite.screen_top=internal_top;

					// Shadow pass uses depth test and culling with blending off; the resulting
					// ShadowTexture is passed into the main scene draw.
					graphics.SetFrameBuffer(ShadowFrame);
					graphics.SetViewport(0, 0, sollavel.global.internal_width, sollavel.global.internal_height);
					graphics.Disable(EnableMode.Blend);
					graphics.Enable(EnableMode.DepthTest);
					graphics.Enable(EnableMode.CullFace);

					graphics.SetClearColor(0.0f, 0.0f, 0.0f, 1.0f);
					graphics.Clear(ClearMask.Depth|ClearMask.Color);
					my_step_race.draw_shadow(graphics,lights);

					// Background is drawn with blending and no depth test, then the scene is drawn
					// with depth test and culling and blending off.
					graphics.SetFrameBuffer(OffScreenFrame);
					graphics.SetViewport(0, 0, sollavel.global.internal_width, sollavel.global.internal_height);
					graphics.Enable(EnableMode.Blend);	
					graphics.Disable(EnableMode.DepthTest);
					graphics.Disable(EnableMode.CullFace);
					graphics.SetClearColor(0.0f, 0.0f, 0.0f, 1.0f);
					graphics.Clear(ClearMask.Depth|ClearMask.Color);
					my_step_race.draw_bg(graphics);

					graphics.Disable(EnableMode.Blend);
					graphics.Enable(EnableMode.DepthTest);
					graphics.Enable(EnableMode.CullFace);

					my_step_race.draw(graphics,lights,ShadowTexture);

					
					graphics.Disable(EnableMode.DepthTest);
					graphics.Disable(EnableMode.CullFace);

									
					// Back on the screen buffer, the race image is stretched to full width with
					// bars above and below.
					graphics.SetFrameBuffer(null);
					graphics.SetViewport(0, 0, sollavel.global.screen_width, sollavel.global.screen_height);
					graphics.SetClearColor(0.0f, 0.0f, 0.0f, 1.0f);
					graphics.Clear(ClearMask.Depth|ClearMask.Color);

					sollavel.global.renderer_sprite.viewprojection_matrix=viewprojection_matrix_screen;
					sollavel.global.renderer_sprite.screen_left=screen_left;
					sollavel.global.renderer_sprite.screen_top=screen_top;
					sollavel.global.renderer_sprite.render(graphics,RenderToTexture,0,y,sollavel.global.screen_width,height,1,-1);



					// The race UI is drawn with blending over the composited image.
					graphics.Enable(EnableMode.Blend);

					if(my_step_race.draw_ui(graphics))
					{
						next_step=my_step_race.return_step;
						my_step_race.return_step=STEP.NONE;
					}
					break;

			}

			if(sollavel.global.is_fps)
			{
				// The overlay colour goes from red at 0 fps to green at 60 or more: 45 fps gives
				// ratio 0.75, red 0.25 and green 0.75.
				float ratio=(float)fps/60;
				if(ratio>1)ratio=1;

				float color_r,color_g,color_b;
				color_r=1.0f-ratio;
				color_g=ratio;
				color_b=0.0f;

				sollavel.c_font.draw(graphics,"FPS: "+fps+" TEX: "+sollavel.global.texture_memory/1024/1024+" MB",0,sollavel.global.screen_height-sollavel.global.txt_size,sollavel.global.screen_width,1.0f,ALIGN.CENTER,color_r,color_g,color_b,1.0f);
			
			}


			graphics.SwapBuffers();

			//sahne degisimi var mi...
			if(next_step!=STEP.NONE)
			{
				current_step=next_step;
				next_step=STEP.NONE;
				if(step_change())
				{
					//cikis
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs entry work for the step just made current and returns true only for END. Steps
		/// without a case, such as STAR, only reset old_time so this call's time is left out of the
		/// next frame step.
		/// </summary>
		static public bool step_change()
		{
			switch(current_step)
			{
				case STEP.HOME:
					my_step_home.start();
					my_step_home.gfx(graphics);
					break;

				case STEP.RACE_COURSE:
					next_step=STEP.RACE;
					// The home step's return_string names the chosen course or track.
					my_step_race.start_course(my_step_home.return_string);
					break;

				case STEP.RACE_TRACK:
					next_step=STEP.RACE;
					my_step_race.start_track(my_step_home.return_string);
					break;

				case STEP.RACE:
					my_step_race.size_change();
					break;

				case STEP.END:
					return true;
			}

			old_time=stopwatch.ElapsedMilliseconds;

			return false;
		}		

		/// <summary>
		/// Only the graphics context is disposed here.
		/// </summary>
		static public void release()
		{
			graphics.Dispose();
		}
	}
}
