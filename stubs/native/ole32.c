/*
 * Stand-in for ole32.dll's CoCreateInstance, which Mono calls when the code makes a COM class by its
 * CLSID (006: the network list manager, the app visibility service, BITS). No Windows component is
 * here, and Mono aborts the process when the class is refused, so each call gets a new bare object
 * that answers only IUnknown: a cast to the class's interface or a late-bound call on it fails in
 * the caller, as where the component is missing. (Mono keeps one wrapper per object address and
 * refuses a second class on the same address, so the objects are not shared.)
 */
#include <stdlib.h>
#include <string.h>

#define E_NOINTERFACE ((int)0x80004002)

typedef struct Unknown { const struct UnknownVtbl *vtbl; } Unknown;
typedef struct UnknownVtbl {
    int (*QueryInterface)(Unknown *self, const void *iid, void **object);
    unsigned int (*AddRef)(Unknown *self);
    unsigned int (*Release)(Unknown *self);
} UnknownVtbl;

static const unsigned char IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int QueryInterface(Unknown *self, const void *iid, void **object)
{
    *object = memcmp(iid, IID_IUnknown, sizeof IID_IUnknown) == 0 ? self : NULL;
    return *object ? 0 : E_NOINTERFACE;
}

/* The objects are a pointer each and are never freed, so no address is handed out twice. */
static unsigned int AddRef(Unknown *self) { return 1; }
static unsigned int Release(Unknown *self) { return 1; }

static const UnknownVtbl Vtbl = { QueryInterface, AddRef, Release };

int CoCreateInstance(const void *clsid, void *outer, unsigned int context, const void *iid, void **object)
{
    Unknown *created = malloc(sizeof *created);
    created->vtbl = &Vtbl;
    return QueryInterface(created, iid, object);
}
