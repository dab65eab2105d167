/* Stand-in for the Win32 kernel32 GlobalMemoryStatus call that ComputerInfo imports, built as
 * libkernel32.so for Mono on Linux. It fills ComputerInfo.MemoryInfo's layout from /proc/meminfo
 * (MemTotal and MemAvailable), in bytes. */
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct {
    uint32_t length;
    uint32_t memory_load;
    size_t total_physical;
    size_t available_physical;
    size_t total_page_file;
    size_t available_page_file;
    size_t total_virtual;
    size_t available_virtual;
} memory_info;

void GlobalMemoryStatus(memory_info *info)
{
    char name[64];
    unsigned long long kb;
    FILE *file = fopen("/proc/meminfo", "r");
    memset(info, 0, sizeof *info);
    info->length = sizeof *info;
    if (!file)
        return;
    while (fscanf(file, "%63s %llu kB", name, &kb) == 2) {
        if (!strcmp(name, "MemTotal:"))
            info->total_physical = kb * 1024;
        else if (!strcmp(name, "MemAvailable:"))
            info->available_physical = kb * 1024;
    }
    fclose(file);
}
