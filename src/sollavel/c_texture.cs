/*
 * Holds one Texture2D loaded from a PNG under /Application/res/ and keeps global.texture_memory as
 * a running estimate of 4 bytes per pixel.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_texture
	{
		public Texture2D texture;

		public c_texture()
		{
			texture=null;
		}

		public  void load(string _name,bool _is_nearest)
		{
			texture=new Sce.PlayStation.Core.Graphics.Texture2D("/Application/res/"+_name+".png",false);
			if(_is_nearest)texture.SetFilter(TextureFilterMode.Nearest);

			// For example, a 256x128 image adds 256*128*4 = 131,072 bytes.
			sollavel.global.texture_memory+=texture.Width*texture.Height*4;
		}

		public  void load_noscale_noclamp(string _name,bool _is_nearest)
		{
			texture=new Sce.PlayStation.Core.Graphics.Texture2D("/Application/res/"+_name+".png",false);
			if(_is_nearest)texture.SetFilter(TextureFilterMode.Nearest);
			// Repeat wrapping makes texture coordinates outside 0 to 1 tile the image.
			texture.SetWrap(TextureWrapMode.Repeat);

			sollavel.global.texture_memory+=texture.Width*texture.Height*4;
		}

		public  void load_noscale(string _name,bool _is_nearest)
		{
			texture=new Sce.PlayStation.Core.Graphics.Texture2D("/Application/res/"+_name+".png",false);
			if(_is_nearest)texture.SetFilter(TextureFilterMode.Nearest);

			sollavel.global.texture_memory+=texture.Width*texture.Height*4;
		}
		
		public  void release()
		{
			// Subtracts the same estimate that was added at load; a second call does nothing
			// because texture is already null.
			if(texture!=null)
			{
				sollavel.global.texture_memory-=texture.Width*texture.Height*4;
				texture.Dispose();
			}
			texture=null;
		}
		
	}
}
