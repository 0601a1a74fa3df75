/* Stand-in for Windows: the few Win32, COM, C runtime and C++ string functions that the module
 * imports from "winstub", written for Linux so that the module runs in a 32-bit Mono process.
 * Wide characters are UTF-16; the ANSI code page is UTF-8; the registry lives in memory for the
 * life of the process. It is not the Windows API: only what the module calls is here. */
#include <malloc.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#if defined(__i386__)
#define WINAPI __attribute__((stdcall))
#define THISCALL __attribute__((thiscall))
#else
#define WINAPI
#define THISCALL
#endif

typedef uint16_t wchar16;
enum { ERROR_FILE_NOT_FOUND = 2, ERROR_INVALID_HANDLE = 6, ERROR_INSUFFICIENT_BUFFER = 122, ERROR_MORE_DATA = 234 };
enum { EINVAL_ = 22, ERANGE_ = 34, STRUNCATE_ = 80 };

static __thread unsigned last_error;

unsigned WINAPI GetLastError(void) { return last_error; }

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

/* Memory */

void *WINAPI CoTaskMemAlloc(size_t size) { return malloc(size); }
void WINAPI CoTaskMemFree(void *p) { free(p); }
void *WINAPI CoTaskMemRealloc(void *p, size_t size) { return realloc(p, size); }
void *new(size_t size) { return malloc(size); }
void delete(void *p) { free(p); }
void ReleaseNative(void *p) { free(p); }

/* Like realloc, and the bytes the block gains are zero. */
void *_recalloc(void *p, size_t count, size_t size)
{
    if (size && count > SIZE_MAX / size)
        return NULL;
    size_t old = p ? malloc_usable_size(p) : 0;
    char *q = realloc(p, count * size);
    if (q && malloc_usable_size(q) > old)
        memset(q + old, 0, malloc_usable_size(q) - old);
    return q;
}

/* Critical sections (recursive mutexes) and interlocked counts */

_Static_assert(sizeof(pthread_mutex_t) <= 24, "a critical section is 24 bytes");

void WINAPI InitializeCriticalSection(pthread_mutex_t *cs)
{
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(cs, &attr);
    pthread_mutexattr_destroy(&attr);
}

void WINAPI LeaveCriticalSection(pthread_mutex_t *cs) { pthread_mutex_unlock(cs); }
void WINAPI DeleteCriticalSection(pthread_mutex_t *cs) { pthread_mutex_destroy(cs); }
int WINAPI InterlockedIncrement(int *p) { return __atomic_add_fetch(p, 1, __ATOMIC_SEQ_CST); }
int WINAPI InterlockedDecrement(int *p) { return __atomic_sub_fetch(p, 1, __ATOMIC_SEQ_CST); }

/* Strings */

int WINAPI lstrlenA(const char *s) { return s ? (int) strlen(s) : 0; }
int WINAPI lstrlenW(const wchar16 *s) { return s ? (int) wlen(s) : 0; }

const char *WINAPI CharNextA(const char *p)
{
    if (!*p)
        return p;
    do
        p++;
    while ((*p & 0xC0) == 0x80);
    return p;
}

