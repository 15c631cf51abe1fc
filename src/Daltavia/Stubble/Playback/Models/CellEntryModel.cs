/*
 * One cell of a property binding: the row it sits on, its value and a type name string.
 */
using System.Runtime.InteropServices;

namespace Syvidor.Daltavia.Stubble.Playback.Models
{
    [ComVisible(false)]
    public class CellEntryModel
    {
        public int RowIndex { get; set; }
        public object Value { get; set; }
        public string Type { get; set; }
    }
}
