/*
 * Stand-in for the one call the program makes into Windows' user32.dll, for Mono on Linux:
 * the build compiles it to libuser32.so beside the exe, where Mono looks for user32.dll's
 * entry points. SendMessage does nothing and returns 0, so progress bars keep their colour.
 */
#include <stdint.h>

intptr_t SendMessage(intptr_t hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}
