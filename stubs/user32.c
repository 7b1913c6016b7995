/*
 * Stand-in for Windows' user32.dll, built as libuser32.so so that mono resolves Native.cs's
 * [DllImport("user32.dll")] on Linux. There is no Windows caption drag to hand a press to here,
 * so both calls report success and do nothing else.
 */
#include <stdint.h>

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(intptr_t hwnd, int msg, int wParam, int lParam)
{
    (void)hwnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
