using System;

namespace ObraRo
{
    public static class KeyboardServices
    {
        public static char GetAsciiCharacter(int uVirtKey, int uScanCode)
        {
            try
            {
                // ToAscii reads shift and lock states from this 256-byte snapshot, so modifiers
                // affect the character produced.
                byte[] keyboardState = new byte[256];
                Win32.GetKeyboardState(keyboardState);

                byte[] inBuffer = new byte[2];
                // A return of 2 (dead key plus a character) or 0 falls through to '\0'.
                if (Win32.ToAscii(uVirtKey, uScanCode,
                    keyboardState,
                    inBuffer, 0) == 1)
                {
                    return (char)inBuffer[0];
                }
            }
            catch (Exception ex)
            {
                KSLLogging.Log(ex);
            }

            return '\0';
        }
    }
}
