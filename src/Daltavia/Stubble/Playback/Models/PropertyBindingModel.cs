/*
 * A property bound to cell entries, with its type stored as a name. PropertyType resolves the name
 * via Type.GetType and caches the result. An unknown name gives null, which is not cached.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class PropertyBindingModel
    {
        private Type _propertyType;

        public string PropertyName { get; set; }
        public string PropertyTypeName { get; set; }
        public CellEntryModel[] Entries { get; set; }

        [JsonIgnore]
        public Type PropertyType => _propertyType ?? (_propertyType = Type.GetType(PropertyTypeName));
    }
}
