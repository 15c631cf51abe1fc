/*
 * Disposable tracing scopes: the constructor records a begin event on the EventTracer and Dispose
 * records the matching end event. DurationScope ties its end event to the thread that created it.
 * AsyncScope pairs begin and end by an id. Arguments can be attached before disposal.
 */
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace Syvidor.Daltavia.Stubble.Loading
{
    readonly struct DurationScope : ITracingScope
    {
        private readonly EventTracer _tracer;

        private readonly string _name;
        private readonly string _category;
        private readonly int _threadId;

        public DurationScope(EventTracer tracer, string name, string category = null)
        {
            _tracer = tracer;
            _name = name;
            _category = category;
            Arguments = new Dictionary<string, object>();
            // Captures the creating thread so the end event pairs with its begin even if Dispose
            // runs elsewhere after an await.
            _threadId = Thread.CurrentThread.ManagedThreadId;
            _tracer.AddDurationBegin(name, category);
        }

        public void Dispose() => _tracer.AddDurationEnd(_name, _category, _threadId, Arguments);

        public Dictionary<string, object> Arguments { get; }

        /// <summary>
        /// Both structs share a reference to one dictionary, so arguments added through the
        /// returned boxed copy are still seen by Dispose on the original. A duplicate name makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        public ITracingScope WithArgument(string name, object value)
        {
            Arguments.Add(name, value);
            return this;
        }
    }

    readonly struct AsyncScope : ITracingScope
    {
        private readonly EventTracer _tracer;

        private readonly string _name;
        private readonly int _id;
        private readonly string _category;

        public AsyncScope(EventTracer tracer, string name, int id, string category = null)
        {
            _tracer = tracer;
            _name = name;
            _id = id;
            _category = category;
            Arguments = new Dictionary<string, object>();
            _tracer.AddAsyncBegin(name, id, category);
        }

        /// <summary>
        /// Only name, id and category are passed to AddAsyncEnd; the Arguments dictionary is not
        /// part of this call.
        /// </summary>
        public void Dispose() => _tracer.AddAsyncEnd(_name, _id, _category);
        
        public Dictionary<string, object> Arguments { get; }

        public ITracingScope WithArgument(string name, object value)
        {
            Arguments.Add(name, value);
            return this;
        }
    }
}
