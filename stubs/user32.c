/*
 * Stand-in for Windows' user32.dll, built as libuser32.so next to RaldeLia.exe so that Mono binds
 * the DllImport("user32.dll") of Program and TorraTix to it. There is no Windows shell here: the
 * process is made DPI aware, no window is ever found, a window's client area is empty and no
 * message is sent. An icon handle is the libgdiplus image that Mono's Bitmap.GetHicon makes:
 * DestroyIcon disposes it.
 */
#include <stdint.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

int32_t SetProcessDPIAware(void) { return 1; }

void *FindWindow(const char *className, const char *windowName) { return NULL; }

void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName) { return NULL; }

int32_t GetClientRect(void *window, RECT *rect)
{
    memset(rect, 0, sizeof *rect);
    return 1;
}

intptr_t SendMessage(void *window, uint32_t msg, int32_t wParam, int32_t lParam) { return 0; }

int GdipDisposeImage(void *image);

int32_t DestroyIcon(void *icon) { return GdipDisposeImage(icon) == 0; }
