/*
 * Finds the non-abstract types that carry the hook attribute among the exported types of the
 * assembly that contains Demo, optionally adding the types from a StandaloneTypeRetriever, and
 * creates an instance of each through ObjectActivator. CreateInstances drops any type that the
 * activator could not construct, so the returned list holds only hooks that were created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Syvidor.Daltavia.Stubble.Runtime;

namespace Syvidor.Daltavia.Stubble.ExtensionPoints
{
	[ComVisible(false)]
	public static class HookIntrospection
	{
		private static IEnumerable<Type> DemoTypes => typeof(Demo).Assembly.ExportedTypes;

		public static IEnumerable<Type> GetIntrospectedHookTypes() =>
			GetIntrospectedHookTypes(DemoTypes);

		/// <summary>
		/// Abstract types are excluded because they have no usable constructor for the activator.
		/// </summary>
		public static IEnumerable<Type> GetIntrospectedHookTypes(IEnumerable<Type> types) =>
			types.Where(type => !type.IsAbstract && HookAttribute.IsHeldBy(type));

		internal static List<object> CreateInstances(ILog log, StandaloneTypeRetriever typeRetriever, params object[] services)
		{
			// ObjectActivator keys services by their runtime type, so null entries are removed
			// here. Except also collapses entries that are equal, so the same service passed twice
			// appears once.
			var givenServices = services.Except(new object[] { null }).ToArray();
			var activator = new ObjectActivator(log, givenServices);
			var demoApiTypes = DemoTypes;
			if ( typeRetriever != null )
			{
				// Retriever types are appended after the assembly's own exported types, so their
				// instances come later in the result.
				demoApiTypes = demoApiTypes.Concat(typeRetriever.AssemblyTypes);
			}

			return GetIntrospectedHookTypes(demoApiTypes)
				.Select(activator.Instantiate)
				.Where(el => el != null).ToList();
		}

		private static IEnumerable<Type> GetTypes(StandaloneTypeRetriever typeRetriever)
		{
			IEnumerable<Type> types = typeof(Demo).Assembly.ExportedTypes;
			if ( typeRetriever != null )
			{
				types = types.Concat(typeRetriever.AssemblyTypes);
			}

			return types;
		}
	}
}
