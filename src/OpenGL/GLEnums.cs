using System.Runtime.InteropServices;

namespace OpenGL
{
    [ComVisible(false)]
    public enum Boole
    {
        /// <summary>
        /// Matches GL's boolean values of 0 and 1.
        /// </summary>
        False = 0,
        True = 1
    }

    /// <summary>
    /// Raw GL type constants, passed through as they are. They must not be renumbered.
    /// </summary>
    [ComVisible(false)]
    public enum DataType
    {
        Byte = 0x1400,
        UnsignedByte = 0x1401,
        Bitmap = 0x1A00,
        Short = 0x1402,
        UnsignedShort = 0x1403,
        Int = 0x1404,
        UnsignedInt = 0x1405,
        Float = 0x1406,
        UnsignedInt_8_8_8_8 = 0x8035
    }
}
