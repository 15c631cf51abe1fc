/*
 * Keeps the lifecycle handler delegates found on each hook object and calls them when OnLoading,
 * OnFileChanged or OnGraphsSuspending is raised. A handler is found through
 * Reflection.GetDynamicMethodDelegateOrDefault by the event's name. If a handler throws, the
 * exception is logged and the remaining handlers still run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Syvidor.Daltavia.Stubble.Playback.Models;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.ExtensionPoints
{
	[ComVisible(false)]
	public class LifeCycleEvents
	{
		public LifeCycleEvents(ILog log) => _log = log;

		/// <summary>
		/// Every event kind is checked for a handler. After that, only this hook's own
		/// OnAddOrUpdate handler runs, with no arguments, and it is not sent to other hooks.
		/// </summary>
		public void AddHook(object hookObj)
		{
			foreach ( EventType evtType in Enum.GetValues(typeof(EventType)) )
				TryToRegisterEventTypeHandler(hookObj, evtType);
			CallAnyHandlerOf(hookObj, EventType.OnAddOrUpdate);
		}

		/// <summary>
		/// Hooks are matched by full type name rather than Type identity, so instances whose types
		/// only share the same full name are removed as well.
		/// </summary>
		public void RemoveHooksFor(Type hookObjType)
		{
			_hookToData.Keys
				.Where(obj => obj.GetType().FullName == hookObjType.FullName)
				.ToList()
				.ForEach(obj => _hookToData.Remove(obj));
		}

		public void OnLoading() => RunHandlersFor(EventType.OnLoading);

		public void OnFileChanged(string filePath) => RunHandlersFor(EventType.OnFileChanged, filePath);

		/// <summary>
		/// The cast to object makes the array a single argument, rather than letting params expand
		/// it into several arguments.
		/// </summary>
		public void OnGraphsSuspending(IGraphIntrospection[] graphs) => RunHandlersFor(EventType.OnGraphsSuspending, (object)graphs);

		private void CallAnyHandlerOf(object hookObj, EventType type, params object[] arguments)
		{
			if ( _hookToData.TryGetValue(hookObj, out var list) )
				list.Where(d => d.Type == type).ToList().ForEach(d => CallHandler(d, arguments));
		}

		private void RunHandlersFor(EventType type, params object[] arguments) =>
			GetDataFor(type).ForEach(d => CallHandler(d, arguments));

		/// <summary>
		/// Handlers from all hooks are flattened into one list; their order across hooks follows
		/// the dictionary's enumeration.
		/// </summary>
		private List<LifeCycleData> GetDataFor(EventType type) =>
			_hookToData.SelectMany(v => v.Value).Where(data => data.Type == type).ToList();

		private void TryToRegisterEventTypeHandler(object hookObj, EventType evtType)
		{
			var handler = Reflection.GetDynamicMethodDelegateOrDefault(hookObj, evtType.ToString());
			if ( handler != null )
			{
				var data = new LifeCycleData { Type = evtType, Handler = handler, HookType = hookObj.GetType() };
				AppendLifeCycleData(hookObj, data);
			}
		}

		private void AppendLifeCycleData(object hookObj, LifeCycleData data)
		{
			if ( !_hookToData.TryGetValue(hookObj, out var list) )
			{
				list = new List<LifeCycleData>();
				_hookToData[hookObj] = list;
			}

			list.Add(data);
		}

		/// <summary>
		/// DynamicInvoke uses the arguments array as the parameter list. A handler whose signature
		/// does not fit fails here and is only logged.
		/// </summary>
		private void CallHandler(LifeCycleData data, object[] arguments)
		{
			try
			{
				data.Handler.DynamicInvoke(arguments);
			}
			catch ( Exception exc )
			{
				_log.Error(
					$"Unable to call handler for event type {data.Type} on hook object of type {data.HookType.AssemblyQualifiedName}: {exc.Message}");
			}
		}

		private struct LifeCycleData
		{
			public EventType Type { get; set; }
			public Delegate Handler { get; set; }
			public Type HookType { get; set; }
		}

		private enum EventType
		{
			OnLoading,
			OnAddOrUpdate,
			OnFileChanged,
			OnGraphsSuspending
		}

		private readonly ILog _log;
		/// <summary>
		/// The dictionary is keyed by hook instance, so adding the same object twice appends its
		/// handlers to the same list a second time.
		/// </summary>
		private readonly Dictionary<object, List<LifeCycleData>> _hookToData = new Dictionary<object, List<LifeCycleData>>();
	}
}
