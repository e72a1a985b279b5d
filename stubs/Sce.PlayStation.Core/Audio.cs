// Stands in for the handheld SDK (Sce.PlayStation.Core.Audio): there is no sound device here, so players keep
// their settings and play nothing. A missing file throws FileNotFoundException, as on the host.

using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	public class Sound : IDisposable
	{
		public Sound(string path)
		{
			if (!File.Exists(path)) throw new FileNotFoundException("sound not found", path);
		}

		public SoundPlayer CreatePlayer() { return new SoundPlayer(); }
		public void Dispose() { }
	}

	public class SoundPlayer : IDisposable
	{
		public float Volume { get; set; } = 1f;
		public float PlaybackRate { get; set; } = 1f;
		public bool Loop { get; set; }

		public void Play() { }
		public void Stop() { }
		public void Dispose() { }
	}

	public class Bgm : IDisposable
	{
		public Bgm(string path)
		{
			if (!File.Exists(path)) throw new FileNotFoundException("music not found", path);
		}

		public BgmPlayer CreatePlayer() { return new BgmPlayer(); }
		public void Dispose() { }
	}

	public class BgmPlayer : IDisposable
	{
		public bool Loop { get; set; }

		public void Play() { }
		public void Pause() { }
		public void Resume() { }
		public void Stop() { }
		public void Dispose() { }
	}
}
