/* Stand-in for Windows' shell32.dll under Mono: SHGetSpecialFolderPath knows only the
   all-users Programs folder, under $ALLUSERSPROFILE. */
#include <stdio.h>
#include <stdlib.h>

#define CSIDL_COMMON_PROGRAMS 0x17
#define MAX_PATH 260

int SHGetSpecialFolderPath(void *hwndOwner, char *lpszPath, int nFolder, int fCreate)
{
    const char *allUsers = getenv("ALLUSERSPROFILE");

    lpszPath[0] = '\0';
    if (nFolder != CSIDL_COMMON_PROGRAMS || allUsers == NULL)
    {
        return 0;
    }
    snprintf(lpszPath, MAX_PATH, "%s/Microsoft/Windows/Start Menu/Programs", allUsers);
    return 1;
}
