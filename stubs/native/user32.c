/* Stand-in for the user32.dll window calls CameraRegistrationGui makes. There is no Windows
   window manager here: no window is found by title, and messages to windows go nowhere. */
#include <stddef.h>

void *FindWindow(const char *class_name, const char *window_name) { return NULL; }
int PostMessage(void *window, int message, void *wparam, void *lparam) { return 0; }
int SendMessage(void *window, int message, int wparam, int lparam) { return 0; }
int ReleaseCapture(void) { return 1; }
