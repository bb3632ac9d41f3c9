/*
 * Stand-in for the game, for trying ElonaBackup where the game itself is not: it opens one X
 * window of class hspwnd0 with the title given on its command line, sets _NET_WM_PID to its own
 * process id, and draws its title until the process is ended.
 * Copied into a game folder that holds save/<character>/, its executable's folder is the game's.
 * Usage: elona "<title>"
 */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xatom.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    const char *title = argc > 1 ? argv[1] : "Elona";
    Display *display = XOpenDisplay(NULL);
    int screen;
    GC gc;
    Window window;
    XClassHint hint;
    unsigned long pid = (unsigned long)getpid();
    XEvent event;
    if(!display)
    {
        return 1;
    }
    screen = DefaultScreen(display);
    gc = DefaultGC(display, screen);
    window = XCreateSimpleWindow(display, DefaultRootWindow(display), 40, 40, 400, 300, 0,
                                 BlackPixel(display, screen), 0x3060a0);
    hint.res_name = "elona";
    hint.res_class = "hspwnd0";
    XSetClassHint(display, window, &hint);
    Xutf8SetWMProperties(display, window, title, title, NULL, 0, NULL, NULL, NULL);
    XChangeProperty(display, window, XInternAtom(display, "_NET_WM_PID", False), XA_CARDINAL, 32,
                    PropModeReplace, (unsigned char *)&pid, 1);
    XSelectInput(display, window, ExposureMask);
    XMapWindow(display, window);
    for(;;)
    {
        XNextEvent(display, &event);
        if(event.type == Expose)
        {
            XSetForeground(display, gc, WhitePixel(display, screen));
            XFillRectangle(display, window, gc, 20, 20, 360, 40);
            XSetForeground(display, gc, BlackPixel(display, screen));
            XDrawString(display, window, gc, 30, 45, title, (int)strlen(title));
        }
    }
}
