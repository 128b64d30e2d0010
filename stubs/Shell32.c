/*
 * Stand-in for the Windows shell's Shell32.dll, which Linux lacks: a plain replacement so that
 * MiscUtils.GetFileIcon runs under Mono. It is not the Windows shell. It exports SHGetFileInfo with
 * the signature and SHFILEINFO layout that MiscUtils declares and answers every file with a blank
 * 16x16 icon. Mono's Icon.FromHandle takes a libgdiplus image as the handle, so the icon is a
 * libgdiplus bitmap. Built as libShell32.so by test.sh; Mono finds it through LD_LIBRARY_PATH.
 */
#include <stdint.h>
#include <string.h>

typedef struct {
    void *hIcon;
    int iIcon;
    unsigned int dwAttributes;
    char szDisplayName[256];
    char szTypeName[80];
} SHFILEINFO;

typedef struct {
    unsigned int GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);

#define PixelFormat32bppARGB 0x26200A

void *SHGetFileInfo(const char *pszPath, unsigned int dwFileAttributes, SHFILEINFO *psfi, int cbFileInfo, unsigned int uFlags) {
    static uintptr_t token = 0;
    GdiplusStartupInput input = { 1, NULL, 0, 0 };
    void *bitmap = NULL;

    if (token == 0 && GdiplusStartup(&token, &input, NULL) != 0) {
        return NULL;
    }
    if (GdipCreateBitmapFromScan0(16, 16, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0) {
        return NULL;
    }
    memset(psfi, 0, sizeof(SHFILEINFO));
    psfi->hIcon = bitmap;
    return (void *)1;
}
