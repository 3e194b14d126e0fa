/* Stands in for kernel32's CopyFileEx, which 007's MemoryStickHelper uses to copy an installation to and from the
   memory stick, when not on Windows: copies in 64 KiB chunks, reporting each to the progress routine, which (returning
   1, PROGRESS_CANCEL) or *cancel can stop it; errors leave a Win32 code in errno (the P/Invoke's last error). */
#include <stdio.h>
#include <errno.h>
#include <sys/stat.h>

typedef unsigned (*progress_t)(long long total, long long done, long long streamSize, long long streamDone,
    unsigned stream, unsigned reason, void *from, void *to, void *data);

int CopyFileEx(const char *from, const char *to, progress_t progress, void *data, int *cancel, unsigned flags)
{
    static __thread char buf[65536];
    struct stat st;
    long long done = 0;
    size_t n;
    FILE *in = fopen(from, "rb"), *out;
    if (!in) return errno = 2 /* ERROR_FILE_NOT_FOUND */, 0;
    if (!(out = fopen(to, "wb"))) return fclose(in), errno = 5 /* ERROR_ACCESS_DENIED */, 0;
    fstat(fileno(in), &st);
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
    {
        done += n;
        if (fwrite(buf, 1, n, out) != n)
            return fclose(in), fclose(out), remove(to), errno = 29 /* ERROR_WRITE_FAULT */, 0;
        if ((cancel && *cancel) || (progress && progress(st.st_size, done, st.st_size, done, 1, 0, 0, 0, data) == 1))
            return fclose(in), fclose(out), remove(to), errno = 1235 /* ERROR_REQUEST_ABORTED */, 0;
    }
    fclose(in);
    return fclose(out) ? (errno = 29, 0) : 1;
}
