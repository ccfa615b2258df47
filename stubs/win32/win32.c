/*
 * Stand-in for the Windows DLL entry points that the libraries import (advapi32 LogonUser,
 * kernel32 CloseHandle and FormatMessage for 003's UNCAccess, gdi32
 * AddFontMemResourceEx for 001's StaffLoginWindow), mapped to this library with <dllmap> in the
 * importing library's .dll.config. LogonUser is a plain sign-in stand-in: it checks no password,
 * takes any user name this machine knows and gives its uid as the token, which is what Mono's
 * WindowsIdentity and impersonation take; an unknown user fails with EACCES, and FormatMessage
 * gives this system's text for an error code.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pwd.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x00000100

int LogonUser(const char *user, const char *domain, const char *password, int logonType, int provider,
              void **token)
{
    struct passwd *pw = user ? getpwnam(user) : NULL;
    if (!pw) {
        errno = EACCES;
        return 0;
    }
    *token = (void *)(intptr_t)pw->pw_uid;
    return 1;
}

int CloseHandle(void *handle)
{
    return 1;
}

/* FORMAT_MESSAGE_FROM_SYSTEM only: the message is strerror's text; 0 for a code it doesn't know. */
int FormatMessage(int flags, const void *source, int messageId, int languageId, char *buffer, int size,
                  void *arguments)
{
    const char *text = strerrordesc_np(messageId) ? strerror(messageId) : NULL;
    if (!text)
        return 0;
    if (flags & FORMAT_MESSAGE_ALLOCATE_BUFFER)
        *(char **)buffer = strdup(text);
    else if (size > (int)strlen(text))
        strcpy(buffer, text);
    else
        return 0;
    return (int)strlen(text);
}

void *AddFontMemResourceEx(void *font, unsigned int size, void *reserved, unsigned int *count)
{
    if (!font || !size)
        return NULL;
    *count = 1;
    return font;
}
