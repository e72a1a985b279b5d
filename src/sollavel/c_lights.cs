/*
 * Allocates one camera per light to serve as that light's viewpoint, plus an int array sized by
 * the shadow count; a count of zero or less leaves that array as it was.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_lights
	{
		private int light_cnt;
		private int shadow_cnt;

		private int[] shadow_texture_ids; /* for lights shadow */

		public c_camera[] lights;

		public void create( int _light_cnt, int _shadow_cnt )
		{
			light_cnt = _light_cnt;
			if( light_cnt > 0 )
			{
				lights = new c_camera[ light_cnt ];
				for( int i = 0 ; i < light_cnt ; i ++ )
				{
					lights[ i ] = new c_camera();
				}
			}
			
			shadow_cnt = _shadow_cnt;
			if( shadow_cnt > 0 ) { shadow_texture_ids = new int[ shadow_cnt ]; }
		}
	}
}
