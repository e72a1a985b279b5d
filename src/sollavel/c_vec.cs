/*
 * A three-float vector with in-place normalization and two cross product forms: one writes into
 * another vector, the other overwrites this one.
 */
using System;

namespace sollavel
{
	public class c_vec
	{
		public float x;
		public float y;
		public float z;
		
		public c_vec()
		{
			x = y = z = 0.0f;
		}
		
		
		public void normalize()
		{
			// A zero-length vector divides by zero here and gives non-finite components.
			float r = ( float )( 1.0 / Math.Sqrt( x*x + y*y + z*z ) );
			x *= r;
			y *= r;
			z *= r;
		}
		
		public void cross( c_vec _dest, c_vec _src )
		{
			// Writes this × _src into _dest and leaves this and _src unchanged.
			_dest.x = y * _src.z - z * _src.y ;
			_dest.y = z * _src.x - x * _src.z ;
			_dest.z = x * _src.y - y * _src.x ;
		}
		
		public void self_cross( c_vec _src )
		{
			// Temporaries hold all three results before any field is overwritten, so each
			// component uses the original x, y and z.
			float nx = y * _src.z - z * _src.y ;
			float ny = z * _src.x - x * _src.z ;
			float nz = x * _src.y - y * _src.x ;
			
			x = nx;
			y = ny;
			z = nz;
		}
	}
}
