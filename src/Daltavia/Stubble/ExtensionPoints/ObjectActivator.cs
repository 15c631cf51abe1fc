/*
 * Creates objects of arbitrary types from a fixed set of service objects keyed by their exact
 * runtime type. It picks the public constructor with the fewest parameters among those whose
 * parameter types all match a service type, and passes in the matching services. When the chosen
 * constructor takes no parameters, the services are assigned to the instance's fields or
 * properties instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Syvidor.Daltavia.Stubble.ExtensionPoints
{
	internal class ObjectActivator
	{
		public ObjectActivator(ILog log, params object[] services)
		{
			_log = log;
			// The keys are exact runtime types, so a parameter declared as an interface or base
			// class never matches. Two services of the same type make ToDictionary throw.
			_typeToService = services.ToDictionary(obj => obj.GetType());
		}

		public object Instantiate(Type type)
		{
			var constructor = GetBestMatchingConstructorFor(type);
			if ( constructor != null )
				return CreateInstanceFrom(constructor);

			_log.Error($"Unable to create an instance of type '{type.FullName}': no fitting public constructor found.");
			return null;
		}

		/// <summary>
		/// A parameterless constructor always qualifies, because All is true for an empty list, and
		/// it wins with zero parameters. A type with no fitting constructor gives null.
		/// </summary>
		private ConstructorInfo GetBestMatchingConstructorFor(Type type) => type.GetConstructors()
			.Where(IsApplicable)
			.OrderBy(c => c.GetParameters().Length)
			.FirstOrDefault();

		private object CreateInstanceFrom(ConstructorInfo constructor)
		{
			var parameters = GetParametersFrom(constructor);

			var instance = constructor.Invoke(parameters);
			// Injection happens only in the parameterless case. A constructor that takes even one
			// service gets no further services.
			if ( parameters.Length == 0 )
				InjectAnyServicesInto(instance);

			return instance;
		}

		private void InjectAnyServicesInto(object instance)
		{
			foreach ( var service in _typeToService.Values )
				Reflection.SetAnyFieldOrProperty(instance, service);
		}

		private bool IsApplicable(ConstructorInfo constructor) => constructor.GetParameters()
			.All(pi => IsServiceType(pi.ParameterType));

		private bool IsServiceType(Type type) => _typeToService.ContainsKey(type);

		private object[] GetParametersFrom(ConstructorInfo constructor) => constructor.GetParameters()
			.Select(pi => _typeToService[pi.ParameterType]).ToArray();

		private readonly ILog _log;
		private readonly Dictionary<Type, object> _typeToService;
	}
}
