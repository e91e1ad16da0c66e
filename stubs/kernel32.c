/* Stand-in for Windows' kernel32, which USBEject imports: no device is ejected here.
 * CreateFile opens a handle for a "\\.\X:" name and fails with last error 2 otherwise,
 * DeviceIoControl succeeds for IOCTL_STORAGE_EJECT_MEDIA, CloseHandle closes. */
#include <errno.h>
#include <stdint.h>
#include <string.h>

#define IOCTL_STORAGE_EJECT_MEDIA 0x2D4808

intptr_t CreateFile(const char *name, unsigned access, unsigned share, void *security,
                    int disposition, int flags, void *template_file)
{
    if (strlen(name) == 6 && strncmp(name, "\\\\.\\", 4) == 0 && name[5] == ':')
        return 1;
    errno = 2;
    return -1;
}

int DeviceIoControl(intptr_t handle, unsigned code, void *in, int in_size, void *out,
                    int out_size, int *returned, void *overlapped)
{
    *returned = 0;
    if (handle == 1 && code == IOCTL_STORAGE_EJECT_MEDIA)
        return 1;
    errno = 1;
    return 0;
}

int CloseHandle(intptr_t handle)
{
    return handle == 1;
}
