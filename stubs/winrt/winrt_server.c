/*
 * Stand-in for the WinRTServer component that the projection in src/ calls: the activation
 * factories of WinRTServer.TestClass and WinRTServer.CalcClass, their instances, and the async
 * objects they return (Windows.Foundation's IAsyncAction, IAsyncOperation and
 * IAsyncOperationWithProgress beside IAsyncInfo). The build puts it into the program's folder as
 * WinRTServer.dll, where WinRT.Runtime finds it once the registry stand-in has no factory.
 * Its work is done for real from the caller's input, on the caller's thread.
 */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef int32_t hresult;
typedef void *hstring;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } guid;

/* From winrt_os.c, built into the same library. */
int32_t WindowsCreateString(const uint16_t *text, uint32_t length, hstring *string);
int32_t WindowsDeleteString(hstring string);
const uint16_t *WindowsGetStringRawBuffer(hstring string, uint32_t *length);

#define S_OK 0
#define S_FALSE 1
#define E_NOINTERFACE ((hresult)0x80004002)
#define E_INVALIDARG ((hresult)0x80070057)
#define E_OUTOFMEMORY ((hresult)0x8007000E)
#define E_ILLEGAL_STATE_CHANGE ((hresult)0x8000000D)
#define E_ILLEGAL_METHOD_CALL ((hresult)0x8000000E)
#define E_ILLEGAL_DELEGATE_ASSIGNMENT ((hresult)0x80000018)
#define CLASS_E_CLASSNOTAVAILABLE ((hresult)0x80040111)

enum { STARTED, COMPLETED, CANCELED, ERROR }; /* Windows.Foundation.AsyncStatus */

