/* Stands in for kernel32's LoadLibrary, GetProcAddress and FreeLibrary, which Pixie.cs imports to load the Pixie
   library by path; TvLicensing.dll.config maps kernel32 to this library when not on Windows. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW | RTLD_LOCAL); }
void *GetProcAddress(void *module, const char *name) { return module ? dlsym(module, name) : 0; }
int FreeLibrary(void *module) { return module && dlclose(module) == 0; }
