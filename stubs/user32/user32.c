/* Stand-in for Windows' user32.dll: MinOrQuit's ShowWindow and GetForegroundWindow. Mono finds
   it as libuser32.so; ShowWindow reports the call instead of minimizing a window. */
#include <stdio.h>

void *GetForegroundWindow(void)
{
    return (void *)1;
}

int ShowWindow(void *hwnd, int nCmdShow)
{
    printf("user32: ShowWindow(%p, %d)%s\n", hwnd, nCmdShow, nCmdShow == 2 ? " minimized" : "");
    fflush(stdout);
    return 1;
}
