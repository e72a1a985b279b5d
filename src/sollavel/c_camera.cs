/*
 * Builds a perspective projection and a look-at view matrix from an eye, a target and an up
 * vector, and keeps both matrices in public fields for other code to read.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_camera
	{
		private float near = 1.0f;
		private float far = 512.0f;
		private float fov = 45.0f;
		
		public Vector3 eye = new Vector3();
		public Vector3 lookat = new Vector3();
		public Vector3 up = new Vector3();
		
		public Matrix4 view_matrix = new Matrix4();
		public Matrix4 projection_matrix = new Matrix4();
		
		public void set_view( float _eye_x, float _eye_y, float _eye_z, float _lookat_x, float _lookat_y, float _lookat_z, float _up_x, float _up_y, float _up_z )
		{
			// The projection is rebuilt on every call from the fixed fov, near and far values and
			// the current internal width-to-height ratio, so a resolution change takes effect at
			// the next call.
			Matrix4.Perspective(fov, (float)global.internal_width / global.internal_height, near, far, out projection_matrix );
			
			eye.X = _eye_x;
			eye.Y = _eye_y;
			eye.Z = _eye_z;
			
			lookat.X = _lookat_x;
			lookat.Y = _lookat_y;
			lookat.Z = _lookat_z;
			
			up.X = _up_x;
			up.Y = _up_y;
			up.Z = _up_z;
			
			Matrix4.LookAt(ref eye, ref lookat, ref up, out view_matrix );
		}
	}
}
