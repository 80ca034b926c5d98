/*
 * Stand-in for the user32.dll and gdi32.dll functions that Rcn calls (GetDC, ReleaseDC,
 * GetDeviceCaps, FindWindow, GetWindow, SendMessage), for machines without Windows.
 * It plays a screen of 96 dots per inch and a window manager with no windows: FindWindow
 * finds no debug viewer, so OurPrintf shows its text in a message box.
 * Built by src/Rcn.csproj with gcc as libuser32.so beside Rcn.dll; Rcn.dll.config maps
 * gdi32.dll to it.
 */
#include <stddef.h>
#include <stdint.h>

#define LOGPIXELSX 88
#define LOGPIXELSY 90

void *GetDC(void *hwnd)
{
	return (void *)1;
}

int ReleaseDC(void *hwnd, void *hdc)
{
	return 1;
}

int GetDeviceCaps(void *hdc, int index)
{
	return (index == LOGPIXELSX || index == LOGPIXELSY) ? 96 : 0;
}

void *FindWindow(const char *class_name, const char *window_name)
{
	return NULL;
}

void *GetWindow(void *hwnd, int cmd)
{
	return NULL;
}

intptr_t SendMessage(void *hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
	return 0;
}
