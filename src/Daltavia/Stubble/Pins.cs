using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble
{
    /// <summary>
    /// A node's named input or output pins.
    /// </summary>
    [ComVisible(false)]
    public class Pins : IEnumerable<KeyValuePair<string, Pin>>
    {
        private readonly Dictionary<string, Pin> _pins = new Dictionary<string, Pin>();

        /// <summary>
        /// Setting keeps the very pin given, so a node may hold on to it.
        /// </summary>
        public Pin this[string name]
        {
            get => _pins[name];
            set => _pins[name] = value;
        }

        public void Add(string name, Pin pin) => _pins.Add(name, pin);

        public T Get<T>(string name) => (T)Pin.ConvertTo(typeof(T), _pins[name].Value);

        public void Set<T>(string name, T value) => _pins[name].Value = value;

        public IEnumerator<KeyValuePair<string, Pin>> GetEnumerator() => _pins.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A value of a fixed data type: a value set into it is converted to that type, so a saved
    /// number, which comes back as a double, fits an int pin.
    /// </summary>
    [ComVisible(false)]
    public class Pin
    {
        private object _value;

        public Type DataType { get; }

        public object Value
        {
            get => _value;
            set => _value = ConvertTo(DataType, value);
        }

        public Pin(Type dataType, object value)
        {
            DataType = dataType;
            Value = value;
        }

        public static implicit operator Pin(bool value) => new Pin<bool>(value);
        public static implicit operator Pin(int value) => new Pin<int>(value);
        public static implicit operator Pin(float value) => new Pin<float>(value);
        public static implicit operator Pin(double value) => new Pin<double>(value);
        public static implicit operator Pin(string value) => new Pin<string>(value);

        internal static object ConvertTo(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    [ComVisible(false)]
    public class Pin<T> : Pin
    {
        public Pin(T value = default) : base(typeof(T), value)
        {
        }

        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }
    }
}
