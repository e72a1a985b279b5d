/*** c_fade ***/

namespace sollavel
{
	/// <summary>
	/// Runs one opacity fade at a time, with an optional pause before it. set_fade arms the fade,
	/// and update is then called each frame with the elapsed milliseconds to move opacity and
	/// report the phase.
	/// </summary>
	public class c_fade
	{
		/*** Public ***/

		// opacity

		public float opacity = 1.0f;

		// direction

		public FADE fade_direction;

		/*** Private ***/

		// fading

		private float fade_remaining;
		/// <summary>
		/// fade_remaining counts down from 60 to 0, and fade_speed is how many of those units pass
		/// per millisecond.
		/// </summary>
		private float fade_speed;

		// wait (before or at the end of fading)

		private float wait_remaining;
		private float wait_speed;

		/*** Public ***/

		public void reset()
		{
			fade_remaining = fade_speed = wait_remaining = wait_speed = 0.0f;
		}

		public void set_fade(FADE _direction, float _sec, float _wait_sec)
		{
			// // set variables

			fade_direction = _direction;
			fade_remaining = 60.0f;
			// The 60 units are spread over _sec * 1000 ms. For example, _sec = 0.25 gives 0.24 per
			// ms, so 250 ms of updates empties it.
			fade_speed = 60.0f * 0.001f / _sec;

			// wait

			if(_wait_sec > 0.0f)
			{
				wait_remaining = 60.0f;
				wait_speed = 60.0f * 0.001f / _wait_sec;
			}
			else
			{
				// (no wait)

				wait_remaining = 0.0f;
				wait_speed = 100.0f; // so we can simply use wait_remaining <= 0 in the process
			}

			// simple default for opacity

			if(fade_direction == FADE.IN)
			{
				// The opacity starts at the fade's starting value, so frames spent WAITING already
				// draw fully hidden (IN) or fully shown (OUT).
				opacity = 0.0f;
			}
			else if(fade_direction == FADE.OUT)
			{
				opacity = 1.0f;
			}
		}

		/*** Public ***/

		public FADE_STATUS update(long _time_difference)
		{
			// // wait

			if(wait_remaining > 0.0f)
			{
				// A wait step uses the whole frame: fading begins on the next call, even if the
				// wait overshot zero.
				wait_remaining -= wait_speed * _time_difference;

				if(wait_remaining <= 0.0f)
				{
					wait_remaining = 0.0f;
				}

				return FADE_STATUS.WAITING;
			}

			// // fade

			if(fade_remaining > 0.0f)
			{
				fade_remaining -= fade_speed * _time_difference;

				if(fade_direction == FADE.IN)
				{
					// For example, fading in over 0.25 s: after 125 ms fade_remaining is 30, so
					// opacity is 0.5.
					opacity = 1.0f - (fade_remaining / 60.0f);
				}
				else if(fade_direction == FADE.OUT)
				{
					opacity = fade_remaining / 60.0f;
				}

				// normalize

				if(opacity > 1.0f)
				{
					opacity = 1.0f;
				}
				else if(opacity < 0.0f)
				{
					opacity = 0.0f;
				}

				if(fade_remaining <= 0.0f)
				{
					fade_remaining = 0.0f;

					// ENDING is returned only on the frame that reaches zero. Later calls return
					// STOPPED.
					return FADE_STATUS.ENDING;
				}
				else
				{
					return FADE_STATUS.FADING;
				}
			}
			else
			{
				return FADE_STATUS.STOPPED;
			}
		}
	}
}
