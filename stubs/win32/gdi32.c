/* Stand-in for gdi32.dll: GetDeviceCaps of the screen (UNITY_SCREEN, UNITY_DPI). */
#include "screen.h"

int GetDeviceCaps(void* hdc, int index)
{
	int w, h, dpi = screen_dpi();
	screen_size(&w, &h);
	switch (index) {
	case 4: return (int)(w * 25.4 / dpi + 0.5);	/* HORZSIZE, millimetres */
	case 6: return (int)(h * 25.4 / dpi + 0.5);	/* VERTSIZE */
	case 8: case 118: return w;	/* HORZRES, DESKTOPHORZRES */
	case 10: case 117: return h;	/* VERTRES, DESKTOPVERTRES */
	case 88: case 90: return dpi;	/* LOGPIXELSX, LOGPIXELSY */
	}
	return 0;
}
