/*
 * Stand-in for the Android emulator's native control library MumuDll.dll (the emulator is a host
 * program that cannot be had here). It exports, with the same cdecl signatures, the functions of
 * AppStore.Mutu.NemuApi that the AppStore calls, and keeps real state for player 0: stopped ->
 * starting -> started (one second after launchPlayer), the installed apps (the package of an
 * installed file is its file name without extension; kept in <root>/MumuDll.apps across runs),
 * the app in the foreground, and a log at the path given to initLogFile.
 * Strings are ANSI (UTF-8 on Linux) except init's root, which is UTF-16 (LPWStr).
 * Built by tests/Program.Tests/Program.Tests.csproj with the machine's cc as MumuDll.dll.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))

static pthread_mutex_t lock_mx = PTHREAD_MUTEX_INITIALIZER;
static void lock(void) { pthread_mutex_lock(&lock_mx); }
static void unlock(void) { pthread_mutex_unlock(&lock_mx); }

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

#define STOPPED 0
#define STARTING 1
#define STARTED 3
#define START_MS 1000
#define MAX_APPS 256
#define NAME_LEN 256
#define LAUNCHER "com.mumu.launcher"

static char log_path[1024];
static char root[1024];
static int connected = 0;
static int status = STOPPED;
static long long launch_at = 0;
static char apps[MAX_APPS][NAME_LEN];
static int app_count = 0;
static char running[NAME_LEN];
static char cur_install[NAME_LEN];
static int cur_install_set = 0;
static char *installed_json = NULL;

static void log_line(const char *fmt, ...)
{
    FILE *f;
    va_list ap;
    if (log_path[0] == 0 || (f = fopen(log_path, "a")) == NULL)
        return;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

static void apps_file(char *buf, size_t size)
{
    snprintf(buf, size, "%s/MumuDll.apps", root);
}

static void load_apps(void)
{
    char path[1100], line[NAME_LEN + 2];
    FILE *f;
    app_count = 0;
    apps_file(path, sizeof path);
    if ((f = fopen(path, "r")) == NULL)
        return;
    while (app_count < MAX_APPS && fgets(line, sizeof line, f) != NULL)
    {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] != 0)
            strcpy(apps[app_count++], line);
    }
    fclose(f);
}

static void save_apps(void)
{
    char path[1100];
    FILE *f;
    int i;
    apps_file(path, sizeof path);
    if ((f = fopen(path, "w")) == NULL)
        return;
    for (i = 0; i < app_count; i++)
        fprintf(f, "%s\n", apps[i]);
    fclose(f);
}

static int find_app(const char *pkg)
{
    int i;
    for (i = 0; pkg != NULL && i < app_count; i++)
        if (strcmp(apps[i], pkg) == 0)
            return i;
    return -1;
}

/* Moves a starting player on to started once its start time has passed. */
static void update_status(void)
{
    if (status == STARTING && now_ms() - launch_at >= START_MS)
    {
        status = STARTED;
        strcpy(running, LAUNCHER);
        log_line("player 0 started");
    }
}

static int started(int index)
{
    update_status();
    return index == 0 && status == STARTED;
}

EXPORT void initLogFile(const char *path)
{
    lock();
    snprintf(log_path, sizeof log_path, "%s", path != NULL ? path : "");
    log_line("initLogFile %s", log_path);
    unlock();
}

