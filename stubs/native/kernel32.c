/* Stands in for kernel32.dll's LoadLibrary and GetProcAddress, as FeatureFlagHelper calls them:
   a library is loaded by its file path with dlopen and an export is looked up with dlsym. */
#include <dlfcn.h>

void *LoadLibrary(const char *lpFileName)
{
    return dlopen(lpFileName, RTLD_NOW);
}

void *GetProcAddress(void *hModule, const char *procName)
{
    return dlsym(hModule, procName);
}