/* UTF-16 to UTF-8 for every code page. A zero dstlen asks for the size. */
int WINAPI WideCharToMultiByte(unsigned cp, unsigned flags, const wchar16 *src, int srclen, char *dst, int dstlen,
                               const char *defchar, int *useddef)
{
    if (srclen == -1)
        srclen = (int) wlen(src) + 1;
    int n = 0;
    for (int i = 0; i < srclen; i++) {
        unsigned c = src[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < srclen && src[i + 1] >= 0xDC00 && src[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (src[++i] - 0xDC00);
        else if (c >= 0xD800 && c < 0xE000)
            c = 0xFFFD;
        static const unsigned char lead[] = {0, 0, 0xC0, 0xE0, 0xF0};
        unsigned char out[4];
        int k = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        out[0] = lead[k] | (c >> (6 * (k - 1)));
        for (int j = 1; j < k; j++)
            out[j] = 0x80 | ((c >> (6 * (k - 1 - j))) & 0x3F);
        if (dstlen) {
            if (n + k > dstlen) {
                last_error = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            memcpy(dst + n, out, k);
        }
        n += k;
    }
    return n;
}

/* A BSTR keeps its length in bytes in the 4 bytes before its characters. */
wchar16 *WINAPI SysAllocString(const wchar16 *s)
{
    if (!s)
        return NULL;
    uint32_t len = wlen(s);
    uint32_t *block = malloc(4 + (len + 1) * 2);
    if (!block)
        return NULL;
    block[0] = len * 2;
    memcpy(block + 1, s, (len + 1) * 2);
    return (wchar16 *) (block + 1);
}

void WINAPI SysFreeString(wchar16 *s)
{
    if (s)
        free((uint32_t *) s - 1);
}

/* The C runtime's secure copies: 0, or EINVAL, ERANGE, STRUNCATE. */

int memcpy_s(void *dst, size_t size, const void *src, size_t count)
{
    if (!count)
        return 0;
    if (!dst)
        return EINVAL_;
    if (!src || size < count) {
        memset(dst, 0, size);
        return src ? ERANGE_ : EINVAL_;
    }
    memcpy(dst, src, count);
    return 0;
}

int strcpy_s(char *dst, size_t size, const char *src)
{
    if (!dst || !size)
        return EINVAL_;
    dst[0] = 0;
    if (!src)
        return EINVAL_;
    size_t n = strlen(src);
    if (n >= size)
        return ERANGE_;
    memcpy(dst, src, n + 1);
    return 0;
}

int strcat_s(char *dst, size_t size, const char *src)
{
    if (!dst || !size)
        return EINVAL_;
    size_t d = strnlen(dst, size);
    if (!src || d == size) {
        dst[0] = 0;
        return EINVAL_;
    }
    size_t n = strlen(src);
    if (d + n >= size) {
        dst[0] = 0;
        return ERANGE_;
    }
    memcpy(dst + d, src, n + 1);
    return 0;
}

/* At most count bytes of src, then a null; a count of (size_t) -1 truncates to fit. */
int _mbsnbcpy_s(char *dst, size_t size, const char *src, size_t count)
{
    if (!dst && !size && !count)
        return 0;
    if (!dst || !size)
        return EINVAL_;
    dst[0] = 0;
    if (!src)
        return EINVAL_;
    size_t n = strnlen(src, count);
    int result = 0;
    if (n >= size) {
        if (count != (size_t) -1)
            return ERANGE_;
        n = size - 1;
        result = STRUNCATE_;
    }
    memcpy(dst, src, n);
    dst[n] = 0;
    return result;
}

void _invalid_parameter_noinfo(void)
{
    fputs("invalid parameter: the C runtime ends the process\n", stderr);
    _exit(EXIT_FAILURE);
}

void _cexit(void) { fflush(NULL); }

/* The registry: keys by full path (the root's number, then the subkeys), never removed. A key's
 * handle is the key itself. */

typedef struct value { struct value *next; char *name; unsigned type, size; unsigned char *data; } value;
typedef struct key { struct key *next; char *path; value *values; } key;
static key *keys;
static pthread_mutex_t registry_lock = PTHREAD_MUTEX_INITIALIZER;

static key *find_key(uintptr_t handle)
{
    for (key *k = keys; k; k = k->next)
        if ((uintptr_t) k == handle)
            return k;
    return NULL;
}

static value *find_value(key *k, const char *name)
{
    for (value *v = k->values; v; v = v->next)
        if (!strcasecmp(v->name, name ? name : ""))
            return v;
    return NULL;
}

int WINAPI RegCreateKeyExA(uintptr_t parent, const char *subkey, unsigned reserved, char *cls, unsigned options,
                           unsigned sam, void *security, uintptr_t *result, unsigned *disposition)
{
    pthread_mutex_lock(&registry_lock);
    key *base = find_key(parent);
    char root[16];
    snprintf(root, sizeof root, "%08lx", (unsigned long) parent);
    if (!base && parent < 0x80000000u) {
        pthread_mutex_unlock(&registry_lock);
        return ERROR_INVALID_HANDLE;
    }
    const char *prefix = base ? base->path : root;
    char *path = malloc(strlen(prefix) + strlen(subkey) + 2);
    sprintf(path, "%s\\%s", prefix, subkey);
    key *k = keys;
    while (k && strcasecmp(k->path, path))
        k = k->next;
    if (disposition)
        *disposition = k ? 2 : 1;
    if (k)
        free(path);
    else {
        k = calloc(1, sizeof *k);
        k->path = path;
        k->next = keys;
        keys = k;
    }
    *result = (uintptr_t) k;
    pthread_mutex_unlock(&registry_lock);
    return 0;
}

int WINAPI RegCloseKey(uintptr_t handle) { return find_key(handle) ? 0 : ERROR_INVALID_HANDLE; }

int WINAPI RegSetValueExA(uintptr_t handle, const char *name, unsigned reserved, unsigned type, const unsigned char *data,
                          unsigned size)
{
    pthread_mutex_lock(&registry_lock);
    key *k = find_key(handle);
    value *v = k ? find_value(k, name) : NULL;
    if (k && !v) {
        v = calloc(1, sizeof *v);
        v->name = strdup(name ? name : "");
        v->next = k->values;
        k->values = v;
    }
    if (v) {
        free(v->data);
        v->data = malloc(size ? size : 1);
        memcpy(v->data, data, size);
        v->type = type;
        v->size = size;
    }
    pthread_mutex_unlock(&registry_lock);
    return k ? 0 : ERROR_INVALID_HANDLE;
}

int WINAPI RegQueryValueExA(uintptr_t handle, const char *name, unsigned *reserved, unsigned *type, unsigned char *data,
                            unsigned *size)
{
    pthread_mutex_lock(&registry_lock);
    key *k = find_key(handle);
    value *v = k ? find_value(k, name) : NULL;
    int result = !k ? ERROR_INVALID_HANDLE : !v ? ERROR_FILE_NOT_FOUND : 0;
    if (v) {
        if (type)
            *type = v->type;
        if (data && *size < v->size)
            result = ERROR_MORE_DATA;
        else if (data)
            memcpy(data, v->data, v->size);
        if (size)
            *size = v->size;
    }
    pthread_mutex_unlock(&registry_lock);
    return result;
}

/* C++ strings (28 bytes): characters on the heap, or none while empty. */

typedef struct { void *proxy; void *chars; unsigned size, capacity; char unused[12]; } cxxstring;
_Static_assert(sizeof(cxxstring) == 28, "a string is 28 bytes");
static const wchar16 empty_wide[1];

THISCALL const char *NarrowStringCStr(const cxxstring *s) { return s->chars ? s->chars : ""; }

THISCALL cxxstring *WideStringConstruct(cxxstring *s)
{
    memset(s, 0, sizeof *s);
    return s;
}

static void wide_assign(cxxstring *s, const wchar16 *chars, unsigned n)
{
    if (n + 1 > s->capacity) {
        wchar16 *block = malloc((n + 1) * 2);
        memcpy(block, chars, n * 2);
        free(s->chars);
        s->chars = block;
        s->capacity = n + 1;
    } else
        memmove(s->chars, chars, n * 2);
    ((wchar16 *) s->chars)[n] = 0;
    s->size = n;
}

THISCALL const wchar16 *WideStringCStr(const cxxstring *s) { return s->chars ? s->chars : empty_wide; }

THISCALL cxxstring *WideStringCopyConstruct(cxxstring *s, const cxxstring *other)
{
    WideStringConstruct(s);
    wide_assign(s, WideStringCStr(other), other->size);
    return s;
}

THISCALL void WideStringDestroy(cxxstring *s)
{
    free(s->chars);
    WideStringConstruct(s);
}

THISCALL cxxstring *WideStringAssign(cxxstring *s, const cxxstring *other)
{
    if (s != other)
        wide_assign(s, WideStringCStr(other), other->size);
    return s;
}

THISCALL cxxstring *WideStringAssignChars(cxxstring *s, const wchar16 *chars)
{
    wide_assign(s, chars, wlen(chars));
    return s;
}

THISCALL void WideStringSwap(cxxstring *a, cxxstring *b)
{
    cxxstring t = *a;
    *a = *b;
    *b = t;
}
