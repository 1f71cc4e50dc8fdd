/*
 * Stand-in for the Windows user32 library on machines that have none: only GetKeyboardState
 * and ToAscii, as KeyboardServices.GetAsciiCharacter calls them. Built as libUser32.so, which
 * Mono loads for DllImport("User32.dll"). No key is ever held, and ToAscii maps virtual keys
 * with the US layout: letters give lower case, digits and the space bar themselves.
 */
#include <string.h>

int GetKeyboardState(unsigned char *pbKeyState)
{
    memset(pbKeyState, 0, 256);
    return 1;
}

int ToAscii(int uVirtKey, int uScanCode, const unsigned char *lpbKeyState, unsigned char *lpChar, int uFlags)
{
    if (uVirtKey >= 'A' && uVirtKey <= 'Z')
    {
        lpChar[0] = (unsigned char)(uVirtKey - 'A' + 'a');
        return 1;
    }
    if ((uVirtKey >= '0' && uVirtKey <= '9') || uVirtKey == ' ')
    {
        lpChar[0] = (unsigned char)uVirtKey;
        return 1;
    }
    return 0;
}
