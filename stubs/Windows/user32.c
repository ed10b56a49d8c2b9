/* A stand-in for the Windows desktop, not a rebuild: the user32 calls that WindowStart imports, and
   CreateWindowExW, DestroyWindow and SetCursorPos for the host's side, on a small table of windows.
   Each call that changes something says what on standard error. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define MAX_WINDOWS 16
#define GWL_STYLE (-16)
#define GWL_EXSTYLE (-20)
#define HWND_TOPMOST (-1)
#define SWP_NOSIZE 0x1u
#define SWP_NOMOVE 0x2u
#define MB_DEFBUTTON2 0x100u
#define IDYES 6
#define IDNO 7

typedef struct
{
    int x, y;
} POINT;

struct window
{
    int used;
    uint32_t pid;
    uint16_t cls[64];
    uint32_t style, exstyle;
    int x, y, width, height;
};

static struct window windows[MAX_WINDOWS];
static POINT cursor;

/* A handle is one past the window's index, so 0 is no window. */
static struct window *find(intptr_t hwnd)
{
    return hwnd > 0 && hwnd <= MAX_WINDOWS && windows[hwnd - 1].used ? &windows[hwnd - 1] : NULL;
}

static uint32_t *style(intptr_t hwnd, int index)
{
    struct window *w = find(hwnd);
    return !w ? NULL : index == GWL_STYLE ? &w->style : index == GWL_EXSTYLE ? &w->exstyle : NULL;
}

/* UTF-16, as .NET passes CharSet.Unicode strings, written out as UTF-8. */
static void put(const uint16_t *text)
{
    for (; *text; text++)
    {
        unsigned c = *text;
        if (c < 0x80)
            fputc(c, stderr);
        else if (c < 0x800)
            fprintf(stderr, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else
            fprintf(stderr, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

/* The window belongs to the calling process. */
intptr_t CreateWindowExW(uint32_t exstyle, const uint16_t *cls, const uint16_t *name, uint32_t style,
                         int x, int y, int width, int height, intptr_t parent, intptr_t menu, intptr_t instance, void *param)
{
    for (int i = 0; i < MAX_WINDOWS; i++)
    {
        struct window *w = &windows[i];
        if (w->used)
            continue;
        *w = (struct window){1, (uint32_t)getpid(), {0}, style, exstyle, x, y, width, height};
        for (int n = 0; n < 63 && cls[n]; n++)
            w->cls[n] = cls[n];
        fprintf(stderr, "user32: window %d made, class ", i + 1);
        put(cls);
        fprintf(stderr, ", style 0x%08x, exstyle 0x%08x, at %d,%d, %dx%d\n", style, exstyle, x, y, width, height);
        return i + 1;
    }
    return 0;
}

int DestroyWindow(intptr_t hwnd)
{
    struct window *w = find(hwnd);
    if (!w)
        return 0;
    w->used = 0;
    fprintf(stderr, "user32: window %ld destroyed\n", (long)hwnd);
    return 1;
}

/* Stops, and returns 0, once the callback returns 0. */
int EnumWindows(int (*proc)(intptr_t, intptr_t), intptr_t param)
{
    for (int i = 0; i < MAX_WINDOWS; i++)
    {
        if (windows[i].used && !proc(i + 1, param))
            return 0;
    }
    return 1;
}

/* One thread for each process here, so the thread's id is the process's. */
uint32_t GetWindowThreadProcessId(intptr_t hwnd, uint32_t *pid)
{
    struct window *w = find(hwnd);
    if (!w)
        return 0;
    *pid = w->pid;
    return w->pid;
}

int GetClassName(intptr_t hwnd, uint16_t *name, int max)
{
    struct window *w = find(hwnd);
    int n = 0;
    if (!w || max <= 0)
        return 0;
    for (; n < max - 1 && w->cls[n]; n++)
        name[n] = w->cls[n];
    name[n] = 0;
    return n;
}

uint32_t GetWindowLong(intptr_t hwnd, int index)
{
    uint32_t *value = style(hwnd, index);
    return value ? *value : 0;
}

/* Returns the value before. */
uint32_t SetWindowLong(intptr_t hwnd, int index, uint32_t value)
{
    uint32_t *field = style(hwnd, index), old;
    if (!field)
        return 0;
    old = *field;
    *field = value;
    fprintf(stderr, "user32: window %ld %s 0x%08x\n", (long)hwnd, index == GWL_STYLE ? "style" : "exstyle", value);
    return old;
}

int SetLayeredWindowAttributes(intptr_t hwnd, uint32_t key, uint8_t alpha, uint32_t flags)
{
    if (!find(hwnd))
        return 0;
    fprintf(stderr, "user32: window %ld alpha %u\n", (long)hwnd, alpha);
    return 1;
}

int SetWindowPos(intptr_t hwnd, intptr_t after, int x, int y, int cx, int cy, uint32_t flags)
{
    struct window *w = find(hwnd);
    if (!w)
        return 0;
    if (!(flags & SWP_NOMOVE))
    {
        w->x = x;
        w->y = y;
    }
    if (!(flags & SWP_NOSIZE))
    {
        w->width = cx;
        w->height = cy;
    }
    fprintf(stderr, "user32: window %ld %s, at %d,%d, %dx%d\n", (long)hwnd,
            after == HWND_TOPMOST ? "topmost" : "not topmost", w->x, w->y, w->width, w->height);
    return 1;
}

int SetCursorPos(int x, int y)
{
    cursor.x = x;
    cursor.y = y;
    fprintf(stderr, "user32: cursor at %d,%d\n", x, y);
    return 1;
}

int GetCursorPos(POINT *point)
{
    *point = cursor;
    return 1;
}

int ScreenToClient(intptr_t hwnd, POINT *point)
{
    struct window *w = find(hwnd);
    if (!w)
        return 0;
    point->x -= w->x;
    point->y -= w->y;
    return 1;
}

/* Yes and No, as MB_YESNO asks: one line of standard input answers, and an empty line or the end of
   input takes the default button. */
int MessageBox(intptr_t hwnd, const uint16_t *text, const uint16_t *caption, uint32_t type)
{
    int fallback = type & MB_DEFBUTTON2 ? IDNO : IDYES;
    char line[64];
    for (;;)
    {
        put(caption);
        fputs(": ", stderr);
        put(text);
        fputs(fallback == IDNO ? " [yes/No]\n" : " [Yes/no]\n", stderr);
        if (!fgets(line, sizeof line, stdin))
            return fallback;
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0])
            return fallback;
        if (!strcasecmp(line, "y") || !strcasecmp(line, "yes"))
            return IDYES;
        if (!strcasecmp(line, "n") || !strcasecmp(line, "no"))
            return IDNO;
    }
}