static const guid IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const guid IID_IInspectable = { 0xAF86E2E0, 0xB12D, 0x4C6A, { 0x9C, 0x5A, 0xD7, 0xAA, 0x65, 0x10, 0x1E, 0x90 } };
static const guid IID_IAgileObject = { 0x94EA2B94, 0xE9CC, 0x49E0, { 0xC0, 0xFF, 0xEE, 0x64, 0xCA, 0x8F, 0x5B, 0x90 } };
static const guid IID_IActivationFactory = { 0x00000035, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const guid IID_IAsyncInfo = { 0x00000036, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const guid IID_IAsyncAction = { 0x5A648006, 0x843A, 0x4DA9, { 0x86, 0x5B, 0x9D, 0x26, 0xE5, 0xDF, 0xAD, 0x7B } };
/* The parameterized ids, as WinRT.Runtime computes them. */
static const guid IID_IAsyncOperation_Int32 = { 0x968B9665, 0x06ED, 0x5774, { 0x8F, 0x53, 0x8E, 0xDE, 0xAB, 0xD5, 0xF7, 0xB5 } };
static const guid IID_IAsyncOperation_HelloStruct = { 0xCB30ED14, 0x1D8A, 0x5036, { 0x81, 0xD1, 0x16, 0x37, 0x37, 0xA6, 0xDA, 0xF5 } };
static const guid IID_IAsyncOperationWithProgress_HelloStruct_Int32 = { 0x79FF167F, 0x35E9, 0x5A8E, { 0xBB, 0xF3, 0xC9, 0xBF, 0x9D, 0x9A, 0x4B, 0x83 } };
static const guid IID_ITestClassClass = { 0x0E93F706, 0x3A18, 0x5531, { 0xA4, 0xBC, 0x5D, 0x14, 0x59, 0x70, 0xA5, 0xFE } };
static const guid IID_ICalcClassClass = { 0x2D16CC75, 0xE34F, 0x557E, { 0xB0, 0x5D, 0x9C, 0xFF, 0x02, 0xAF, 0xD8, 0x1D } };
static const guid IID_ICalcClassStatic = { 0x3B8465EC, 0x90E2, 0x54EB, { 0x97, 0x85, 0x58, 0xBC, 0x43, 0x49, 0x23, 0xFC } };

/* Slot i of the vtable of the interface pointer p, as a function of the given type. */
#define SLOT(p, i, type) ((type)(*(void ***)(p))[i])
#define ADDREF(p) SLOT(p, 1, uint32_t (*)(void *))(p)
#define RELEASE(p) SLOT(p, 2, uint32_t (*)(void *))(p)

typedef struct object object;
typedef struct {
    const char *name;         /* runtime class name; NULL for a factory */
    const guid *iid;          /* the interface at vtbl */
    const guid *second_iid;   /* the interface at second, or NULL */
    void (*destroy)(object *);
} kind;

struct object {
    void *const *vtbl;
    void *const *second;
    uint32_t refs;
    const kind *kind;
};

static int same(const guid *a, const guid *b)
{
    return memcmp(a, b, sizeof(guid)) == 0;
}

static object *create(const kind *k, size_t size, void *const *vtbl, void *const *second)
{
    object *o = calloc(1, size);
    if (o == NULL) return NULL;
    o->vtbl = vtbl;
    o->second = second;
    o->refs = 1;
    o->kind = k;
    return o;
}

static uint32_t obj_AddRef(object *this)
{
    return __atomic_add_fetch(&this->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t obj_Release(object *this)
{
    uint32_t refs = __atomic_sub_fetch(&this->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0) {
        if (this->kind->destroy != NULL) this->kind->destroy(this);
        free(this);
    }
    return refs;
}

static hresult obj_QueryInterface(object *this, const guid *iid, void **result)
{
    if (same(iid, &IID_IUnknown) || same(iid, &IID_IInspectable) || same(iid, &IID_IAgileObject) || same(iid, this->kind->iid))
        *result = this;
    else if (this->kind->second_iid != NULL && same(iid, this->kind->second_iid))
        *result = &this->second;
    else {
        *result = NULL;
        return E_NOINTERFACE;
    }
    obj_AddRef(this);
    return S_OK;
}

static hresult obj_GetIids(object *this, uint32_t *count, guid **iids)
{
    *count = 0;
    *iids = NULL;
    return S_OK;
}

static hresult create_string(const char *text, hstring *result)
{
    uint16_t wide[128];
    uint32_t n = 0;
    for (; text != NULL && text[n] != 0 && n < 128; n++) wide[n] = (uint8_t)text[n];
    return WindowsCreateString(wide, n, result);
}

static hresult obj_GetRuntimeClassName(object *this, hstring *name)
{
    return create_string(this->kind->name, name);
}

static hresult obj_GetTrustLevel(object *this, int32_t *level)
{
    *level = 0; /* BaseTrust */
    return S_OK;
}

/* The second interface of an object lies one pointer after its first. */
#define OUTER(p) ((object *)((char *)(p) - offsetof(object, second)))
static hresult second_QueryInterface(void *this, const guid *iid, void **result) { return obj_QueryInterface(OUTER(this), iid, result); }
static uint32_t second_AddRef(void *this) { return obj_AddRef(OUTER(this)); }
static uint32_t second_Release(void *this) { return obj_Release(OUTER(this)); }
static hresult second_GetIids(void *this, uint32_t *count, guid **iids) { return obj_GetIids(OUTER(this), count, iids); }
static hresult second_GetRuntimeClassName(void *this, hstring *name) { return obj_GetRuntimeClassName(OUTER(this), name); }
static hresult second_GetTrustLevel(void *this, int32_t *level) { return obj_GetTrustLevel(OUTER(this), level); }

#define INSPECTABLE (void *)obj_QueryInterface, (void *)obj_AddRef, (void *)obj_Release, \
    (void *)obj_GetIids, (void *)obj_GetRuntimeClassName, (void *)obj_GetTrustLevel
#define SECOND_INSPECTABLE (void *)second_QueryInterface, (void *)second_AddRef, (void *)second_Release, \
    (void *)second_GetIids, (void *)second_GetRuntimeClassName, (void *)second_GetTrustLevel

/* ---- async objects ---- */

typedef struct {
    hstring message;
    int64_t duration; /* Windows.Foundation.TimeSpan, in 100 ns ticks */
} hello_struct;

typedef struct {
    object base;
    uint32_t id;
    int32_t status;
    int32_t outcome;      /* the status the work ended in, taken when the operation completes */
    hresult error;
    int32_t value;        /* the int result, and the progress reported */
    hello_struct hello;
    void *completed;      /* handlers, one reference held on each */
    void *progress;
    int fired;
} async;

static uint32_t next_id;

static void async_destroy(object *o)
{
    async *a = (async *)o;
    if (a->completed != NULL) RELEASE(a->completed);
    if (a->progress != NULL) RELEASE(a->progress);
    WindowsDeleteString(a->hello.message);
}

/* The Completed handler runs exactly once, when both it and the end of the operation are there. */
static void fire(async *a)
{
    if (a->completed != NULL && a->status != STARTED && !__atomic_exchange_n(&a->fired, 1, __ATOMIC_SEQ_CST))
        SLOT(a->completed, 3, hresult (*)(void *, void *, int32_t))(a->completed, a, a->status);
}

static void complete(async *a)
{
    if (a->status == STARTED) a->status = a->outcome;
    fire(a);
}

static hresult async_put_Completed(async *this, void *handler)
{
    if (handler == NULL) return E_INVALIDARG;
    if (this->completed != NULL) return E_ILLEGAL_DELEGATE_ASSIGNMENT;
    ADDREF(handler);
    this->completed = handler;
    fire(this);
    return S_OK;
}

static hresult async_get_Completed(async *this, void **handler)
{
    if ((*handler = this->completed) != NULL) ADDREF(*handler);
    return S_OK;
}

static hresult results_ready(async *this)
{
    return this->status == COMPLETED ? S_OK : this->status == ERROR ? this->error : E_ILLEGAL_METHOD_CALL;
}

static hresult action_GetResults(async *this)
{
    return results_ready(this);
}

static hresult int_GetResults(async *this, int32_t *result)
{
    hresult hr = results_ready(this);
    *result = hr == S_OK ? this->value : 0;
    return hr;
}

/* The caller owns the string it gets. */
static hresult hello_GetResults(async *this, hello_struct *result)
{
    hresult hr = results_ready(this);
    memset(result, 0, sizeof *result);
    if (hr != S_OK) return hr;
    uint32_t length;
    const uint16_t *text = WindowsGetStringRawBuffer(this->hello.message, &length);
    result->duration = this->hello.duration;
    return WindowsCreateString(text, length, &result->message);
}

/* The with-progress operation does its reporting and ends when the caller attaches Completed,
 * so a Progress handler attached right after the call gets every report. */
static hresult progress_put_Progress(async *this, void *handler)
{
    if (handler == NULL) return E_INVALIDARG;
    if (this->progress != NULL) return E_ILLEGAL_DELEGATE_ASSIGNMENT;
    ADDREF(handler);
    this->progress = handler;
    return S_OK;
}

static hresult progress_get_Progress(async *this, void **handler)
{
    if ((*handler = this->progress) != NULL) ADDREF(*handler);
    return S_OK;
}

static hresult progress_put_Completed(async *this, void *handler)
{
    hresult hr = async_put_Completed(this, handler);
    if (hr != S_OK || this->status != STARTED) return hr;
    if (this->outcome == COMPLETED && this->progress != NULL)
        SLOT(this->progress, 3, hresult (*)(void *, void *, int32_t))(this->progress, this, this->value);
    complete(this);
    return S_OK;
}

#define AS_ASYNC(p) ((async *)OUTER(p))
static hresult info_get_Id(void *this, uint32_t *id) { *id = AS_ASYNC(this)->id; return S_OK; }
static hresult info_get_Status(void *this, int32_t *status) { *status = AS_ASYNC(this)->status; return S_OK; }
static hresult info_get_ErrorCode(void *this, hresult *error)
{
    *error = AS_ASYNC(this)->status == ERROR ? AS_ASYNC(this)->error : S_OK;
    return S_OK;
}
static hresult info_Cancel(void *this)
{
    async *a = AS_ASYNC(this);
    if (a->status == STARTED) {
        a->outcome = CANCELED;
        complete(a);
    }
    return S_OK;
}
static hresult info_Close(void *this)
{
    return AS_ASYNC(this)->status == STARTED ? E_ILLEGAL_STATE_CHANGE : S_OK;
}

static void *const async_info_vtbl[] = { SECOND_INSPECTABLE, (void *)info_get_Id, (void *)info_get_Status,
    (void *)info_get_ErrorCode, (void *)info_Cancel, (void *)info_Close };
static void *const action_vtbl[] = { INSPECTABLE, (void *)async_put_Completed, (void *)async_get_Completed, (void *)action_GetResults };
static void *const int_operation_vtbl[] = { INSPECTABLE, (void *)async_put_Completed, (void *)async_get_Completed, (void *)int_GetResults };
static void *const hello_operation_vtbl[] = { INSPECTABLE, (void *)async_put_Completed, (void *)async_get_Completed, (void *)hello_GetResults };
static void *const progress_operation_vtbl[] = { INSPECTABLE, (void *)progress_put_Progress, (void *)progress_get_Progress,
    (void *)progress_put_Completed, (void *)async_get_Completed, (void *)hello_GetResults };

static const kind action_kind = { "Windows.Foundation.IAsyncAction", &IID_IAsyncAction, &IID_IAsyncInfo, async_destroy };
static const kind int_operation_kind = { "Windows.Foundation.IAsyncOperation`1<Int32>", &IID_IAsyncOperation_Int32, &IID_IAsyncInfo, async_destroy };
static const kind hello_operation_kind = { "Windows.Foundation.IAsyncOperation`1<WinRTServer.HelloStruct>",
    &IID_IAsyncOperation_HelloStruct, &IID_IAsyncInfo, async_destroy };
static const kind progress_operation_kind = { "Windows.Foundation.IAsyncOperationWithProgress`2<WinRTServer.HelloStruct, Int32>",
    &IID_IAsyncOperationWithProgress_HelloStruct_Int32, &IID_IAsyncInfo, async_destroy };

static async *create_async(const kind *k, void *const *vtbl)
{
    async *a = (async *)create(k, sizeof(async), vtbl, async_info_vtbl);
    if (a != NULL) {
        a->id = __atomic_add_fetch(&next_id, 1, __ATOMIC_SEQ_CST);
        a->outcome = COMPLETED;
    }
    return a;
}

/* ---- TestClass ---- */

static int64_t ticks(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 10000000 + t.tv_nsec / 100;
}

/* Calls func(x, y) and keeps how it ended: its result in a message, or its failure. */
static void hello(async *a, void *func, int32_t x, int32_t y)
{
    int64_t start = ticks();
    hresult hr = SLOT(func, 3, hresult (*)(void *, int32_t, int32_t, int32_t *))(func, x, y, &a->value);
    a->hello.duration = ticks() - start;
    if (hr < 0) {
        a->outcome = ERROR;
        a->error = hr;
        return;
    }
    char text[64];
    snprintf(text, sizeof text, "func(%d, %d) = %d", x, y, a->value);
    create_string(text, &a->hello.message);
}

static hresult testclass_HelloAsync(object *this, void *func, int32_t x, int32_t y, void **operation)
{
    if (func == NULL) return E_INVALIDARG;
    async *a = create_async(&hello_operation_kind, hello_operation_vtbl);
    if (a == NULL) return E_OUTOFMEMORY;
    hello(a, func, x, y);
    complete(a);
    *operation = a;
    return S_OK;
}

static hresult testclass_HelloActionAsync(object *this, void **action)
{
    async *a = create_async(&action_kind, action_vtbl);
    if (a == NULL) return E_OUTOFMEMORY;
    complete(a);
    *action = a;
    return S_OK;
}

static hresult testclass_HelloActionWithProgress(object *this, void *func, int32_t x, int32_t y, void **operation)
{
    if (func == NULL) return E_INVALIDARG;
    async *a = create_async(&progress_operation_kind, progress_operation_vtbl);
    if (a == NULL) return E_OUTOFMEMORY;
    hello(a, func, x, y);
    *operation = a;
    return S_OK;
}

static void *const testclass_vtbl[] = { INSPECTABLE, (void *)testclass_HelloAsync, (void *)testclass_HelloActionAsync,
    (void *)testclass_HelloActionWithProgress };
static const kind testclass_kind = { "WinRTServer.TestClass", &IID_ITestClassClass, NULL, NULL };

/* ---- CalcClass ---- */

static void *const calcclass_vtbl[] = { INSPECTABLE };
static const kind calcclass_kind = { "WinRTServer.CalcClass", &IID_ICalcClassClass, NULL, NULL };

static int32_t add(int32_t x, int32_t y)
{
    return (int32_t)((uint32_t)x + (uint32_t)y);
}

static hresult calcstatic_Add(void *this, int32_t x, int32_t y, int32_t *result)
{
    *result = add(x, y);
    return S_OK;
}

static hresult calcstatic_AddAsync(void *this, int32_t x, int32_t y, void **operation)
{
    async *a = create_async(&int_operation_kind, int_operation_vtbl);
    if (a == NULL) return E_OUTOFMEMORY;
    a->value = add(x, y);
    complete(a);
    *operation = a;
    return S_OK;
}

/* ---- activation ---- */

static hresult testclass_factory_ActivateInstance(object *this, void **instance)
{
    return (*instance = create(&testclass_kind, sizeof(object), testclass_vtbl, NULL)) != NULL ? S_OK : E_OUTOFMEMORY;
}

static hresult calcclass_factory_ActivateInstance(object *this, void **instance)
{
    return (*instance = create(&calcclass_kind, sizeof(object), calcclass_vtbl, NULL)) != NULL ? S_OK : E_OUTOFMEMORY;
}

static void *const testclass_factory_vtbl[] = { INSPECTABLE, (void *)testclass_factory_ActivateInstance };
static void *const calcclass_factory_vtbl[] = { INSPECTABLE, (void *)calcclass_factory_ActivateInstance };
static void *const calcstatic_vtbl[] = { SECOND_INSPECTABLE, (void *)calcstatic_Add, (void *)calcstatic_AddAsync };
static const kind testclass_factory_kind = { NULL, &IID_IActivationFactory, NULL, NULL };
static const kind calcclass_factory_kind = { NULL, &IID_IActivationFactory, &IID_ICalcClassStatic, NULL };

static int named(hstring id, const char *name)
{
    uint32_t length, i;
    const uint16_t *text = WindowsGetStringRawBuffer(id, &length);
    for (i = 0; i < length && name[i] != 0 && text[i] == (uint8_t)name[i]; i++) {}
    return i == length && name[i] == 0;
}

hresult DllGetActivationFactory(hstring id, void **factory)
{
    if (named(id, "WinRTServer.TestClass"))
        *factory = create(&testclass_factory_kind, sizeof(object), testclass_factory_vtbl, NULL);
    else if (named(id, "WinRTServer.CalcClass"))
        *factory = create(&calcclass_factory_kind, sizeof(object), calcclass_factory_vtbl, calcstatic_vtbl);
    else {
        *factory = NULL;
        return CLASS_E_CLASSNOTAVAILABLE;
    }
    return *factory != NULL ? S_OK : E_OUTOFMEMORY;
}

hresult DllCanUnloadNow(void)
{
    return S_FALSE;
}
