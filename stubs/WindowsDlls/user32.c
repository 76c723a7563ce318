/* Stand-in for the user32.dll window functions that the tray refresh calls: no Windows shell runs
   here, so there is no tray window, FindWindow finds none and nothing receives messages. */
#include <stdint.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

void *FindWindow(const char *className, const char *windowName)
{
    return 0;
}

void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
    return 0;
}

int GetClientRect(void *window, RECT *rect)
{
    if (rect != 0)
        memset(rect, 0, sizeof *rect);
    return 0;
}

intptr_t SendMessage(void *window, uint32_t message, int32_t wParam, int32_t lParam)
{
    return 0;
}
