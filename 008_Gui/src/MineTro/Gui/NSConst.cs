/*
 * Each modifier key mask is a separate bit, so masks combine with OR and are tested with AND; for
 * example, Shift|Control is 6. NSNotFound equals Int32.MaxValue.
 */
using System;

namespace MineTro.GUI {
    public static class NSConst {
        public const UInt32 NSNotFound = 0x7fffffff;

        public const int NSAlphaShiftKeyMask    = 1 << 0;
        public const int NSShiftKeyMask         = 1 << 1;
        public const int NSControlKeyMask       = 1 << 2;
        public const int NSAlternateKeyMask     = 1 << 3;
        public const int NSCommandKeyMask       = 1 << 4;
        public const int NSNumericPadKeyMask    = 1 << 5;
        public const int NSHelpKeyMask          = 1 << 6;
        public const int NSFunctionKeyMask      = 1 << 7;
    }
}
