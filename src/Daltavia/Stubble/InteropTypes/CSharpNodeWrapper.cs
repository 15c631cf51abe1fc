/*
 * Lets Lua scripts and graph runners drive any node object through a fixed lower-case interface.
 * The constructor inspects the target's type once by reflection, injects the platform data,
 * fetches its pin collections and caches the methods, so later calls only invoke them. Callers
 * construct the wrapper, call initialize, call execute each frame, then call shutdown.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.InteropTypes
{
    /// <summary>
    /// Runs a C# node found by its members: "inputs" and "outputs" Pins, Initialize, Execute(T time)
    /// with a numeric T, and Shutdown, each optional but Execute. Members are lower case, as Lua
    /// calls them.
    /// </summary>
    [ComVisible(false)]
    public class CSharpNodeWrapper
    {
        private const BindingFlags AnyInstanceMember = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private readonly MethodInfo _initialize;
        private readonly MethodInfo _execute;
        private readonly MethodInfo _shutdown;

        public object Target { get; }
        public Pins inputs { get; }
        public Pins outputs { get; }

        public CSharpNodeWrapper(object target, PlatformUserData platform)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
            var type = target.GetType();

            // The platform is injected only into a field named "platform" whose type is exactly
            // PlatformUserData; any other field is left alone.
            var platformField = type.GetField("platform", AnyInstanceMember);
            if (platformField != null && platformField.FieldType == typeof(PlatformUserData))
                platformField.SetValue(target, platform);

            // Either one is null when the field is missing or does not hold a Pins.
            inputs = GetPins(type, "inputs");
            outputs = GetPins(type, "outputs");

            _initialize = type.GetMethod("Initialize", AnyInstanceMember, null, Type.EmptyTypes, null);
            _shutdown = type.GetMethod("Shutdown", AnyInstanceMember, null, Type.EmptyTypes, null);
            // When several overloads fit, the first one that GetMethods returns is used.
            _execute = type.GetMethods(AnyInstanceMember).FirstOrDefault(IsExecuteMethod)
                ?? throw new ArgumentException($"The node type {type} has no method Execute(T time) with a numeric T.");
        }

        public void initialize() => _initialize?.Invoke(Target, null);

        public void execute(double time)
        {
            var timeType = _execute.GetParameters()[0].ParameterType;
            // Convert.ChangeType rounds for integer targets, so time 2.5 reaches an int Execute as
            // 2 and 3.7 as 4; values outside the target's range throw OverflowException.
            _execute.Invoke(Target, new[] { Convert.ChangeType(time, timeType) });
        }

        public void shutdown() => _shutdown?.Invoke(Target, null);

        public void set_input(string pin, object value) => inputs[pin].Value = value;

        public object get_output(string pin) => outputs[pin].Value;

        private Pins GetPins(Type type, string fieldName) =>
            type.GetField(fieldName, AnyInstanceMember)?.GetValue(Target) as Pins;

        private static bool IsExecuteMethod(MethodInfo method)
        {
            var parameters = method.GetParameters();
            return method.Name == "Execute" && parameters.Length == 1 && IsNumeric(parameters[0].ParameterType);
        }

        private static bool IsNumeric(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                // Char, Boolean and the other type codes are excluded, so Execute(bool) or
                // Execute(char) is not accepted.
                case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
