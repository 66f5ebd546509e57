/* Shared by the native stand-ins: Windows paths arrive with backslashes; this machine wants '/'. */
#include <stddef.h>
#include <stdint.h>

/* Copies an 8-bit path, mapping '\' to '/'. */
static inline void win_path(char *out, size_t size, const char *in)
{
    size_t n = 0;
    for (; in && in[n] && n + 1 < size; n++)
        out[n] = in[n] == '\\' ? '/' : in[n];
    out[n] = 0;
}

/* Copies a NUL-terminated UTF-16 path as UTF-8, mapping '\' to '/'. */
static inline void wide_path(char *out, size_t size, const uint16_t *in)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        unsigned c = *in == '\\' ? '/' : *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}
