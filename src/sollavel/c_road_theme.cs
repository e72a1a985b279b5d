/*
 * Holds plain data for road sections and a per-distance curve profile. For CURVE, get_factor ramps
 * quadratically from 0 up to power over start_duration, holds power for stop_duration, then falls
 * quadratically back to 0 over end_duration; STRAIT and any position outside these spans give 0.
 */
using System;

namespace sollavel
{
    /// <summary>
    /// One road section. update compares id with "prerace" and "postrace", adds timer to the
    /// countdown, and writes the last lap's time into duration_millis.
    /// </summary>
    public class c_road_theme
    {
        public float start;
        public int theme;
        public string id;
        public string name;
        public float min_diff;
        public float max_diff;
        public float spec_max;
        public float fog_r;
        public float fog_g;
        public float fog_b;
        public float fog_mul;
        public long timer;
        public long duration_millis;
    }

    /// <summary>
    /// A segment of the road profile beginning at start and covering total_duration along z.
    /// </summary>
    public class c_road_factor
    {
        public float power;
        public float start;
        public float start_duration;
        public float stop_duration;
        public float end_duration;
        public float total_duration;
        public FACTOR_TYPE type;

        /// <summary>
        /// Returns the factor at _zpos. With start 100, start_duration 10 and power 2, zpos 105
        /// gives 2 × 0.5² = 0.5, and any zpos from 110 until the hold ends gives 2.
        /// </summary>
        public float get_factor(float _zpos)
        {
            switch (type)
            {
                case FACTOR_TYPE.CURVE:
                    if (_zpos < start)
                    {
                        return 0f;
                    }
                    else
                    {
                        if (power == 0f)
                        {
                            return 0f;
                        }
                        else if (_zpos >= start && _zpos < start + start_duration)
                        {
                            float diff = _zpos - start;
                            return (float)(power * Math.Pow((diff / start_duration), 2));
                        }
                        else if (_zpos >= start + start_duration && _zpos < start + start_duration + stop_duration)
                        {
                            return power;
                        }
                        else if (_zpos >= start + start_duration + stop_duration && _zpos < start + total_duration)
                        {
                            // diff counts distance from the end of the hold. With end_duration 20,
                            // being 10 units in gives 2 × (10/20)² = 0.5, reaching 0 at the end.
                            float diff = _zpos - (start + start_duration + stop_duration);
                            float diff_max = end_duration;
                            return (float)(power * Math.Pow(((diff_max - diff) / diff_max), 2));
                        }
                    }
                    break;
                // A straight segment yields 0 on every path.
                case FACTOR_TYPE.STRAIT:
                    if (_zpos < start)
                    {
                        return 0f;
                    }
                    else
                    {
                        if (power == 0f)
                        {
                            return 0f;
                        }
                        else if (_zpos >= start && _zpos < start + total_duration)
                        {
                            return 0f;
                        }
                    }
                    break;
            }
            return 0f;
        }
    }
}
