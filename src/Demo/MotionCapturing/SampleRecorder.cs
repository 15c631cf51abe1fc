/*
 * Collects time-stamped float samples in a list kept sorted by Time, with each time appearing at
 * most once. Sample compares by Time alone, which the binary search in Insert relies on. Samples
 * exposes the live list read-only, and GetValuesWhere returns the matching values in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Syvidor.Demo.MotionCapturing
{
    public class SampleRecorder
    {
        private readonly List<Sample> _samples = new List<Sample>();
        private readonly bool _useTouchRecording;
        public IReadOnlyList<Sample> Samples => _samples;

        public SampleRecorder(bool useTouchRecording)
        {
            _useTouchRecording = useTouchRecording;
        }

        public void Clear()
        {
            _samples.Clear();
        }

        public void Insert(Sample sample, bool isDefaultValue)
        {
            // don't insert a default value if no sample exists yet
            if (_useTouchRecording && isDefaultValue && !_samples.Any())
                return;

            // A hit means an equal Time, so the new sample, value included, replaces the old one.
            // A miss returns the complement of the insert point: inserting 0.7 into times 0, 0.5
            // and 1 returns -3, and ~(-3) is 2.
            var index = _samples.BinarySearch(sample);
            if (index >= 0)
            {
                _samples[index] = sample;
                return;
            }

            var insertAt = ~index;
            _samples.Insert(insertAt, sample);
        }

        public float[] GetValuesWhere(Func<Sample, bool> predicate)
        {
            return _samples.Where(predicate).Select(s => s.Value).ToArray();
        }

    }

    public struct Sample : IComparable<Sample>
    {
        public double Time { get; set; }
        public float Value { get; set; }

        public Sample(double time, float value)
        {
            Time = time;
            Value = value;
        }

        public int CompareTo(Sample other)
        {
            return Time.CompareTo(other.Time);
        }
        
    }
}
