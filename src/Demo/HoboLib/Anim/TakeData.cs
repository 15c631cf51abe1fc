/*
 * Binds a list of tracks to one NullObject. On AnimateTo it samples each track at a time, scales
 * the sample by a weight and writes it to the matching object parameter, either overwriting the
 * parameter or adding to it. It also keeps its own per-parameter value and touched arrays, and
 * AddTrack marks the touched entry for each track's target.
 */
using System.Collections.Generic;
using Syvidor.Demo.HoboLib.Objects;

namespace Syvidor.Demo.HoboLib.Anim
{
    public class TakeData
    {
        List<Track> _tracks;
        float[] _parameters;
        bool[] _touched;

        public NullObject TargetObject { get; private set; }

        public TakeData(NullObject obj)
        {
            TargetObject = obj;
            // Count is 32, so each array has one slot for every parameter index from 0 to 31.
            _parameters = new float[(int)ObjectParameters.Count];
            _touched = new bool[(int)ObjectParameters.Count];
            for (int i = 0; i < _touched.Length; ++i)
                _touched[i] = false;
            _tracks = new List<Track>();
        }

        void SetParameter(ObjectParameters param, float value)
        {
            _parameters[(int)param] = value;
            _touched[(int)param] = true;
        }

        public float GetParameter(ObjectParameters param)
        {
            return _parameters[(int)param];
        }

        public bool IsParameterChanged(ObjectParameters param)
        {
            return _touched[(int)param];
        }

        public void AddTrack(Track track)
        {
            _tracks.Add(track);
            _touched[(int)track.Target] = true;
        }

        public void AnimateTo(float time, float Weight, bool replace)
        {
            foreach(var t in _tracks)
            {
                // None shares value 0 with ParentID, so tracks targeting ParentID are skipped as
                // well.
                if (t.Target == ObjectParameters.None)
                    continue;
                // Example: a track value of 2.0 at weight 0.5 gives 1.0. With replace false that
                // 1.0 is added to the object's current value, which lets several takes blend into
                // one parameter.
                float v = t.GetValueAt(time) * Weight;
                if(replace)
                    TargetObject.SetParameter(t.Target, v);
                else
                    TargetObject.SetParameter(t.Target, TargetObject.GetParameter(t.Target) + v);
            }
        }
    }
}
