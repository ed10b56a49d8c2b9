/* A stand-in for the Windows desktop's compositor, not a rebuild: DwmExtendFrameIntoClientArea, as
   WindowStart imports it, keeps each window's margins and says them on standard error. */
#include <stdint.h>
#include <stdio.h>

#define MAX_WINDOWS 16

typedef struct
{
    int left, right, top, bottom;
} MARGINS;

static MARGINS margins[MAX_WINDOWS];

int32_t DwmExtendFrameIntoClientArea(intptr_t hwnd, const MARGINS *inset)
{
    if (hwnd <= 0 || hwnd > MAX_WINDOWS)
        return (int32_t)0x80070057; /* E_INVALIDARG */
    margins[hwnd - 1] = *inset;
    fprintf(stderr, "dwmapi: window %ld margins %d %d %d %d\n", (long)hwnd, inset->left, inset->right, inset->top, inset->bottom);
    return 0;
}
