/*
 * A keyframe curve for one object parameter. Keys are appended and must be in ascending Time
 * order, because GetValueAt uses binary search to find the pair that brackets a time. It clamps
 * outside the key range, and inside it holds, interpolates linearly or evaluates Bezier handles
 * according to the first key of the pair.
 */
using System.Collections.Generic;
using Syvidor.Demo.HoboLib.Math;
using Syvidor.Demo.HoboLib.Objects;

namespace Syvidor.Demo.HoboLib.Anim
{
    public class Track
    {
        List<Key> _keys = new List<Key>();
        
        public ObjectParameters Target { get; set; }
        
        public Track() { }

        public void Add(Key key)
        {
            _keys.Add(key);
        }

        public float GetValueAt(float time)
        {
            // Needs at least one key, since an empty list throws here. Times before the first key
            // return its value.
            if (time < _keys[0].Time)
                return _keys[0].Value;
            if (time >= _keys[_keys.Count - 1].Time)
                return _keys[_keys.Count - 1].Value;

            // binary search
            int lo = 0;
            // Searches segment indices 0 to Count-2, where segment mid runs from key mid to key
            // mid+1. With a single key, the two clamps above have already returned.
            int hi = _keys.Count - 2;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                Key k1 = _keys[mid];
                Key k2 = _keys[mid + 1];
                if (time < k1.Time)
                    hi = mid - 1;
                else if (time > k2.Time)
                    lo = mid + 1;
                else // k1.Time <= time <= k2.Time
                {
                    // Example: keys at times 1.0 and 3.0 with time 1.5 give ratio 0.25. Linear
                    // values 4 and 8 then yield 4 + 0.25*4 = 5.
                    float ratio = (time - k1.Time) / (k2.Time - k1.Time);
                    if(k1.Interpolation == Interpolation.Spline)
                    {
                        float lt = k1.Time + k1.TimeRight;
                        float lv = k1.Value + k1.ValueRight;
                        float rt = k2.Time + k2.TimeLeft;
                        float rv = k2.Value + k2.ValueLeft;
                        // The linear ratio goes through Interpolator.Bezier over the time handles
                        // and is rescaled into the k1-to-k2 span. That remapped ratio is then the
                        // parameter for the Bezier over the value handles.
                        ratio = (Interpolator.Bezier(k1.Time, lt, rt, k2.Time, ratio) - k1.Time) / (k2.Time - k1.Time);
                        return Interpolator.Bezier(k1.Value, lv, rv, k2.Value, ratio);
                    }
                    else if(k1.Interpolation == Interpolation.Linear)
                    {
                        return k1.Value + ratio * (k2.Value - k1.Value);
                    }
                    else
                    {
                        // At a time equal to an inner key, the search can pick the segment that
                        // ends there. Example: keys at 0, 1 and 2 with time 1 stop at mid 0, so
                        // Step returns key 0's value.
                        return k1.Value;
                    }
                }
            }

            return 0;
        }
    }
}
