/* Stand-in for ntdll.dll's RtlZeroMemory, which TransText calls. */
#include <string.h>

void RtlZeroMemory(void *destination, int length)
{
    memset(destination, 0, length);
}
