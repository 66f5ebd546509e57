/* Stand-in for shfolder.dll's SHGetFolderPath: every folder asked for is the data folder that
   the setting CRG_APPDATA names (the common application-data folder on Windows). */
#include <stdio.h>
#include <stdlib.h>

int SHGetFolderPath(void *owner, int folder, void *token, int flags, char *path)
{
    const char *data = getenv("CRG_APPDATA");
    if (!data)
        return (int)0x80004005; /* E_FAIL: the path is left as it was */
    snprintf(path, 260, "%s", data);
    return 0;
}
