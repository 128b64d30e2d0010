/*
 * Stand-in for the Windows User32.dll, which Linux lacks: a plain replacement so that
 * MiscUtils.GetFileIcon can release the icon that the Shell32 stand-in hands out. It is not the
 * Windows user interface library. It exports DestroyIcon only; the icon handle is the libgdiplus
 * image that stubs/Shell32.c made, so it is disposed. Built as libUser32.so by test.sh; Mono finds
 * it through LD_LIBRARY_PATH.
 */
extern int GdipDisposeImage(void *image);

int DestroyIcon(void *hIcon) {
    return GdipDisposeImage(hIcon) == 0;
}
