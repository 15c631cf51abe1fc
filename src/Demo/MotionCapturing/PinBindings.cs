/*
 * Keeps pin bindings looked up by node and pin name, where the first entry matching both wins.
 * GetOrCreate hands back the stored object for in-place editing, while AddOrUpdate copies a
 * caller's values onto the stored entry and never stores the caller's object.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Syvidor.Demo.MotionCapturing
{
    public class PinBindings
    {
        public PinBinding[] Bindings
        {
            // The array is a copy, but its elements are the stored bindings themselves; the setter
            // keeps duplicates as given.
            get => _bindings.ToArray();
            set
            {
                _bindings.Clear();
                _bindings.AddRange(value);
            }
        }

        private readonly List<PinBinding> _bindings = new List<PinBinding>();

        public PinBinding GetOrCreate(string nodeName, string pinName)
        {
            var binding = GetBindingOrDefault(nodeName, pinName);

            if (binding == null)
            {
                binding = new PinBinding
                {
                    StartValue = 0f,
                    EndValue = 1f,
                    NodeName = nodeName,
                    PinName = pinName,
                };
                _bindings.Add(binding);
            }

            return binding;
        }

        public void AddOrUpdate(PinBinding binding)
        {
            var existing = GetBindingOrDefault(binding.NodeName, binding.PinName);
            if (existing == null)
            {
                existing = new PinBinding { NodeName = binding.NodeName, PinName = binding.PinName };
                _bindings.Add(existing);
            }

            // Only the range and the two indices are copied; the stored entry's IsActive and
            // OscAddress stay as they were, and a newly created entry keeps their defaults.
            existing.StartValue = binding.StartValue;
            existing.EndValue = binding.EndValue;
            existing.TypeIdx = binding.TypeIdx;
            existing.OptionIdx = binding.OptionIdx;
        }

        private PinBinding GetBindingOrDefault(string nodeName, string pinName)
            => _bindings.FirstOrDefault(b => b.NodeName == nodeName && b.PinName == pinName);
    }
}
