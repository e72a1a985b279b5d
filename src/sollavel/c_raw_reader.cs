/*
 * Reads a text resource from the application's res folder, one list entry per line, and keeps a
 * running count of the lines read.
 */
using System.IO;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

namespace sollavel
{
	public class c_raw_reader
	{
		public List<string> lines = new List<string>();
		public int cnt = 0;

		public void read( string _str )
		{
			// Clearing first makes each read replace earlier contents rather than append to them.
			release();
			
			// The name gets a .txt suffix; if the file is missing, the StreamReader constructor
			// throws and the exception reaches the caller.
			using (var reader = new StreamReader( "/Application/res/"+_str+".txt" ))
            {
                string line;
                
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add( line );
                    this.cnt ++;
                }
            }
		}
		
		public void release()
		{
			lines.Clear();
			cnt = 0;
		}
	}
}
