/* Stands in for kernel32's named file mappings (CreateFileMapping, MapViewOfFile, UnmapViewOfFile) that 004's
   SharedMemBlock uses for the PVR manager's device-usage table, when not on Windows: named zeroed memory blocks shared
   by every PvrManager of the process (not across processes). */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

static struct { char *name; void *mem; } blocks[64];
static unsigned count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

unsigned CreateFileMapping(unsigned file, void *attributes, unsigned protect, unsigned sizeHigh, unsigned sizeLow, const char *name)
{
    unsigned h = 0, i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < count && !h; i++)
        if (name && blocks[i].name && !strcmp(blocks[i].name, name)) h = i + 1;
    if (!h && count < 64) {
        blocks[count].name = name ? strdup(name) : 0;
        blocks[count].mem = calloc(1, sizeLow);
        h = ++count;
    }
    pthread_mutex_unlock(&lock);
    return h;
}

void *MapViewOfFile(unsigned h, unsigned access, unsigned offsetHigh, unsigned offsetLow, unsigned size)
{
    return h && h <= count ? (char *)blocks[h - 1].mem + offsetLow : 0;
}

int UnmapViewOfFile(void *address) { return 1; }
