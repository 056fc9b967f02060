/*
 * Stand-in for the desktop's URL handler under Mono 6.8 (LD_PRELOAD).
 * Mono's Process.Start(url) first tries to run "<cwd>/<url>" as a program and, when that fails,
 * never reaches xdg-open (its handler branch ends with the first attempt's failure). This library
 * makes that first attempt hand the URL to the xdg-open found on PATH (stubs/bin/xdg-open, the
 * browser stand-in): a path holding "://" counts as an existing program, and exec of it runs
 * "xdg-open <url>". Every other path goes to the C library unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <stdio.h>

/* The URL inside a path such as "/cwd/https://host/x", or NULL. */
static const char *url_in(const char *path)
{
    const char *sep = path ? strstr(path, "://") : NULL;
    if (!sep) return NULL;
    while (sep > path && sep[-1] != '/') sep--;
    return sep;
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (url_in(path)) return 0;
    if (!real) real = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *buf)
{
    static int (*real)(const char *, struct stat *);
    if (url_in(path)) { memset(buf, 0, sizeof *buf); buf->st_mode = S_IFREG | 0755; return 0; }
    if (!real) real = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "stat");
    return real(path, buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    const char *url = url_in(path);
    if (!real) real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    if (url) {
        char *open_argv[] = { "xdg-open", (char *)url, NULL };
        const char *dirs = getenv("PATH");
        char file[4096];
        while (dirs && *dirs) {
            size_t n = strcspn(dirs, ":");
            snprintf(file, sizeof file, "%.*s/xdg-open", (int)n, dirs);
            if (real(file, open_argv, envp) < 0 && errno != ENOENT && errno != EACCES) return -1;
            dirs += n + (dirs[n] == ':');
        }
        errno = ENOENT;
        return -1;
    }
    return real(path, argv, envp);
}
