/*
 * Stand-in for CeeUtil.dll, the native helper of HPCEE.exe (part 003), which drives Windows'
 * BITS (relaunch when the server can be reached) and Task Scheduler (relaunch at a time), and
 * reads the user's locale and TAPI country.
 *
 * BITS jobs and scheduled tasks are kept as files in the folder named by STANDIN_JOBS_DIR:
 * "<job name>.bits" (url, file, program, parameter) and "<job name>.task" (program, parameter,
 * time), one "key=value" a line. The locale comes from LANG (e.g. en_US.UTF-8), the TAPI
 * country id from STANDIN_TAPI_COUNTRY.
 * Exports and argument types are those of the DllImports in lanucher/LaunchManager.cs and
 * util/CEEMENTProfile.cs (strings as char*, bool as a 4-byte BOOL).
 */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int BOOL;

/* Path of a job file; 0 when the folder is not set or the name can't be a file name. */
static int job_path(char *path, size_t size, const char *name, const char *ext)
{
    const char *dir = getenv("STANDIN_JOBS_DIR");
    if (dir == NULL || *dir == 0 || name == NULL || *name == 0 || strchr(name, '/') != NULL)
        return 0;
    return snprintf(path, size, "%s/%s.%s", dir, name, ext) < (int)size;
}

static BOOL write_job(const char *name, const char *ext, const char *text)
{
    char path[4096];
    FILE *f;
    if (!job_path(path, sizeof path, name, ext) || (f = fopen(path, "w")) == NULL)
        return 0;
    fputs(text, f);
    return fclose(f) == 0;
}

static BOOL job_exists(const char *name, const char *ext)
{
    char path[4096];
    return job_path(path, sizeof path, name, ext) && access(path, F_OK) == 0;
}

#define S(x) ((x) ? (x) : "")

BOOL _startBitsJob(const char *url, const char *file, const char *exe, const char *name, const char *param)
{
    char text[8192];
    snprintf(text, sizeof text, "url=%s\nfile=%s\nprogram=%s\nparameter=%s\n", S(url), S(file), S(exe), S(param));
    return write_job(name, "bits", text);
}

BOOL _startSchedulerJob(const char *exe, const char *name, const char *param,
                        int year, int month, int day, int hour, int minute)
{
    char text[8192];
    snprintf(text, sizeof text, "program=%s\nparameter=%s\ntime=%04d-%02d-%02d %02d:%02d\n",
             S(exe), S(param), year, month, day, hour, minute);
    return write_job(name, "task", text);
}

BOOL _cleanBitsJob(const char *name, char *description, int *error_code)
{
    char path[4096];
    const char *why = NULL;
    if (!job_path(path, sizeof path, name, "bits"))
    {
        why = "no job folder (STANDIN_JOBS_DIR) or invalid job name";
        *error_code = EINVAL;
    }
    else if (unlink(path) != 0)
    {
        why = strerror(errno);
        *error_code = errno;
    }
    if (why == NULL)
        return 1;
    /* The caller's buffer holds 256 characters. */
    snprintf(description, 256, "BITS job %s: %s", S(name), why);
    return 0;
}

BOOL _cleanSchedulerJob(const char *name)
{
    char path[4096];
    return job_path(path, sizeof path, name, "task") && unlink(path) == 0;
}

BOOL _isBitsJobRun(const char *name) { return job_exists(name, "bits"); }

BOOL _isSchedulerJobRun(const char *name) { return job_exists(name, "task"); }

BOOL getTAPICountryId(unsigned int *country)
{
    const char *v = getenv("STANDIN_TAPI_COUNTRY");
    char *end;
    unsigned long id;
    if (v == NULL || *v == 0)
        return 0;
    id = strtoul(v, &end, 10);
    if (*end != 0)
        return 0;
    *country = (unsigned int)id;
    return 1;
}

/* Language and country of LANG ("en_US.UTF-8" gives "en" and "US"); 0 when LANG has none. */
static int lang_parts(char lang[3], char country[3])
{
    const char *v = getenv("LANG");
    size_t l, c;
    if (v == NULL)
        return 0;
    l = strspn(v, "abcdefghijklmnopqrstuvwxyz");
    if (l != 2 || v[l] != '_')
        return 0;
    c = strspn(v + l + 1, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
    if (c != 2)
        return 0;
    memcpy(lang, v, l);
    lang[l] = 0;
    memcpy(country, v + l + 1, c);
    country[c] = 0;
    return 1;
}

BOOL getUserCountryCode(char *buf, int size)
{
    char lang[3], country[3];
    return lang_parts(lang, country) && snprintf(buf, size, "%s", country) < size;
}

BOOL getUserLangCountryCode(char *buf, int size)
{
    char lang[3], country[3];
    return lang_parts(lang, country) && snprintf(buf, size, "%s-%s", lang, country) < size;
}
