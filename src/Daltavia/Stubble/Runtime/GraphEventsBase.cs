/*
 * Stores callbacks per graph name and execution phase and runs them in the order they were
 * registered. Registering a callback first removes earlier callbacks for the same pair whose
 * target has the same full type name, so each target type keeps only its latest callback per pair.
 */
using System;
using System.Collections.Generic;

namespace Syvidor.Daltavia.Stubble.Runtime
{
	internal class GraphEventsBase : IGraphEvents
	{
		#region Public Methods

		public void RegisterCallbackFor(string graphName, ExecutionPhase phase, Action<IGraphExecutionContext> callback)
		{
			var key = (graphName, phase);
			if ( !_phaseToCallbacks.TryGetValue(key, out var callbacks) )
			{
				callbacks = new List<Action<IGraphExecutionContext>>();
				_phaseToCallbacks.Add(key, callbacks);
			}

			// Duplicates are removed before the new callback is added, so the new one ends up last
			// in the list.
			EnsureTargetTypeIsUniquePerGraphAndPhase(callbacks, callback);
			callbacks.Add(callback);
		}

		public void RunCallbacksFor(string graphName, ExecutionPhase phase, IGraphExecutionContext executionCtxt)
		{
			var key = (graphName, phase);
			// An unknown graph and phase pair runs nothing, and null entries are skipped.
			if ( _phaseToCallbacks.TryGetValue(key, out var callbacks) )
				foreach ( var callback in callbacks )
					callback?.Invoke(executionCtxt);
		}

		#endregion Public Methods

		#region Private Methods

		private static void EnsureTargetTypeIsUniquePerGraphAndPhase(List<Action<IGraphExecutionContext>> callbacks, Action<IGraphExecutionContext> callback)
		{
			if ( callback.Target != null )
			{
				var targetType = callback.Target.GetType();
				callbacks.RemoveAll(cb => AreTypesEquivalent(targetType, cb.Target?.GetType()));
			}
		}

		/// <summary>
		/// A null on either side counts as different, so static callbacks, which have no target,
		/// are never removed as duplicates.
		/// </summary>
		private static bool AreTypesEquivalent(Type lhs, Type rhs)
		{
			if ( lhs != null && rhs != null )
				return lhs.FullName == rhs.FullName;

			return false;
		}

		#endregion Private Methods

		#region Private Fields

		/// <summary>
		/// Keyed by the (graph name, phase) tuple, so the same phase of two graphs keeps separate
		/// lists.
		/// </summary>
		private readonly Dictionary<(string, ExecutionPhase), List<Action<IGraphExecutionContext>>> _phaseToCallbacks =
			new Dictionary<(string, ExecutionPhase), List<Action<IGraphExecutionContext>>>();

		#endregion Private Fields
	}
}
