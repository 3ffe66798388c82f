/* Stand-in for the kernel32.dll and user32.dll calls of TermXSA, for Mono on Linux: the entries
 * that its DllImports call, doing their work on this machine's processes through /proc, kill,
 * nice values and RLIMIT_RSS. The README's commands build it into libwin32.so. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <limits.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/resource.h>
#include <time.h>
#include <unistd.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_FILES 18
#define ERROR_INVALID_PARAMETER 87
#define INVALID_HANDLE_VALUE ((void *)-1)

/* PROCESSENTRY32 as ProcessControl declares it. */
typedef struct {
    uint32_t dwSize, cntUsage, th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

typedef struct { pid_t pid, ppid; int threads; char name[260]; } entry;

/* A handle is a snapshot (entries, next) or an opened process (pid). */
typedef struct { pid_t pid; entry *entries; int count, next; } handle;

static __thread int last_error;

static int fail(int error)
{
    last_error = error;
    return 0;
}

static int errno_error(void)
{
    return fail(errno == EPERM || errno == EACCES ? ERROR_ACCESS_DENIED : ERROR_INVALID_PARAMETER);
}

/* Reads the parent, thread count and state of a process; 0 when it is gone or not yet reaped. */
static int read_stat(pid_t pid, entry *e)
{
    char path[64], buf[1024], state = 'X';
    snprintf(path, sizeof path, "/proc/%d/stat", (int)pid);
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    size_t n = fread(buf, 1, sizeof buf - 1, f);
    fclose(f);
    buf[n] = 0;
    char *rest = strrchr(buf, ')');
    if (!rest || sscanf(rest + 2, "%c %d %*d %*d %*d %*d %*u %*u %*u %*u %*u %*u %*u %*d %*d %*d %*d %d",
                        &state, &e->ppid, &e->threads) != 3)
        return 0;
    return state != 'Z' && state != 'X';
}

static const char *base_name(const char *path)
{
    const char *slash = strrchr(path, '/');
    return slash ? slash + 1 : path;
}

/* The executable's base name; for the Mono runtime, the base name of the .exe assembly it runs. */
static void read_name(pid_t pid, char *name)
{
    char path[64], link[PATH_MAX], args[4096];
    snprintf(path, sizeof path, "/proc/%d/exe", (int)pid);
    ssize_t n = readlink(path, link, sizeof link - 1);
    if (n < 0) {
        snprintf(path, sizeof path, "/proc/%d/comm", (int)pid);
        FILE *f = fopen(path, "r");
        n = f ? (ssize_t)fread(link, 1, sizeof link - 1, f) : 0;
        if (f)
            fclose(f);
        while (n > 0 && link[n - 1] == '\n')
            n--;
    }
    link[n] = 0;
    snprintf(name, 260, "%s", base_name(link));
    if (strncmp(name, "mono", 4) != 0)
        return;

    snprintf(path, sizeof path, "/proc/%d/cmdline", (int)pid);
    FILE *f = fopen(path, "r");
    if (!f)
        return;
    n = (ssize_t)fread(args, 1, sizeof args - 1, f);
    fclose(f);
    args[n] = 0;
    for (char *arg = args + strlen(args) + 1; arg < args + n; arg += strlen(arg) + 1) {
        size_t len = strlen(arg);
        if (len > 4 && strcasecmp(arg + len - 4, ".exe") == 0) {
            snprintf(name, 260, "%s", base_name(arg));
            return;
        }
    }
}

static handle *valid(void *h)
{
    if (h == NULL || h == INVALID_HANDLE_VALUE) {
        last_error = ERROR_INVALID_HANDLE;
        return NULL;
    }
    return h;
}

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    (void)flags;
    (void)pid;
    DIR *proc = opendir("/proc");
    if (!proc) {
        errno_error();
        return INVALID_HANDLE_VALUE;
    }
    handle *snap = calloc(1, sizeof *snap);
    int size = 0;
    struct dirent *d;
    while ((d = readdir(proc)) != NULL) {
        if (!isdigit((unsigned char)d->d_name[0]))
            continue;
        entry e = { .pid = atoi(d->d_name) };
        if (!read_stat(e.pid, &e))
            continue;
        read_name(e.pid, e.name);
        if (snap->count == size)
            snap->entries = realloc(snap->entries, (size = size * 2 + 64) * sizeof(entry));
        snap->entries[snap->count++] = e;
    }
    closedir(proc);
    return snap;
}

