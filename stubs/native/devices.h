/*
 * Shared by the setupapi.dll and newdev.dll stand-ins (setupapi.c, newdev.c): the device information
 * set SetupDiGetClassDevs hands out and the SP_DEVINFO_DATA the callers pass, as the DllImports in
 * 002_TelteVelModels/src/AudioDeviceDriver.cs declare it. A device's DevInst is its index in the set + 1.
 */
#include <stdint.h>

#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259

typedef int BOOL;

typedef struct
{
    uint32_t count;
    char **descriptions;
} device_set;

typedef struct
{
    uint32_t cbSize;
    unsigned char ClassGuid[16];
    uint32_t DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

/* The set's description of the device, NULL when the set or DevInst is not valid. */
static const char *device_description(const device_set *set, const SP_DEVINFO_DATA *data)
{
    if (set == NULL || set == (void *)-1 || data == NULL || data->DevInst < 1 || data->DevInst > set->count)
        return NULL;
    return set->descriptions[data->DevInst - 1];
}
