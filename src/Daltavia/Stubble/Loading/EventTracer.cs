/*
 * Records timed events into an in-memory TraceData and writes them as JSON for trace viewers.
 * Start creates a fresh TraceData and restarts the stopwatch, so it must run before any Add or
 * Trace call, because those append to _data. StopAndSaveTo stops the clock and serializes whatever
 * was collected. Every event carries the same process id, the calling thread's managed id and a
 * microsecond timestamp relative to Start. Duration events are paired per thread, and async events
 * are paired by their id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Syvidor.Daltavia.Stubble.Loading.Models;

namespace Syvidor.Daltavia.Stubble.Loading
{
    /// <summary>
    /// Allows tracing information to later analyse bottlenecks or contention in the threadpool
    /// The file can be opened in `edge://tracing/` in the Microsoft Edge browser
    /// Or in the Firefox Profiler, in the Firefox browser
    /// </summary>
    internal class EventTracer
    {
        private readonly Stopwatch _stopWatch = new Stopwatch();

        private TraceData _data;

        /// <summary>
        /// Read once in the static constructor because the process id does not change during a run.
        /// </summary>
        private static readonly int ProcessId;

        private int ThreadId => Thread.CurrentThread.ManagedThreadId;
        /// <summary>
        /// Microseconds since Start, so 1.5 ms elapsed gives 1500. An int holds these values only
        /// up to about 2147 seconds of elapsed time.
        /// </summary>
        private int CurrentTimestamp => (int)(_stopWatch.Elapsed.TotalMilliseconds * 1000d);

        static EventTracer() => ProcessId = Process.GetCurrentProcess().Id;

        public void Start()
        {
            _data = new TraceData { CpuCount = Environment.ProcessorCount, CommandLine = Environment.CommandLine };
            _stopWatch.Restart();
        }

        public void AddDurationBegin(string name, string category = null)
        {
            var traceEvent = GetDurationBeginEvent(name, category);
            _data.AddEvent(traceEvent);
        }

        public void AddDurationEnd(string name, string category, Dictionary<string, object> arguments = null)
        {
            var traceEvent = GetDurationEndEvent(name, category, arguments);
            _data.AddEvent(traceEvent);
        }

        /// <summary>
        /// Overwrites the thread id so that an end recorded on one thread closes a begin recorded
        /// on another. Duration begin and end events are matched per thread.
        /// </summary>
        public void AddDurationEnd(string name, string category, int threadId, Dictionary<string, object> arguments = null)
        {
            var traceEvent = GetDurationEndEvent(name, category, arguments);
            traceEvent.Tid = threadId;
            _data.AddEvent(traceEvent);
        }

        public void AddAsyncBegin(string name, int id, string category = null)
        {
            var traceEvent = GetAsyncBeginEvent(name, category, id);
            _data.AddEvent(traceEvent);
        }

        public void AddAsyncEnd(string name, int id, string category = null, Dictionary<string, object> arguments = null)
        {
            var traceEvent = GetAsyncEndEvent(name, category, id, arguments);
            _data.AddEvent(traceEvent);
        }

        /// <summary>
        /// The scope gets this tracer along with the name and category. IoManager wraps it in a
        /// using statement and attaches arguments with WithArgument.
        /// </summary>
        public ITracingScope TraceDuration(string name, string category = null)
        {
            return new DurationScope(this, name, category);
        }

        public ITracingScope TraceAsync(string name, int id, string category = null)
        {
            return new AsyncScope(this, name, id, category);
        }

        public void StopAndSaveTo(string jsonPath)
        {
            _stopWatch.Stop();
            var jsonString = JsonConvert.SerializeObject(_data);
            File.WriteAllText(jsonPath, jsonString);
        }

        /// <summary>
        /// "B" and "E" are the Trace Event Format phases for duration begin and end. "b" and "e"
        /// below are its async begin and end phases, which also carry the id that links a pair.
        /// </summary>
        private TraceEvent GetDurationBeginEvent(string name, string category) => GetBaseEvent(name, category).WithPhase("B");

        private TraceEvent GetDurationEndEvent(string name, string category, Dictionary<string, object> args)
        {
            return GetBaseEvent(name, category, args).WithPhase("E");
        }

        private TraceEvent GetAsyncBeginEvent(string name, string category, int id)
        {
            return GetBaseEvent(name, category).WithPhase("b").WithId(id);
        }

        private TraceEvent GetAsyncEndEvent(string name, string category, int id, Dictionary<string, object> args)
        {
            return GetBaseEvent(name, category, args).WithPhase("e").WithId(id);
        }

        private TraceEvent GetBaseEvent(string name, string category, Dictionary<string, object> args = null)
        {
            // An empty argument dictionary is stored as null, the same as passing none.
            return new TraceEvent
            {
                Name = name,
                Category = category,
                Timestamp = CurrentTimestamp,
                Pid = ProcessId,
                Tid = ThreadId,
                Arguments = args != null && args.Any() ? args : null,
            };
        }
    }
}
