/*
 * Stand-in for newdev.dll's DiInstallDevice, as part 002's driver repair calls it: "reinstalls" a
 * device of a set from the setupapi.dll stand-in (setupapi.c) by appending "reinstalled <description>"
 * to the file named by STANDIN_DEVICE_LOG. No reboot is needed.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include "devices.h"

#define ERROR_WRITE_FAULT 29

BOOL DiInstallDevice(void *hwndParent, device_set *set, SP_DEVINFO_DATA *data, void *driverInfo, uint32_t flags, BOOL *needReboot)
{
    const char *description = device_description(set, data), *path = getenv("STANDIN_DEVICE_LOG");
    FILE *log;
    int written;
    (void)hwndParent; (void)driverInfo; (void)flags;
    if (description == NULL)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (path == NULL || (log = fopen(path, "a")) == NULL)
    {
        errno = ERROR_WRITE_FAULT;
        return 0;
    }
    written = fprintf(log, "reinstalled %s\n", description) >= 0;
    if (fclose(log) != 0 || !written)
    {
        errno = ERROR_WRITE_FAULT;
        return 0;
    }
    *needReboot = 0;
    return 1;
}
