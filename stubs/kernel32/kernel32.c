/*
 * Stand-in for Windows' kernel32.dll on Linux, so that MyLib's native-DLL loading
 * (MyDllLoaderClass, MyWin32API.GetErrorMessage) runs here unchanged.
 * LoadLibrary, GetProcAddress and FreeLibrary go to dlopen, dlsym and dlclose. A failed load sets
 * errno, where .NET on Linux looks for the last error of an import with SetLastError, to 126
 * (Windows' "module not found") and keeps dlerror's text, which FormatMessage gives back for that
 * code; other codes get strerror's text. LocalFree frees FormatMessage's text.
 * tests/Tests.csproj builds it with gcc as libkernel32.dll.so, the file .NET on Linux looks for
 * when an import names "kernel32.dll".
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_MOD_NOT_FOUND 126

static __thread char load_error[1024];

/* The path comes as UTF-8: the import names no CharSet. */
void *LoadLibrary(const char *path)
{
    void *module = dlopen(path, RTLD_NOW);
    if (module == NULL)
    {
        const char *err = dlerror();
        errno = ERROR_MOD_NOT_FOUND;
        strncpy(load_error, err != NULL ? err : "", sizeof load_error - 1);
    }
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    /* dlsym(NULL) would search the whole process; a module that failed to load finds nothing. */
    return module != NULL ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

/* Called with FORMAT_MESSAGE_ALLOCATE_BUFFER: buffer receives a malloc'd text for LocalFree. */
int FormatMessage(int flags, void *source, int messageId, int languageId, char **buffer, int size, void *arguments)
{
    const char *text = (messageId == ERROR_MOD_NOT_FOUND && load_error[0] != '\0') ? load_error : strerror(messageId);
    *buffer = strdup(text);
    return (int)strlen(text);
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}
