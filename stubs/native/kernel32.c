/* Stands in for kernel32.dll's LoadLibraryW and GetProcAddress, as FeatureFlagHelper calls them:
   a library is loaded by its UTF-16 file path, turned into UTF-8 with iconv, with dlopen and an
   export is looked up with dlsym. */
#include <dlfcn.h>
#include <iconv.h>
#include <stdlib.h>

void *LoadLibraryW(const unsigned short *lpFileName)
{
    size_t length = 0;
    while (lpFileName[length] != 0)
    {
        length++;
    }
    size_t inLeft = length * 2, outLeft = length * 4;
    char *in = (char *)lpFileName, *path = malloc(outLeft + 1), *out = path;
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    iconv(converter, &in, &inLeft, &out, &outLeft);
    iconv_close(converter);
    *out = 0;
    void *module = dlopen(path, RTLD_NOW);
    free(path);
    return module;
}

void *GetProcAddress(void *hModule, const char *procName)
{
    return dlsym(hModule, procName);
}
