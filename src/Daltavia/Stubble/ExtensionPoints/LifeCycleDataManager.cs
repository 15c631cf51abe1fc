/*
 * Applies a set of type changes to a LifeCycleEvents registry. Hook types that were removed or
 * modified lose their registered hooks, and hook types that were added or modified get a new
 * instance from ObjectActivator, which is then registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.ExtensionPoints
{
	[ComVisible(false)]
	public class LifeCycleDataManager
	{
		public LifeCycleDataManager(LifeCycleEvents events, ILog log, params object[] services)
		{
			Events = events;
			_activator = new ObjectActivator(log, services);
		}

		private readonly ObjectActivator _activator;

		public LifeCycleEvents Events { get; }

		public void UpdateData(IEnumerable<Type> added, IEnumerable<Type> removed, IEnumerable<Type> modified)
		{
			// The modified types are collected once because that sequence is used in both the
			// removal pass and the addition pass.
			var modifiedArr = modified.ToArray();
			// Removal runs before addition, so a modified type's old instances are cleared before
			// its new instance registers its handlers.
			SelectHookTypes(removed.Concat(modifiedArr)).ForEach(Events.RemoveHooksFor);

			SelectHookTypes(added.Concat(modifiedArr))
				.Select(_activator.Instantiate)
				.Where(el => el != null)
				.ToList()
				.ForEach(Events.AddHook);
		}

		private List<Type> SelectHookTypes(IEnumerable<Type> types) =>
			types.Where(IsHookType).ToList();

		private static bool IsHookType(Type type) => HookAttribute.IsHeldBy(type);
	}
}
