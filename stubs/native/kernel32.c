/* Stands in for kernel32.dll's LoadLibraryW and GetProcAddress, as FeatureFlagHelper calls them:
   a library is loaded by its UTF-16 file path with dlopen and an export is looked up with dlsym. */
#include <dlfcn.h>
#include <stdlib.h>

void *LoadLibraryW(const unsigned short *lpFileName)
{
    size_t length = 0;
    while (lpFileName[length] != 0)
    {
        length++;
    }
    unsigned char *path = malloc(length * 3 + 1);
    unsigned char *out = path;
    for (size_t i = 0; i < length; i++)
    {
        unsigned long c = lpFileName[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (lpFileName[++i] - 0xDC00);
        }
        if (c < 0x80)
        {
            *out++ = (unsigned char)c;
        }
        else if (c < 0x800)
        {
            *out++ = 0xC0 | (c >> 6);
            *out++ = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            *out++ = 0xE0 | (c >> 12);
            *out++ = 0x80 | ((c >> 6) & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
        else
        {
            *out++ = 0xF0 | (c >> 18);
            *out++ = 0x80 | ((c >> 12) & 0x3F);
            *out++ = 0x80 | ((c >> 6) & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
    }
    *out = 0;
    void *module = dlopen((const char *)path, RTLD_NOW);
    free(path);
    return module;
}

void *GetProcAddress(void *hModule, const char *procName)
{
    return dlsym(hModule, procName);
}
