/*
 * Builds a track as two independent lists of curve and straight factors, one for horizontal bend
 * (x) and one for height (y), plus themes that mark lighting and fog settings along the track.
 * Loading starts with reset, then add reads one road file at a time from text resources. Each road
 * is appended at the current end, and the shorter axis is padded so both axes end at the same
 * length. Per frame, update turns the factors into per-line screen offsets that the onscreen
 * lookups interpolate. The get_* lookups use the theme list to find the current theme, name and
 * lap for a track position.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_road_model
	{
		/// <summary>
		/// Base bike density; each difficulty subtracts from it, and the bike count is scaled by
		/// track length.
		/// </summary>
		private int bike_per_track = 25;
		
		public List<c_road_factor> xs = new List<c_road_factor>();
		public List<c_road_factor> ys = new List<c_road_factor>();
		public List<c_road_theme> ts = new List<c_road_theme>();
		
		/// <summary>
		/// One object reused by every blended result from get_interpolled_theme, so each call
		/// overwrites what the previous call returned.
		/// </summary>
		private c_road_theme interpolled_theme = new c_road_theme();
		
		public float length;
		
		private float x_length;
		private int x_cnt;
		private float y_length; 
		private int y_cnt; 
		public int t_cnt;
		
		/// <summary>
		/// Sized from global.line_cnt when the object is constructed, with one entry per screen
		/// line written by update.
		/// </summary>
		public float[] onscreen_xs = new float[global.line_cnt];
		public float[] onscreen_dxs = new float[global.line_cnt];
		public float[] onscreen_ys = new float[global.line_cnt];
		public float[] onscreen_dys = new float[global.line_cnt];
		
		public string course = ""; /* actually loaded file */
		private string name = ""; 
		
		public int bike_cnt = 0;
		
		public bool load_course( string _name )
		{
			// The course is framed by a prerace road before its own roads and a postrace road
			// after them.
			reset();
			name = _name;
			this.add( "prerace", 0 );
			
			c_raw_reader cr = new c_raw_reader();
			cr.read( "course_"+_name );
			{
				string trimmed;
				string[] chunks;
				int n;
				
				int timer;
				foreach( var src in cr.lines )
				{
					trimmed = src.Trim(); 
					if( trimmed.Equals( "" ) ) { continue; }
					// Tokens are split on single spaces, so repeated spaces produce empty tokens
					// and change the token count that selects the line type.
					chunks = trimmed.Split( ' ' ); 
					n = chunks.Length;
					
					if( n>0 && chunks[ 0 ].Equals( "#" ) ) { continue; }  /* " " comment " " */
					
					// A line "r <road> <timer>" appends that road. Its timer gets a bonus set by
					// difficulty: 3000, 1500, 500 or 100 for difficulty 0 to 3, and none for any
					// other value.
					if( n==3 && chunks[ 0 ].Equals( "r" ) ) {
						timer = Convert.ToInt32( chunks[ 2 ] );
						if( global.difficulty == 0 ) { /* easy */
							timer += 3000;
						}else if( global.difficulty == 1 ) { /* normal */
							timer += 1500;
						}else if( global.difficulty == 2 ) { /* hard */
							timer += 500;
						}else if( global.difficulty == 3 ) { /* very hard */
							timer += 100;
						}
						this.add( chunks[ 1 ], timer );
					}
				}
			}
			cr.release();
			course = _name;
			
			this.add( "postrace", 0 );
			{
				// Example: on difficulty 2, density is 25 - 5 = 20; with a length of 1800,
				// bike_cnt = 20 * 1800 / 900 = 40.
				int bike_density = bike_per_track;
				
				if( global.difficulty == 0 ) { /* easy */
					bike_density -= 10;
				}else if( global.difficulty == 1 ) { /* normal */
					bike_density -= 10;
				}else if( global.difficulty == 2 ) { /* hard */
					bike_density -= 5;
				}else if( global.difficulty == 3 ) { /* very hard */
					bike_density -= 5;
				}
				if( bike_density < 0 ) { bike_density = 0; }
				
				bike_cnt = (int)( bike_density * length / 900.0f );
				if( bike_cnt < 0 ) { bike_cnt = 0; }
			}
			
			return false;
		}
		
		public bool load_track( string _name )
		{
			reset();
			this.add( "prerace", 0 );
			// A track is one road added three times between prerace and postrace, all with timer
			// 0.
			this.add( _name, 0 );
			this.add( _name, 0 );
			this.add( _name, 0 );
			this.add( "postrace", 0 );
			
			course = _name+"_x3"; 
			 
			/* bike */
			int bike_density = bike_per_track;
			if( global.difficulty == 0 ) { /* easy */
				bike_density -= 10;
			}else if( global.difficulty == 1 ) { /* normal */
				bike_density -= 10;
			}else if( global.difficulty == 2 ) { /* hard */
				bike_density -= 5;
			}else if( global.difficulty == 3 ) { /* very hard */
				bike_density -= 5;
			}
			if( bike_density < 0 ) { bike_density = 0; }
			
			bike_cnt = (int)( bike_density * length / 900.0f );
			if( bike_cnt < 0 ) { bike_cnt = 0; }
			
			return false;
		}
		
		public void reset()
		{
			xs.Clear();
			ys.Clear();
			ts.Clear();
			
			length = 0.0f;
			x_length = y_length = 0.0f;
			x_cnt = y_cnt = t_cnt = 0;
			course = "";
			name = "";
			bike_cnt = 0;
		}
		
		private void add_xstrait( float _duration )
		{
			c_road_factor f1 = new c_road_factor();
			
			f1.type = FACTOR_TYPE.STRAIT;
			
			f1.power = 0.0f;
			f1.start_duration = 0.0f;
			f1.stop_duration = 0.0f;
			f1.end_duration = 0.0f;
			f1.total_duration = _duration;
			
			// Each factor starts where the axis currently ends, and the axis length then grows by
			// its duration, so factors on one axis never overlap.
			f1.start = x_length;
			xs.Add( f1 );
			x_cnt ++;
			x_length += f1.total_duration;
		}
		
		private void add_ystrait( float _duration )
		{
			
			c_road_factor f1 = new c_road_factor();
			
			f1.type = FACTOR_TYPE.STRAIT;
			
			f1.power = 0.0f;
			f1.start_duration = 0.0f;
			f1.stop_duration = 0.0f;
			f1.end_duration = 0.0f;
			f1.total_duration = _duration;
			
			f1.start = y_length;
			ys.Add( f1 );
			y_cnt ++;
			y_length += f1.total_duration;
		}
		
		private void close_theme()
		{
			// Evens out the two axes after each road. For example, with x at 300 and y at 250,
			// length becomes 300 and a 50-long straight is added to y, so the next road starts at
			// the same point on both axes.
			length = Math.Max( x_length, y_length );
			if( x_length < length ) {
				add_xstrait( ( length - x_length ) );
				return;
			}
			if( y_length < length ) {
				add_ystrait( ( length - y_length ) );
				return;
			}
		}
		
		public bool add( string _name , int _timer )
		{
			c_raw_reader cr = new c_raw_reader();
			// The resource name is "road_" followed by the given name.
			cr.read( "road_"+_name );
			{
				string trimmed;
				string[] chunks;
				int n;
				
				
				foreach( var src in cr.lines ) {
					
					trimmed = src.Trim(); 
					if( trimmed.Equals( "" ) ) { continue; }
					chunks = trimmed.Split( ' ' ); 
					n = chunks.Length;
					
					if( n>0 && chunks[ 0 ].Equals( "#" ) ) { continue; }  /* " " comment " " */
					
					// A 10-token "t" line defines a theme. Its start is the track length before
					// this road, so every theme in one road file starts where that road starts.
					if( n==10 ) {
						if( chunks[ 0 ].Equals( "t" ) ) {
							var o = new c_road_theme();
							o.id = _name; 
							o.start = length;
							o.theme = Convert.ToInt32( chunks[ 1 ] );
							// The display name is the last token; it cannot contain spaces, and
							// get_name turns its underscores into spaces.
							o.name = chunks[ 9 ]; 
							o.min_diff = Convert.ToSingle( chunks[ 2 ] );
							o.max_diff = Convert.ToSingle( chunks[ 3 ] );
							o.spec_max = Convert.ToSingle( chunks[ 4 ] );
							o.fog_mul = Convert.ToSingle( chunks[ 5 ] );
							o.fog_r = Convert.ToSingle( chunks[ 6 ] );
							o.fog_g = Convert.ToSingle( chunks[ 7 ] );
							o.fog_b = Convert.ToSingle( chunks[ 8 ] );
							
							o.duration_millis = 0;
							o.timer = _timer;
							ts.Add( o );
							t_cnt ++;
						}
					} else if( n==5 ) {
						c_road_factor f1 = new c_road_factor();
						f1.type = FACTOR_TYPE.CURVE;
						
						// A 5-token "xc" or "yc" line is a curve with a power and three phases.
						// Its total length is the sum of the phases; for example, 10 + 20 + 10
						// gives 40.
						f1.power = Convert.ToSingle( chunks[ 1 ] );
						f1.start_duration = Convert.ToSingle( chunks[ 2 ] );
						f1.stop_duration = Convert.ToSingle( chunks[ 3 ] );
						f1.end_duration = Convert.ToSingle( chunks[ 4 ] );
						f1.total_duration = f1.start_duration + f1.stop_duration + f1.end_duration ;
						
						if( chunks[ 0 ].Equals( "xc" ) ) {
							f1.start = x_length;
							xs.Add( f1 );
							x_cnt ++;
							x_length += f1.total_duration ;
							
						} else if( chunks[ 0 ].Equals( "yc" ) ) {
							f1.start = y_length;
							ys.Add( f1 );
							y_cnt ++;
							y_length += f1.total_duration ;
						}
					} else if( n==2 ) {
						// A 2-token "xs" or "ys" line is a straight of the given length. Values
						// are parsed with Convert.ToSingle, which uses the current culture's
						// number format.
						if( chunks[ 0 ].Equals( "xs" ) ) {
							add_xstrait( Convert.ToSingle( chunks[ 1 ] ) );
							
						} else if( chunks[ 0 ].Equals( "ys" ) ) {
							add_ystrait( Convert.ToSingle( chunks[ 1 ] ) );
						}
					}
				}
			}
			cr.release();
			
			// Runs after every road, so length always equals the end of both axes once add
			// returns.
			close_theme();
			
			return false;
		}
		
		public void update( float _zpos_src )
		{
			float curr /* pos relative z */;
			
			float xsum = 0.0f;
			float dxsum = 0.0f;
			float ysum = 0.0f;
			float dysum = 0.0f;
			
			for( int r = 0 ; r < global.line_cnt ; r ++ ) {
				// Each screen line r samples the track at _zpos_src + r * line_depth.
				curr = _zpos_src + r * global.line_depth;
				
				// Each line's values are stored before that line's own factor is added, which
				// integrates twice: angle to slope to offset. With a constant angle a, dxs is 0,
				// a, 2a, 3a and xs is 0, 0, a, 3a.
				onscreen_xs[ r ] = xsum;
				onscreen_dxs[ r ] = dxsum ;
				onscreen_ys[ r ] = ysum;
				onscreen_dys[ r ] = dysum ;
				
				xsum += dxsum;
				dxsum += get_angle( curr );
				ysum += dysum;
				dysum += get_height( curr );
			}
		}
		
		public c_road_theme get_interpolled_theme( float _zpos, float opacity )
		{
			// An opacity of exactly 1 returns the current theme itself rather than a blend.
			if( opacity == 1.0f ) {
				return ( this.get_theme( _zpos ) );
			}
			
			int curr = -1;
			// Themes were appended in order of nondecreasing start, so the scan stops at the first
			// one that starts beyond _zpos.
			for( int r = 0 ; r < this.t_cnt ; r ++ ) {
				if( _zpos >= this.ts[ r ].start ) {
					curr = r;
				} else {
					break;
				}
			}
			
			// The first theme has no predecessor, so it is returned unblended.
			if( curr == 0 ) {
				return ( this.ts[ curr ] );
			} else if( curr > 0 ) {
				var o = this.ts[ curr - 1 ];
				var o2 = this.ts[ curr ];
				
				// Blends the previous theme toward the current one: 0 gives the previous values.
				// For example, min_diff 0.2 to 0.6 at opacity 0.25 gives 0.3. Only the seven
				// lighting and fog values are written.
				interpolled_theme.min_diff = o.min_diff + ( ( o2.min_diff - o.min_diff ) * opacity );
				interpolled_theme.max_diff = o.max_diff + ( ( o2.max_diff - o.max_diff ) * opacity );
				interpolled_theme.spec_max = o.spec_max + ( ( o2.spec_max - o.spec_max ) * opacity );
				interpolled_theme.fog_mul = o.fog_mul + ( ( o2.fog_mul - o.fog_mul ) * opacity );
				interpolled_theme.fog_r = o.fog_r + ( ( o2.fog_r - o.fog_r ) * opacity );
				interpolled_theme.fog_g = o.fog_g + ( ( o2.fog_g - o.fog_g ) * opacity );
				interpolled_theme.fog_b = o.fog_b + ( ( o2.fog_b - o.fog_b ) * opacity );

				return interpolled_theme; 
			}
			
			// Null when _zpos lies before the first theme or no themes are loaded.
			return null;
		}
		
		public c_road_theme get_theme( float _zpos )
		{
			int curr = -1;
			for( int r = 0 ; r < this.t_cnt ; r ++ ) {
				if( _zpos >= this.ts[ r ].start ) {
					curr = r;
				} else {
					break;
				}
			}

			// Returns the last theme whose start is at or before _zpos, or null if there is none.
			if( curr >= 0 ) { 
				return( this.ts[ curr ] ); 
			}
			
			return null;
		}
		
		public string get_name( float _zpos )
		{
			int curr = -1;
			for( int r = 0 ; r < this.t_cnt ; r ++ ) {
				if( _zpos >= this.ts[ r ].start ) {
					curr = r;
				} else {
					break;
				}
			}
			
			if( curr >= 0 ) {
				return this.ts[ curr ].name.Replace( "_", " " ) ;
			}
			
			return "";
		}
		
		public string get_lap( float _zpos )
		{
			int curr = -1;
			for( int r = 0 ; r < this.t_cnt ; r ++ ) {
				if( _zpos >= this.ts[ r ].start ) {
					curr = r;
				} else {
					break;
				}
			}
			
			if( curr >= 0 ) {
				string o = "";
				
				// Themes are counted as laps minus the prerace and postrace entries. With one
				// theme per road and t_cnt = 5, the result is "0/3" in prerace, "1/3" on the first
				// road and "3/3" in postrace, since the last theme is clamped.
				if( curr < this.t_cnt - 1 ) {
					o = ( curr )+"/"+( this.t_cnt - 2 );
				} else {
					o = ( this.t_cnt - 2 )+"/"+( this.t_cnt - 2 );
				}
				return o;
			}
			
			return "";
		}
		
		public float get_height( float _zpos )
		{
			float res = 0.0f;
			for( int r = 0 ; r < y_cnt ; r ++ ) {
				// Sums the factors whose half-open range [start, start + total_duration) contains
				// _zpos; where none does, the result is 0.
				if( _zpos >= ys[ r ].start && _zpos < ys[ r ].start + ys[ r ].total_duration ) {
					res += ys[ r ].get_factor( _zpos );
				}
			}
			return( res );
		}
		
		public float get_angle( float _zpos )
		{
			float res = 0.0f;
			for( int r = 0 ; r < x_cnt ; r ++ ) {
				if( _zpos >= xs[ r ].start && _zpos < xs[ r ].start + xs[ r ].total_duration ) {
					res += xs[ r ].get_factor( _zpos );
				}
			}
			return( res );
		}
		
		public float get_onscreen_height( float _zpos )
		{
			// The position is turned into a screen line index; positions outside the line_cnt
			// lines give 0.
			int i1 = (int)( Math.Floor( _zpos / global.line_depth ) );
			if( i1 >= global.line_cnt ) {
				return( 0.0f );
			} else if( i1 < 0 ) {
				return( 0.0f );
			}
			int i2 = i1+1;
			
			// The last line has no next line to blend with, so its stored value is returned as is.
			if( i2 >= global.line_cnt ) {
				return( onscreen_ys[ i1 ] );
			}
			return( onscreen_ys[ i1 ] + ( onscreen_ys[ i2 ] - onscreen_ys[ i1 ] ) * ( ( _zpos - i1 * global.line_depth ) / global.line_depth  ) );
			
		}
		
		public float get_onscreen_angle( float _zpos )
		{
			int i1 = (int)( Math.Floor( _zpos / global.line_depth ) );
			if( i1 >= global.line_cnt ) {
				return( 0.0f );
			}else if( i1 < 0 ) {
				return( 0.0f );
			}
			int i2 = i1+1;
			
			if( i2 >= global.line_cnt ) {
				return( onscreen_xs[ i1 ] );
			}
			return( onscreen_xs[ i1 ] + ( onscreen_xs[ i2 ] - onscreen_xs[ i1 ] ) * ( ( _zpos - i1 * global.line_depth ) / global.line_depth  ) );
		}
	}
}
