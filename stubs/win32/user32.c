/* Stand-in for user32.dll: the player's one window (title "Syrevex", covering the screen) and the
   screen's auto-rotation state. Strings are UTF-16 (the W functions). */
#include <stdint.h>
#include <unistd.h>
#include "screen.h"

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y; } POINT;

#define WINDOW ((void*)0x10010)
static uint16_t title[256] = {'S', 'y', 'r', 'e', 'v', 'e', 'x', 0};
static int show = 1, moved = 0, iconic = 0, wx, wy, ww, wh, rotation = 0;

/* AR_ENABLED (0) on a portrait screen, taken as a tablet with a rotation sensor; else AR_NOSENSOR. */
int GetAutoRotationState(uint32_t* state)
{
	int w, h;
	screen_size(&w, &h);
	if (state) *state = h > w ? 0x0 : 0x10;
	return 1;
}

int SetDisplayAutoRotationPreferences(int orientation)
{
	rotation = orientation;
	return 1;
}

void* GetActiveWindow(void) { return WINDOW; }

int GetWindowTextLengthW(void* hwnd)
{
	int n = 0;
	if (hwnd != WINDOW) return 0;
	while (title[n]) n++;
	return n;
}

int GetWindowTextW(void* hwnd, uint16_t* buf, int count)
{
	int n = 0;
	if (hwnd != WINDOW || !buf || count <= 0) return 0;
	for (; title[n] && n < count - 1; n++) buf[n] = title[n];
	buf[n] = 0;
	return n;
}

int SetWindowTextW(void* hwnd, const uint16_t* text)
{
	int n = 0;
	if (hwnd != WINDOW) return 0;
	for (; text && text[n] && n < 255; n++) title[n] = text[n];
	title[n] = 0;
	return 1;
}

/* returns whether the window was visible before; SW_HIDE (0) hides it */
int ShowWindow(void* hwnd, int cmd)
{
	int was = show;
	if (hwnd != WINDOW) return 0;
	show = cmd != 0;
	iconic = cmd == 6;	/* SW_MINIMIZE */
	if (cmd == 3) moved = 0;	/* SW_MAXIMIZE: the whole screen again */
	return was;
}

int IsWindowVisible(void* hwnd) { return hwnd == WINDOW && show; }
int IsIconic(void* hwnd) { return hwnd == WINDOW && iconic; }

typedef int (*WNDENUMPROC)(void*, intptr_t);
int EnumWindows(WNDENUMPROC proc, intptr_t param)
{
	if (proc) proc(WINDOW, param);
	return 1;
}

uint32_t GetWindowThreadProcessId(void* hwnd, uint32_t* pid)
{
	if (hwnd != WINDOW) return 0;
	if (pid) *pid = (uint32_t)getpid();
	return (uint32_t)getpid();
}

static void frame(int* x, int* y, int* w, int* h)
{
	if (moved) { *x = wx; *y = wy; *w = ww; *h = wh; return; }
	*x = *y = 0;
	screen_size(w, h);
}

int GetClientRect(void* hwnd, RECT* r)
{
	int x, y, w, h;
	if (hwnd != WINDOW || !r) return 0;
	frame(&x, &y, &w, &h);
	r->left = r->top = 0;
	r->right = w;
	r->bottom = h;
	return 1;
}

int ClientToScreen(void* hwnd, POINT* p)
{
	int x, y, w, h;
	if (hwnd != WINDOW || !p) return 0;
	frame(&x, &y, &w, &h);
	p->x += x;
	p->y += y;
	return 1;
}

int MoveWindow(void* hwnd, int x, int y, int w, int h, int repaint)
{
	if (hwnd != WINDOW) return 0;
	moved = 1;
	wx = x; wy = y; ww = w; wh = h;
	return 1;
}

void* GetDC(void* hwnd) { return (void*)0x20020; }
int ReleaseDC(void* hwnd, void* hdc) { return 1; }
