/*
 * Stand-in for kernel32.dll's user location calls (GetUserGeoID, GetGeoInfo) that 006 asks for
 * the user's country. The location is the country of LANG (e.g. en_US.UTF-8: language "en",
 * country "US"); the geo id is the country's two letters as a number (GEOID_NOT_AVAILABLE when LANG has none).
 * GetGeoInfo answers GEO_RFC1766 ("en-US") and GEO_ISO2 ("US").
 */
#include <stdlib.h>
#include <string.h>
#include <ctype.h>

#define GEOID_NOT_AVAILABLE -1
#define GEO_ISO2 4
#define GEO_RFC1766 6

static int lang_parts(char *lang, char *country)
{
    const char *v = getenv("LANG");
    if (v == NULL || strlen(v) < 5 || v[2] != '_' || !isalpha((unsigned char)v[3]) || !isalpha((unsigned char)v[4]))
        return 0;
    lang[0] = (char)tolower((unsigned char)v[0]); lang[1] = (char)tolower((unsigned char)v[1]); lang[2] = 0;
    country[0] = (char)toupper((unsigned char)v[3]); country[1] = (char)toupper((unsigned char)v[4]); country[2] = 0;
    return 1;
}

int GetUserGeoID(int geoClass)
{
    char lang[3], country[3];
    (void)geoClass;
    return lang_parts(lang, country) ? (country[0] << 8) | country[1] : GEOID_NOT_AVAILABLE;
}

int GetGeoInfo(int geoId, int geoType, char *data, int size, int langId)
{
    char lang[3], country[3], text[8];
    (void)langId;
    if (!lang_parts(lang, country) || geoId != ((country[0] << 8) | country[1]))
        return 0;
    if (geoType == GEO_RFC1766)
    {
        strcpy(text, lang); strcat(text, "-"); strcat(text, country);
    }
    else if (geoType == GEO_ISO2)
        strcpy(text, country);
    else
        return 0;
    if (data == NULL || size == 0)
        return (int)strlen(text) + 1;
    if (size < (int)strlen(text) + 1)
        return 0;
    strcpy(data, text);
    return (int)strlen(text) + 1;
}