int Process32Next(void *h, PROCESSENTRY32 *pe)
{
    handle *snap = valid(h);
    if (!snap)
        return 0;
    if (snap->next >= snap->count)
        return fail(ERROR_NO_MORE_FILES);
    entry *e = &snap->entries[snap->next++];
    uint32_t size = pe->dwSize;
    memset(pe, 0, sizeof *pe);
    pe->dwSize = size;
    pe->th32ProcessID = (uint32_t)e->pid;
    pe->th32ParentProcessID = (uint32_t)e->ppid;
    pe->cntThreads = (uint32_t)e->threads;
    memcpy(pe->szExeFile, e->name, sizeof pe->szExeFile);
    return 1;
}

int Process32First(void *h, PROCESSENTRY32 *pe)
{
    handle *snap = valid(h);
    if (!snap)
        return 0;
    snap->next = 0;
    return Process32Next(snap, pe);
}

int CloseHandle(void *h)
{
    handle *closing = valid(h);
    if (!closing)
        return 0;
    free(closing->entries);
    free(closing);
    return 1;
}

int32_t GetCurrentProcessId(void)
{
    return (int32_t)getpid();
}

int32_t GetLastError(void)
{
    return last_error;
}

void *OpenProcess(int32_t access, int32_t inherit, int32_t pid)
{
    (void)access;
    (void)inherit;
    if (pid <= 0 || (kill(pid, 0) != 0 && errno != EPERM)) {
        fail(ERROR_INVALID_PARAMETER);
        return NULL;
    }
    handle *process = calloc(1, sizeof *process);
    process->pid = pid;
    return process;
}

/* Ends the process, and waits up to a second until it is no longer listed. */
int32_t TerminateProcess(void *h, int32_t exitCode)
{
    (void)exitCode;
    handle *process = valid(h);
    if (!process)
        return 0;
    if (kill(process->pid, SIGKILL) != 0)
        return errno_error();
    entry e;
    struct timespec pause = { 0, 10 * 1000 * 1000 };
    for (int i = 0; i < 100 && read_stat(process->pid, &e); i++)
        nanosleep(&pause, NULL);
    return 1;
}

/* The priority classes of ProcessControl.ProcessPriority and the nice values they stand for. */
static const struct { int32_t cls, nice; } classes[] = {
    { 0x00000040, 19 }, { 0x00004000, 10 }, { 0x00000020, 0 },
    { 0x00008000, -5 }, { 0x00000080, -10 }, { 0x00000100, -20 },
};

int32_t SetPriorityClass(void *h, int32_t cls)
{
    handle *process = valid(h);
    if (!process)
        return 0;
    for (size_t i = 0; i < sizeof classes / sizeof classes[0]; i++)
        if (classes[i].cls == cls)
            return setpriority(PRIO_PROCESS, process->pid, classes[i].nice) == 0 ? 1 : errno_error();
    return fail(ERROR_INVALID_PARAMETER);
}

/* The class whose nice value is nearest the process's own. */
int32_t GetPriorityClass(void *h)
{
    handle *process = valid(h);
    if (!process)
        return 0;
    errno = 0;
    int nice = getpriority(PRIO_PROCESS, process->pid);
    if (errno != 0)
        return errno_error();
    size_t best = 0;
    for (size_t i = 1; i < sizeof classes / sizeof classes[0]; i++)
        if (abs(classes[i].nice - nice) < abs(classes[best].nice - nice))
            best = i;
    return classes[best].cls;
}

int32_t GetProcessWorkingSetSize(void *h, size_t *min, size_t *max)
{
    handle *process = valid(h);
    struct rlimit limit;
    if (!process)
        return 0;
    if (prlimit(process->pid, RLIMIT_RSS, NULL, &limit) != 0)
        return errno_error();
    *min = (size_t)limit.rlim_cur;
    *max = (size_t)limit.rlim_max;
    return 1;
}

int32_t SetProcessWorkingSetSize(void *h, size_t min, size_t max)
{
    handle *process = valid(h);
    struct rlimit limit = { (rlim_t)min, (rlim_t)max };
    if (!process)
        return 0;
    return prlimit(process->pid, RLIMIT_RSS, &limit, NULL) == 0 ? 1 : errno_error();
}

/* This host has no window messages between processes: nothing is sent. */
int PostMessageA(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd, (void)msg, (void)wParam, (void)lParam;
    return 0;
}

intptr_t SendMessageA(void *hWnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd, (void)msg, (void)wParam, (void)lParam;
    return 0;
}
