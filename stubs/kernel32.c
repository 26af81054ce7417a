/* Stand-in for the Windows Tool Help calls that ProcessQuery imports from kernel32.dll
 * (CreateToolhelp32Snapshot, Process32First, Process32Next, and CloseHandle for the snapshot),
 * over Linux's /proc. The build compiles it with cc as kernel32.dll.so, the file .NET looks for,
 * off Windows only. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ProcessQuery.PROCESSENTRY32 as .NET marshals it. */
typedef struct {
    uint32_t dwSize;
    uint32_t cntUsage;
    uint32_t th32ProcessID;
    void *th32DefaultHeapID;
    uint32_t th32ModuleID;
    uint32_t cntThreads;
    uint32_t th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

typedef struct {
    size_t count;
    size_t next;
    PROCESSENTRY32 *entries;
} Snapshot;

/* Fills an entry from /proc/PID/stat: "pid (name) state ppid ... num_threads (20th) ...". */
static int read_entry(const char *pid, PROCESSENTRY32 *entry)
{
    char path[300], line[1024];
    snprintf(path, sizeof path, "/proc/%s/stat", pid);
    FILE *file = fopen(path, "r");
    if (file == NULL) {
        return 0;
    }
    size_t length = fread(line, 1, sizeof line - 1, file);
    fclose(file);
    line[length] = '\0';

    char *open = strchr(line, '(');
    char *close = strrchr(line, ')');
    if (open == NULL || close == NULL) {
        return 0;
    }
    memset(entry, 0, sizeof *entry);
    entry->dwSize = sizeof *entry;
    entry->th32ProcessID = (uint32_t)strtoul(pid, NULL, 10);
    size_t nameLength = (size_t)(close - open - 1);
    if (nameLength >= sizeof entry->szExeFile) {
        nameLength = sizeof entry->szExeFile - 1;
    }
    memcpy(entry->szExeFile, open + 1, nameLength);
    return sscanf(close + 1, " %*c %u %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %*s %u",
                  &entry->th32ParentProcessID, &entry->cntThreads) == 2;
}

void *CreateToolhelp32Snapshot(uint32_t dwFlags, uint32_t th32ProcessID)
{
    DIR *proc = opendir("/proc");
    if (proc == NULL) {
        return NULL;
    }
    Snapshot *snapshot = calloc(1, sizeof *snapshot);
    size_t capacity = 0;
    struct dirent *item;
    while (snapshot != NULL && (item = readdir(proc)) != NULL) {
        if (item->d_name[0] < '1' || item->d_name[0] > '9') {
            continue;
        }
        if (snapshot->count == capacity) {
            capacity = capacity * 2 + 256;
            PROCESSENTRY32 *grown = realloc(snapshot->entries, capacity * sizeof *grown);
            if (grown == NULL) {
                free(snapshot->entries);
                free(snapshot);
                snapshot = NULL;
                break;
            }
            snapshot->entries = grown;
        }
        if (read_entry(item->d_name, &snapshot->entries[snapshot->count])) {
            snapshot->count++;
        }
    }
    closedir(proc);
    return snapshot;
}

static int copy_next(Snapshot *snapshot, PROCESSENTRY32 *lppe)
{
    if (snapshot == NULL || lppe == NULL || lppe->dwSize != sizeof *lppe || snapshot->next >= snapshot->count) {
        return 0;
    }
    *lppe = snapshot->entries[snapshot->next++];
    return 1;
}

int Process32First(void *hSnapshot, PROCESSENTRY32 *lppe)
{
    if (hSnapshot != NULL) {
        ((Snapshot *)hSnapshot)->next = 0;
    }
    return copy_next(hSnapshot, lppe);
}

int Process32Next(void *hSnapshot, PROCESSENTRY32 *lppe)
{
    return copy_next(hSnapshot, lppe);
}

int CloseHandle(void *hObject)
{
    Snapshot *snapshot = hObject;
    if (snapshot == NULL) {
        return 0;
    }
    free(snapshot->entries);
    free(snapshot);
    return 1;
}
