/*
 * Stand-in for Windows' user32.dll, for running ElonaBackup under Mono on Linux.
 * It implements over Xlib only the window calls that src/ElonaBackup/NativeMethods.cs declares.
 * A window handle is an X window id; a top-level window is a child of the root window; a window's
 * class is the class part of its WM_CLASS, its text its WM_NAME and its process its _NET_WM_PID.
 * Each call opens its own display connection, since callers come from more than one thread, and
 * fails as on Windows, returning 0, when the window has gone.
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <iconv.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

static __thread Display *own_display;
static XErrorHandler other_handler;
static pthread_once_t handler_once = PTHREAD_ONCE_INIT;

/* X reports a window that has gone as an error, whose default handler ends the process; on this
 * thread's own connection the error is dropped and the failed call returns 0 instead. */
static int handle_error(Display *display, XErrorEvent *event)
{
    if(display == own_display)
    {
        return 0;
    }
    return other_handler ? other_handler(display, event) : 0;
}

static void install_handler(void)
{
    other_handler = XSetErrorHandler(handle_error);
}

static Display *open_display(void)
{
    pthread_once(&handler_once, install_handler);
    own_display = XOpenDisplay(NULL);
    return own_display;
}

static void close_display(Display *display)
{
    XCloseDisplay(display);
    own_display = NULL;
}

/* Converts between UTF-16 as Mono marshals it and UTF-8 as X keeps text; returns bytes written. */
static size_t convert(const char *to, const char *from, const char *in, size_t in_size, char *out, size_t out_size)
{
    iconv_t cd = iconv_open(to, from);
    char *in_p = (char *)in, *out_p = out;
    size_t out_left = out_size;
    if(cd == (iconv_t)-1)
    {
        return 0;
    }
    iconv(cd, &in_p, &in_size, &out_p, &out_left);
    iconv_close(cd);
    return out_size - out_left;
}

static size_t wcslen16(const WCHAR *s)
{
    size_t n = 0;
    while(s[n])
    {
        n++;
    }
    return n;
}

/* Reads WM_NAME as UTF-8 into text; returns 0 when the window has none. */
static int window_name(Display *display, Window window, char *text, size_t size)
{
    XTextProperty property;
    char **list = NULL;
    int count = 0;
    int found = 0;
    if(XGetWMName(display, window, &property))
    {
        if(Xutf8TextPropertyToTextList(display, &property, &list, &count) >= 0 && count > 0)
        {
            strncpy(text, list[0], size - 1);
            text[size - 1] = '\0';
            found = 1;
        }
        if(list)
        {
            XFreeStringList(list);
        }
        XFree(property.value);
    }
    return found;
}

/* Lists the root's children after hWndChildAfter (all when it is 0) and returns the first whose
 * class and name match; a null class or name matches any. */
Window FindWindowExW(Window hWndParent, Window hWndChildAfter, const WCHAR *lpszClass, const WCHAR *lpszWindow)
{
    Display *display = open_display();
    Window root, parent, *children = NULL, found = 0;
    unsigned int count = 0, i = 0;
    char class_name[256] = "", window[1024] = "", text[1024];
    if(!display)
    {
        return 0;
    }
    if(lpszClass)
    {
        convert("UTF-8", "UTF-16LE", (const char *)lpszClass, wcslen16(lpszClass) * 2, class_name, sizeof(class_name) - 1);
    }
    if(lpszWindow)
    {
        convert("UTF-8", "UTF-16LE", (const char *)lpszWindow, wcslen16(lpszWindow) * 2, window, sizeof(window) - 1);
    }
    XQueryTree(display, hWndParent ? hWndParent : DefaultRootWindow(display), &root, &parent, &children, &count);
    if(hWndChildAfter)
    {
        while(i < count && children[i] != hWndChildAfter)
        {
            i++;
        }
        i++;
    }
    for(; i < count && !found; i++)
    {
        XClassHint hint;
        if(lpszClass)
        {
            if(!XGetClassHint(display, children[i], &hint))
            {
                continue;
            }
            int same = strcmp(hint.res_class, class_name) == 0;
            XFree(hint.res_name);
            XFree(hint.res_class);
            if(!same)
            {
                continue;
            }
        }
        if(lpszWindow && (!window_name(display, children[i], text, sizeof(text)) || strcmp(text, window) != 0))
        {
            continue;
        }
        found = children[i];
    }
    if(children)
    {
        XFree(children);
    }
    close_display(display);
    return found;
}

int IsWindowVisible(Window hWnd)
{
    Display *display = open_display();
    XWindowAttributes attributes;
    int visible;
    if(!display)
    {
        return 0;
    }
    visible = XGetWindowAttributes(display, hWnd, &attributes) && attributes.map_state == IsViewable;
    close_display(display);
    return visible;
}

/* Copies the window's name as UTF-16 into lpString, at most nMaxCount - 1 characters and a null;
 * returns the characters copied. */
int GetWindowTextW(Window hWnd, WCHAR *lpString, int nMaxCount)
{
    Display *display = open_display();
    char text[1024];
    size_t length = 0;
    if(nMaxCount <= 0)
    {
        return 0;
    }
    if(display)
    {
        if(window_name(display, hWnd, text, sizeof(text)))
        {
            length = convert("UTF-16LE", "UTF-8", text, strlen(text), (char *)lpString, (nMaxCount - 1) * 2) / 2;
        }
        close_display(display);
    }
    lpString[length] = 0;
    return (int)length;
}

/* Gives the window's _NET_WM_PID; the process id also stands for the thread id returned. */
uint32_t GetWindowThreadProcessId(Window hWnd, uint32_t *lpdwProcessId)
{
    Display *display = open_display();
    Atom type;
    int format;
    unsigned long items, after;
    unsigned char *value = NULL;
    uint32_t pid = 0;
    if(display)
    {
        if(XGetWindowProperty(display, hWnd, XInternAtom(display, "_NET_WM_PID", False), 0, 1, False, XA_CARDINAL,
                              &type, &format, &items, &after, &value) == Success && value)
        {
            if(items == 1)
            {
                pid = (uint32_t)*(unsigned long *)value;
            }
            XFree(value);
        }
        close_display(display);
    }
    if(lpdwProcessId)
    {
        *lpdwProcessId = pid;
    }
    return pid;
}

/* The client rectangle starts at 0,0 and is the window's size, borders left out. */
int GetClientRect(Window hWnd, RECT *lpRect)
{
    Display *display = open_display();
    Window root;
    int x, y, ok = 0;
    unsigned int width, height, border, depth;
    if(display)
    {
        ok = XGetGeometry(display, hWnd, &root, &x, &y, &width, &height, &border, &depth);
        close_display(display);
    }
    if(ok)
    {
        lpRect->left = 0;
        lpRect->top = 0;
        lpRect->right = (int32_t)width;
        lpRect->bottom = (int32_t)height;
    }
    return ok;
}

/* Turns a point in the window's client area into screen coordinates. */
int ClientToScreen(Window hWnd, POINT *lpPoint)
{
    Display *display = open_display();
    Window child;
    int x, y, ok = 0;
    if(display)
    {
        ok = XTranslateCoordinates(display, hWnd, DefaultRootWindow(display), lpPoint->x, lpPoint->y, &x, &y, &child);
        close_display(display);
    }
    if(ok)
    {
        lpPoint->x = x;
        lpPoint->y = y;
    }
    return ok;
}
