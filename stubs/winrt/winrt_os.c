/*
 * Stand-in for the Windows Runtime's OS functions that WinRT.Runtime P/Invokes: strings
 * (api-ms-win-core-winrt-string-l1-1-0.dll), activation (api-ms-win-core-winrt-l1-1-0.dll), COM
 * apartments and contexts (api-ms-win-core-com-l1-1-0.dll, -l1-1-1.dll), error info (oleaut32.dll)
 * and module loading (kernel32.dll, over dlopen). The build copies one shared library under each of
 * those names into the program's folder. It is not the Windows Runtime: there is no class registry,
 * no apartments and no marshaling, only what lets the projection run on this machine.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_NOTIMPL ((int32_t)0x80004001)
#define E_INVALIDARG ((int32_t)0x80070057)
#define E_OUTOFMEMORY ((int32_t)0x8007000E)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

/* An HSTRING points at this; a reference string keeps it in the caller's header and owns nothing. */
typedef struct {
    uint32_t is_reference;
    uint32_t length;
    const uint16_t *buffer;
} hstring;

int32_t WindowsCreateString(const uint16_t *text, uint32_t length, hstring **string)
{
    if (string == NULL || (text == NULL && length != 0)) return E_INVALIDARG;
    *string = NULL;
    if (length == 0) return S_OK;
    hstring *s = malloc(sizeof(hstring) + (length + 1) * sizeof(uint16_t));
    if (s == NULL) return E_OUTOFMEMORY;
    uint16_t *copy = (uint16_t *)(s + 1);
    memcpy(copy, text, length * sizeof(uint16_t));
    copy[length] = 0;
    s->is_reference = 0;
    s->length = length;
    s->buffer = copy;
    *string = s;
    return S_OK;
}

int32_t WindowsCreateStringReference(const uint16_t *text, uint32_t length, hstring *header, hstring **string)
{
    if (string == NULL || header == NULL || (text == NULL && length != 0)) return E_INVALIDARG;
    *string = NULL;
    if (length == 0) return S_OK;
    header->is_reference = 1;
    header->length = length;
    header->buffer = text;
    *string = header;
    return S_OK;
}

int32_t WindowsDeleteString(hstring *string)
{
    if (string != NULL && !string->is_reference) free(string);
    return S_OK;
}

const uint16_t *WindowsGetStringRawBuffer(hstring *string, uint32_t *length)
{
    static const uint16_t empty[1];
    if (length != NULL) *length = string != NULL ? string->length : 0;
    return string != NULL ? string->buffer : empty;
}

/* No registry: WinRT.Runtime then loads <class namespace>.dll from the program's folder itself. */
int32_t RoGetActivationFactory(hstring *class_id, const void *iid, void **factory)
{
    if (factory != NULL) *factory = NULL;
    return REGDB_E_CLASSNOTREG;
}

int32_t CoIncrementMTAUsage(void **cookie)
{
    *cookie = (void *)1;
    return S_OK;
}

int32_t CoDecrementMTAUsage(void *cookie)
{
    return S_OK;
}

/* One process-wide context: every thread shares it, so calls never need to change context. */
typedef struct context context;
typedef struct {
    int32_t (*QueryInterface)(context *, const void *, void **);
    uint32_t (*AddRef)(context *);
    uint32_t (*Release)(context *);
    int32_t (*ContextCallback)(context *, int32_t (*)(void *), void *, const void *, int32_t, void *);
} context_vtbl;
struct context {
    const context_vtbl *vtbl;
};

static int32_t context_QueryInterface(context *this, const void *iid, void **object)
{
    static const uint8_t iunknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    static const uint8_t icontextcallback[16] = { 0xDA, 0x01, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };
    if (memcmp(iid, iunknown, 16) != 0 && memcmp(iid, icontextcallback, 16) != 0) {
        *object = NULL;
        return (int32_t)0x80004002; /* E_NOINTERFACE */
    }
    *object = this;
    return S_OK;
}
static uint32_t context_AddRef(context *this) { return 1; }
static uint32_t context_Release(context *this) { return 1; }
static int32_t context_ContextCallback(context *this, int32_t (*callback)(void *), void *data, const void *iid, int32_t method, void *unknown)
{
    return callback(data);
}
static const context_vtbl the_context_vtbl = { context_QueryInterface, context_AddRef, context_Release, context_ContextCallback };
static context the_context = { &the_context_vtbl };

int32_t CoGetContextToken(uintptr_t *token)
{
    *token = (uintptr_t)&the_context;
    return S_OK;
}

int32_t CoGetObjectContext(const void *iid, void **object)
{
    return context_QueryInterface(&the_context, iid, object);
}

int32_t CoCreateFreeThreadedMarshaler(void *outer, void **marshaler)
{
    *marshaler = NULL;
    return E_NOTIMPL;
}

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **object)
{
    *object = NULL;
    return REGDB_E_CLASSNOTREG;
}

int32_t RoGetAgileReference(uint32_t options, const void *iid, void *unknown, void **reference)
{
    *reference = NULL;
    return E_NOTIMPL;
}

/* Nothing reads error info back here, so there is nothing to keep. */
int32_t SetErrorInfo(uint32_t reserved, void *info)
{
    return S_OK;
}

/* The path comes in UTF-16 and goes to dlopen in UTF-8; a library that is not there gives NULL. */
void *LoadLibraryExW(const uint16_t *path, void *file, uint32_t flags)
{
    char name[4096], *out = name, *end = name + sizeof name - 5;
    for (; *path != 0 && out < end; path++) {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++path - 0xDC00);
        if (c < 0x80) {
            *out++ = (char)c;
        } else if (c < 0x800) {
            *out++ = (char)(0xC0 | c >> 6);
            *out++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *out++ = (char)(0xE0 | c >> 12);
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        } else {
            *out++ = (char)(0xF0 | c >> 18);
            *out++ = (char)(0x80 | (c >> 12 & 0x3F));
            *out++ = (char)(0x80 | (c >> 6 & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = 0;
    return *path == 0 ? dlopen(name, RTLD_NOW | RTLD_LOCAL) : NULL;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int32_t FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
