/* Stand-in for the Windows kernel32 calls that CameraRegistrationGui makes: INI files
   (GetPrivateProfileString/Int, WritePrivateProfileString) read and write real files, a named
   mutex is a lock file held with flock, and GetTickCount, RtlMoveMemory do what they say.
   fopen takes '\' as '/', as Windows' C runtime does: GDI+ (libgdiplus here) opens the program's
   Windows paths, such as the snapshot Imaging saves, with it.
   Mono maps kernel32.dll into its own process, so this library is preloaded into mono
   (LD_PRELOAD) and its symbols are found there. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "winpath.h"

static __thread unsigned int last_error;

FILE *fopen(const char *path, const char *mode)
{
    static FILE *(*real_fopen)(const char *, const char *);
    char mapped[4096];
    if (!real_fopen)
        real_fopen = (FILE *(*)(const char *, const char *))dlsym(RTLD_NEXT, "fopen");
    win_path(mapped, sizeof mapped, path);
    return real_fopen(mapped, mode);
}

static char *read_file(const char *path)
{
    struct stat st;
    FILE *f = stat(path, &st) == 0 && S_ISREG(st.st_mode) ? fopen(path, "rb") : NULL;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = calloc(1, len + 1);
    if (fread(text, 1, len, f) != (size_t)len)
        text[0] = 0;
    fclose(f);
    return text;
}

/* Trims one INI line in place: returns its start, without blanks and line ends. */
static char *trim(char *s, size_t len)
{
    while (len && isspace((unsigned char)*s)) { s++; len--; }
    while (len && isspace((unsigned char)s[len - 1])) len--;
    s[len] = 0;
    return s;
}

/* Is the line "[sec]" (nonzero) or "key=..." (value pointer); names match without case. */
static int is_section(const char *line, const char *sec)
{
    size_t n = strlen(sec);
    return line[0] == '[' && strncasecmp(line + 1, sec, n) == 0 && line[n + 1] == ']';
}

static const char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    if (!eq || line[0] == '[')
        return NULL;
    char *name = trim(line, eq - line);
    return strcasecmp(name, key) == 0 ? trim(eq + 1, strlen(eq + 1)) : NULL;
}

static int ini_find(const char *file, const char *sec, const char *key, char *out, size_t size)
{
    char path[4096];
    win_path(path, sizeof path, file);
    char *text = read_file(path), *line = text;
    int in_sec = 0, found = 0;
    while (line && *line && !found) {
        size_t n = strcspn(line, "\n");
        char *next = line + n + (line[n] ? 1 : 0);
        char *t = trim(line, n);
        const char *value;
        if (t[0] == '[')
            in_sec = is_section(t, sec);
        else if (in_sec && (value = key_value(t, key))) {
            snprintf(out, size, "%s", value);
            found = 1;
        }
        line = next;
    }
    free(text);
    return found;
}

int GetPrivateProfileString(const char *sec, const char *key, const char *def, char *buf, int size, const char *file)
{
    if (size <= 0)
        return 0;
    if (!ini_find(file, sec, key, buf, size))
        snprintf(buf, size, "%s", def ? def : "");
    return (int)strlen(buf);
}

int GetPrivateProfileInt(const char *sec, const char *key, int def, const char *file)
{
    char value[64];
    return ini_find(file, sec, key, value, sizeof value) ? atoi(value) : def;
}

int WritePrivateProfileString(const char *sec, const char *key, const char *value, const char *file)
{
    char path[4096];
    win_path(path, sizeof path, file);
    char *text = read_file(path), *line = text;
    FILE *f = fopen(path, "w");
    if (!f) {
        free(text);
        return 0;
    }
    int in_sec = 0, done = 0, at_line_start = 1;
    while (line && *line) {
        size_t n = strcspn(line, "\n");
        char *next = line + n + (line[n] ? 1 : 0);
        char copy[4096];
        snprintf(copy, sizeof copy, "%.*s", (int)n, line);
        char *t = trim(copy, strlen(copy));
        if (t[0] == '[') {
            if (in_sec && !done) {
                fprintf(f, "%s%s=%s\n", at_line_start ? "" : "\n", key, value);
                done = 1;
            }
            in_sec = is_section(t, sec);
        } else if (in_sec && !done && key_value(t, key)) {
            fprintf(f, "%s=%s\n", key, value);
            done = 1;
            line = next;
            continue;
        }
        fwrite(line, 1, next - line, f);
        at_line_start = next[-1] == '\n';
        line = next;
    }
    if (!done)
        fprintf(f, "%s%s%s%s%s=%s\n", at_line_start ? "" : "\n", in_sec ? "" : "[", in_sec ? "" : sec, in_sec ? "" : "]\n", key, value);
    free(text);
    return fclose(f) == 0;
}

/* A named mutex is an flock on /tmp/<name>.mutex, so it is seen across processes. */
void *CreateMutex(void *attributes, int initial_owner, const char *name)
{
    char path[4096];
    snprintf(path, sizeof path, "/tmp/%s.mutex", name);
    int fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
        return NULL;
    last_error = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : 183; /* ERROR_ALREADY_EXISTS */
    errno = last_error; /* what Mono keeps as the last error of a SetLastError call */
    return (void *)(intptr_t)(fd + 1);
}

int CloseHandle(void *handle)
{
    return close((int)(intptr_t)handle - 1) == 0;
}

unsigned int GetLastError(void)
{
    return last_error;
}

unsigned int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned int)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

void RtlMoveMemory(void *destination, const void *source, unsigned int length)
{
    memmove(destination, source, length);
}
