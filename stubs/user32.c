/* Stand-in for Windows' user32, for the one call BrowserKit makes: the "window" is the frame's shown
   flag that WindowImplBase_getHWND hands out (see stubs/robotcore.c). */
int ShowWindow(void *hWnd, int nCmdShow)
{
    int *shown = hWnd, old = *shown;
    *shown = nCmdShow != 0;
    return old;
}
