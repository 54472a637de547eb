/* 替身：Windows kernel32 在 Mono/Linux 上的代替品（不是真的 kernel32）。
 * 只有 MemApi 调用的几个函数；"句柄"就是进程号，读写用 process_vm_readv / process_vm_writev。
 * 由 App.config 的 dllmap（os="!windows"）接上，Windows 上不用它。 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stddef.h>
#include <sys/uio.h>

intptr_t OpenProcess(int access, int inherit, int pid) { return pid; }

void CloseHandle(intptr_t h) { }

static int rw(intptr_t h, void *addr, void *buf, int n, size_t *done, int write)
{
    struct iovec local = { buf, (size_t)n }, remote = { addr, (size_t)n };
    ssize_t k = write ? process_vm_writev((pid_t)h, &local, 1, &remote, 1, 0)
                      : process_vm_readv((pid_t)h, &local, 1, &remote, 1, 0);
    if (done) *done = k > 0 ? (size_t)k : 0;
    return h != 0 && k == n;
}

int ReadProcessMemory(intptr_t h, void *addr, void *buf, int n, size_t *read) { return rw(h, addr, buf, n, read, 0); }

int WriteProcessMemory(intptr_t h, void *addr, void *buf, int n, size_t *written) { return rw(h, addr, buf, n, written, 1); }
