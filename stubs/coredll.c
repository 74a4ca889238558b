/*
 * Stand-in for Windows CE's coredll.dll, so that Interop.DynamicDLL runs on Linux under Mono.
 * It holds only the two entry points DynamicDLL calls and hands them on to dlopen and dlclose.
 * Built into libcoredll.so by README's test command; Mono finds it through LD_LIBRARY_PATH.
 */
#include <dlfcn.h>

/* Returns the module's handle, or zero when it cannot be loaded. */
void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

/* Non-zero when the module was closed. */
int FreeLibrary(void *lib)
{
    return dlclose(lib) == 0;
}
