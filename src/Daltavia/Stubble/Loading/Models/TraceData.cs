using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Newtonsoft.Json;

namespace Syvidor.Daltavia.Stubble.Loading.Models
{
    /// <summary>
    ///     Root data model as expected by Chrome DevTools.
    /// </summary>
    [ComVisible(false)]
    public class TraceData
    {
        /// <summary>
        /// The property names follow the Chrome trace event JSON format, with "traceEvents" as the
        /// root array.
        /// </summary>
        [JsonProperty("traceEvents")]
        public TraceEvent[] Events
        {
            // Returns a snapshot. Events added later are not in it, and changing the array leaves
            // the queue untouched.
            get => _events.ToArray();
            set
            {
                // Replaces the queue entirely, as during deserialization. A null value throws
                // ArgumentNullException from ToList.
                _events = new ConcurrentQueue<TraceEvent>();
                value.ToList().ForEach(_events.Enqueue);
            }
        }

        /// <summary>
        /// A count of 0 is left out of the JSON.
        /// </summary>
        [JsonProperty("cpu_count", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int CpuCount { get; set; }

        /// <summary>
        /// A null command line is left out of the JSON.
        /// </summary>
        [JsonProperty("command_line", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string CommandLine { get; set; }

        /// <summary>
        /// A concurrent queue lets loader threads add events without a lock while keeping insertion
        /// order.
        /// </summary>
        private ConcurrentQueue<TraceEvent> _events = new ConcurrentQueue<TraceEvent>();

        public void AddEvent(TraceEvent evt) => _events.Enqueue(evt);
    }

    /// <summary>
    ///     An event as expected by Chrome DevTools.
    /// </summary>
    [ComVisible(false)]
    public class TraceEvent
    {
        /// <summary>Name of the event</summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>Event categories separated by comma</summary>
        [JsonProperty("cat")]
        public string Category { get; set; }

        /// <summary>Phase in which the event is emitted</summary>
        [JsonProperty("ph")]
        public string Phase { get; set; }

        /// <summary>Timestamp in microseconds</summary>
        [JsonProperty("ts")]
        public int Timestamp { get; set; }

        /// <summary>Process id</summary>
        [JsonProperty("pid")]
        public int Pid { get; set; }

        /// <summary>Thread id</summary>
        [JsonProperty("tid")]
        public int Tid { get; set; }

        /// <summary>Duration in microseconds</summary>
        [JsonProperty("dur", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Duration { get; set; }

        /// <summary>Event id (for async events only)</summary>
        [JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int Id { get; set; }

        /// <summary>Arguments of this event</summary>
        [JsonProperty("args", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Dictionary<string, object> Arguments { get; set; }

        /// <summary>
        /// The fluent setters change and return this same instance, so every holder of the event
        /// sees the change.
        /// </summary>
        public TraceEvent WithPhase(string phase)
        {
            Phase = phase;
            return this;
        }

        /// <summary>
        /// An id of 0 equals the default and is left out of the JSON.
        /// </summary>
        public TraceEvent WithId(int id)
        {
            Id = id;
            return this;
        }
    }
}
