/*
 * Stores one recorded curve for a node pin as a sample list kept in sorted order, so binary search
 * can both place new samples and find the held value at a time. InsertSamples overwrites a whole
 * span, and each change through it or the Samples setter refreshes Start and End. For JSON the
 * list is flattened into the parallel Times and Values arrays before writing and rebuilt from them
 * after reading, and both arrays are cleared afterwards.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;

namespace Syvidor.Demo.MotionCapturing
{
    public class MotionCaptureTrack
    {
        public string NodeName { get; set; }
        public string PinName { get; set; }
        public bool IsEnabled { get; set; }

        public double[] Times { get; set; }
        public float[] Values { get; set; }

        [JsonIgnore]
        public Sample[] Samples
        {
            // Returns a copy, so editing the array leaves the track unchanged; the setter keeps
            // the given order without sorting.
            get => _samples.ToArray();
            set
            {
                _samples.Clear();
                _samples.AddRange(value);
                UpdateSampleRange();
            }
        }

        [JsonIgnore]
        public double Start { get; private set; }

        [JsonIgnore]
        public double End { get; private set; }

        private readonly List<Sample> _samples = new List<Sample>();

        public void InsertSamples(IReadOnlyList<Sample> samples)
        {
            if (!samples.Any()) return;
            double start = samples.First().Time;
            double end = samples.Last().Time;
            // Drops every existing sample whose time lies in the inclusive span from the first to
            // the last given sample, so the batch replaces that stretch instead of interleaving;
            // this takes the input to be in time order.
            ClearRange(start, end);

            samples.ToList().ForEach(Insert);
            UpdateSampleRange();
        }

        public bool TryGetSampleAt(double time, out Sample sample)
        {
            sample = new Sample {Time = time};
            // Outside the recorded range, or on an empty track, this returns false, and Value keeps
            // its default.
            if (_samples.Count == 0 || time < Start || time > End)
                return false;

            int insertIdx = _samples.BinarySearch(sample);
            // A miss yields the complement of the insertion point, and stepping back one picks the
            // sample before the requested time, so the last value is held rather than
            // interpolated; an insertion point of 2 reads index 1.
            if (insertIdx < 0)
                insertIdx = System.Math.Max(0, ~insertIdx - 1);

            var left = _samples[insertIdx];
            sample.Value = left.Value;

            return true;
        }

        public float[] GetValuesWhere(System.Func<Sample, bool> predicate)
            => _samples.Where(predicate).Select(s => s.Value).ToArray();

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Zip stops at the shorter array, so extra times or values are dropped.
            Samples = Times.Zip(Values, (t, v) => new Sample(t, v)).ToArray();
            Times = null;
            Values = null;
        }

        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            Times = Samples.Select(s => s.Time).ToArray();
            Values = Samples.Select(s => s.Value).ToArray();
        }

        [OnSerialized]
        internal void OnSerialized(StreamingContext context)
        {
            Times = null;
            Values = null;
        }

        private void UpdateSampleRange()
        {
            if (_samples.Any())
            {
                Start = _samples.Min(s => s.Time);
                End = _samples.Max(s => s.Time);
            }
            else
            {
                Start = End = 0.0;
            }
        }

        private void ClearRange(double start, double end)
        {
            var filtered = _samples.Where(s => s.Time < start || s.Time > end).ToArray();
            Samples = filtered;
        }

        private void Insert(Sample sample)
        {
            int insertIdx = _samples.BinarySearch(sample);
            if (insertIdx >= 0)
            {
                _samples[insertIdx] = sample;
            }
            else
            {
                insertIdx = ~insertIdx;
                _samples.Insert(insertIdx, sample);
            }
        }
    }
}