/* root arrives as UTF-16; it is kept as UTF-8. */
EXPORT void init(const unsigned short *wroot)
{
    size_t n = 0;
    lock();
    while (wroot != NULL && *wroot != 0 && n + 4 < sizeof root)
    {
        unsigned int c = *wroot++;
        if (c >= 0xD800 && c < 0xDC00 && *wroot >= 0xDC00 && *wroot < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*wroot++ - 0xDC00);
        if (c < 0x80)
            root[n++] = (char)c;
        else if (c < 0x800)
        {
            root[n++] = (char)(0xC0 | (c >> 6));
            root[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            root[n++] = (char)(0xE0 | (c >> 12));
            root[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            root[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            root[n++] = (char)(0xF0 | (c >> 18));
            root[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            root[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            root[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    root[n] = 0;
    load_apps();
    log_line("init %s, %d apps", root, app_count);
    unlock();
}

EXPORT int connectPlayer(int index)
{
    struct stat st;
    int r;
    lock();
    r = (index == 0 && root[0] != 0 && stat(root, &st) == 0) ? 0 : -1;
    if (r == 0)
        connected = 1;
    log_line("connectPlayer %d -> %d", index, r);
    unlock();
    return r;
}

EXPORT int launchPlayer(int index)
{
    int r = -1;
    lock();
    update_status();
    if (index == 0 && connected)
    {
        if (status == STOPPED)
        {
            status = STARTING;
            launch_at = now_ms();
        }
        r = 0;
    }
    log_line("launchPlayer %d -> %d", index, r);
    unlock();
    return r;
}

EXPORT int shutdownPlayer(int index)
{
    int r = -1;
    lock();
    if (index == 0 && status != STOPPED)
    {
        status = STOPPED;
        running[0] = 0;
        r = 0;
    }
    log_line("shutdownPlayer %d -> %d", index, r);
    unlock();
    return r;
}

EXPORT int getPlayerStatus(int index)
{
    int r;
    lock();
    update_status();
    r = index == 0 ? status : STOPPED;
    unlock();
    return r;
}

EXPORT int showPlayerWindow(int index)
{
    int r = -1;
    lock();
    if (started(index))
    {
        r = 0;
    }
    log_line("showPlayerWindow %d -> %d", index, r);
    unlock();
    return r;
}

EXPORT int launchApp(int index, const char *pkg)
{
    int r = -1;
    lock();
    if (started(index) && find_app(pkg) >= 0)
    {
        snprintf(running, sizeof running, "%s", pkg);
        r = 0;
    }
    log_line("launchApp %s -> %d", pkg != NULL ? pkg : "", r);
    unlock();
    return r;
}

EXPORT int closeApp(int index, const char *pkg)
{
    int r = -1;
    lock();
    if (started(index) && pkg != NULL && strcmp(running, pkg) == 0)
    {
        strcpy(running, LAUNCHER);
        r = 0;
    }
    log_line("closeApp %s -> %d", pkg != NULL ? pkg : "", r);
    unlock();
    return r;
}

/* The package of the installed file is its file name without directory and extension. */
EXPORT int installApp(int index, const char *path)
{
    struct stat st;
    const char *name, *p;
    size_t len;
    int r = -1;
    lock();
    strcpy(cur_install, "ERROR");
    if (started(index) && path != NULL && stat(path, &st) == 0 && S_ISREG(st.st_mode))
    {
        name = path;
        for (p = path; *p != 0; p++)
            if (*p == '/' || *p == '\\')
                name = p + 1;
        p = strrchr(name, '.');
        len = p != NULL && p != name ? (size_t)(p - name) : strlen(name);
        if (len > 0 && len < NAME_LEN)
        {
            memcpy(cur_install, name, len);
            cur_install[len] = 0;
            if (find_app(cur_install) < 0 && app_count < MAX_APPS)
                strcpy(apps[app_count++], cur_install);
            save_apps();
            r = 0;
        }
        else
            strcpy(cur_install, "ERROR");
    }
    cur_install_set = 1;
    log_line("installApp %s -> %s", path != NULL ? path : "", cur_install);
    unlock();
    return r;
}

EXPORT int uninstallApp(int index, const char *pkg)
{
    int i, r = -1;
    lock();
    if (started(index) && (i = find_app(pkg)) >= 0)
    {
        if (strcmp(running, pkg) == 0)
            strcpy(running, LAUNCHER);
        memmove(apps[i], apps[i + 1], (size_t)(app_count - i - 1) * NAME_LEN);
        app_count--;
        save_apps();
        r = 0;
    }
    log_line("uninstallApp %s -> %d", pkg != NULL ? pkg : "", r);
    unlock();
    return r;
}

static size_t put_json_string(char *out, const char *str)
{
    size_t n = 0;
    out[n++] = '"';
    for (; *str != 0; str++)
    {
        if (*str == '"' || *str == '\\')
            out[n++] = '\\';
        out[n++] = *str;
    }
    out[n++] = '"';
    return n;
}

/* Takes a snapshot of the installed apps as JSON [{appName,packageName,version}], read by GetInstallPackage. */
EXPORT int getInstalledApps(int index)
{
    size_t n = 0;
    int i, r = -1;
    lock();
    free(installed_json);
    installed_json = NULL;
    if (started(index))
    {
        installed_json = malloc(3 + (size_t)app_count * (4 * NAME_LEN + 64));
        installed_json[n++] = '[';
        for (i = 0; i < app_count; i++)
        {
            n += (size_t)sprintf(installed_json + n, "%s{\"appName\":", i > 0 ? "," : "");
            n += put_json_string(installed_json + n, apps[i]);
            n += (size_t)sprintf(installed_json + n, ",\"packageName\":");
            n += put_json_string(installed_json + n, apps[i]);
            n += (size_t)sprintf(installed_json + n, ",\"version\":\"\"}");
        }
        installed_json[n++] = ']';
        installed_json[n] = 0;
        r = 0;
    }
    log_line("getInstalledApps %d -> %d", index, r);
    unlock();
    return r;
}

EXPORT const char *GetCurrentRunningApp(void)
{
    const char *r;
    lock();
    r = started(0) ? running : NULL;
    unlock();
    return r;
}

EXPORT const char *GetInstallPackage(void)
{
    return installed_json;
}

EXPORT const char *GetCurInstallPackage(void)
{
    return cur_install_set ? cur_install : NULL;
}
