/*
 * Stand-in for setupapi.dll, as far as part 002's driver repair (AudioDeviceDriver.UpdateDriver) calls
 * it: the present devices of the sound class are those of the machine file's <audio> section
 * (STANDIN_MACHINE, format at the top of stubs/machine.xml). Strings are UTF-8 (Mono marshals
 * CharSet.Auto so off Windows); the error codes are Windows', read back through errno.
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "devices.h"

#define DIGCF_PRESENT 0x02
#define SPDRP_DEVICEDESC 0
#define REG_SZ 1

/* {4d36e96c-e325-11ce-bfc1-08002be10318}, the sound, video and game controllers class, as laid out in memory. */
static const unsigned char media_class[16] = { 0x6c, 0xe9, 0x36, 0x4d, 0x25, 0xe3, 0xce, 0x11,
                                               0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18 };

static char *read_machine_file(void)
{
    const char *path = getenv("STANDIN_MACHINE");
    FILE *f = path == NULL ? NULL : fopen(path, "rb");
    char *text;
    long size;
    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = calloc(1, size + 1);
    if (text != NULL && fread(text, 1, size, f) != (size_t)size)
    {
        free(text);
        text = NULL;
    }
    fclose(f);
    return text;
}

/* The value of attribute name="..." in the tag starting at tag (up to its '>'); a new string or NULL. */
static char *attribute(const char *tag, const char *name)
{
    const char *end = strchr(tag, '>'), *p = tag, *value;
    size_t n = strlen(name);
    while ((p = strstr(p, name)) != NULL && (end == NULL || p < end))
    {
        if ((p[-1] == ' ' || p[-1] == '\t' || p[-1] == '\n') && p[n] == '=' && p[n + 1] == '"')
        {
            value = p + n + 2;
            return strndup(value, strcspn(value, "\""));
        }
        p += n;
    }
    return NULL;
}

void *SetupDiGetClassDevs(const unsigned char *classGuid, void *enumerator, void *hwndParent, unsigned int flags)
{
    char *text = read_machine_file(), *audio, *end, *tag, *present;
    device_set *set;
    (void)enumerator; (void)hwndParent;
    if (text == NULL)
    {
        errno = ENOENT;
        return (void *)-1;
    }
    set = calloc(1, sizeof *set);
    audio = strstr(text, "<audio>");
    end = audio == NULL ? NULL : strstr(audio, "</audio>");
    if (audio != NULL && end != NULL && memcmp(classGuid, media_class, 16) == 0)
    {
        for (tag = strstr(audio, "<device "); tag != NULL && tag < end; tag = strstr(tag + 1, "<device "))
        {
            present = attribute(tag, "present");
            if (!(flags & DIGCF_PRESENT) || present == NULL || strcmp(present, "false") != 0)
            {
                set->descriptions = realloc(set->descriptions, (set->count + 1) * sizeof(char *));
                set->descriptions[set->count] = attribute(tag, "description");
                if (set->descriptions[set->count] == NULL)
                    set->descriptions[set->count] = strdup("");
                set->count++;
            }
            free(present);
        }
    }
    free(text);
    return set;
}

BOOL SetupDiDestroyDeviceInfoList(device_set *set)
{
    uint32_t i;
    if (set == NULL || set == (void *)-1)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    for (i = 0; i < set->count; i++)
        free(set->descriptions[i]);
    free(set->descriptions);
    free(set);
    return 1;
}

BOOL SetupDiEnumDeviceInfo(device_set *set, uint32_t memberIndex, SP_DEVINFO_DATA *data)
{
    if (set == NULL || set == (void *)-1 || data == NULL)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (memberIndex >= set->count)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    memcpy(data->ClassGuid, media_class, 16);
    data->DevInst = memberIndex + 1;
    return 1;
}

BOOL SetupDiGetDeviceRegistryProperty(device_set *set, SP_DEVINFO_DATA *data, uint32_t property, uint32_t *regType,
                                      char *buffer, int bufferSize, int *requiredSize)
{
    const char *description = device_description(set, data);
    int needed;
    if (description == NULL || property != SPDRP_DEVICEDESC)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    needed = (int)strlen(description) + 1;
    *requiredSize = needed;
    *regType = REG_SZ;
    if (buffer == NULL || bufferSize < needed)
    {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(buffer, description, needed);
    return 1;
}
