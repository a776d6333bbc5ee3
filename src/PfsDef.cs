/*
 * Shared constants for port input/output type and port direction, an icon type enumeration with
 * explicit values, and combinable font style flags.
 */
using System;

namespace pfsicon
{
    public static class PfsDef
    {
        public const int INPUT = 0;     // port IOtype
        public const int OUTPUT = 1;
        public const int H = 0;         // port direction: horizontal
        public const int V = 1;         //                 vertical
    }

    public static class pfsdefine
    {
        public enum IconType
        {
            ICON_ICON = 0,              // Legacy
            ICON_KBASEICON = 3,
            ICON_ABEPROCESSICON = 4
        }
    }

    /// <summary>
    /// Members are powers of two, so styles combine with bitwise OR; for example Bold | Underline
    /// gives 5.
    /// </summary>
    [Flags]
    public enum FontFormat
    {
        Bold = 1,
        Italic = 2,
        Underline = 4
    }
}
