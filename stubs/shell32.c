/*
 * Stand-in for Windows' shell32.dll recycle bin calls, built as libshell32.so so that mono
 * resolves RecycleBin.cs's [DllImport("shell32.dll")] on Linux. The bin it works on is this
 * desktop's own freedesktop trash: $XDG_DATA_HOME/Trash, else $HOME/.local/share/Trash, read at
 * each call. The root path argument (always "C:\") names no drive here and is ignored.
 */
#define _XOPEN_SOURCE 500
#include <errno.h>
#include <dirent.h>
#include <ftw.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define S_OK 0
#define E_FAIL ((int)0x80004005)

/* Same layout as RecycleBin.cs's SHQUERYRBINFO: int, then two 8-byte aligned int64s, 24 bytes. */
typedef struct
{
    int32_t cbSize;
    int64_t i64Size;
    int64_t i64NumItems;
} SHQUERYRBINFO;

static int64_t total_size;
static int removal_failed;

/* Writes <trash>/<sub> into buf; 0 when neither variable gives a folder. */
static int trash_path(char *buf, size_t len, const char *sub)
{
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data) return snprintf(buf, len, "%s/Trash/%s", data, sub) < (int)len;
    const char *home = getenv("HOME");
    if (!home || !*home) return 0;
    return snprintf(buf, len, "%s/.local/share/Trash/%s", home, sub) < (int)len;
}

static int add_size(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)path; (void)ftw;
    if (type == FTW_F && S_ISREG(st->st_mode)) total_size += st->st_size;
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int type, struct FTW *ftw)
{
    (void)st; (void)type;
    /* Level 0 is Trash/files or Trash/info itself, which stays. */
    if (ftw->level > 0 && remove(path) != 0) removal_failed = 1;
    return 0;
}

int SHQueryRecycleBin(const uint16_t *root, SHQUERYRBINFO *info)
{
    (void)root;
    char files[4096];
    if (!info || info->cbSize != (int32_t)sizeof(SHQUERYRBINFO)) return E_FAIL;
    info->i64Size = 0;
    info->i64NumItems = 0;
    if (!trash_path(files, sizeof files, "files")) return S_OK;

    DIR *dir = opendir(files);
    /* No trash folder yet is an empty bin. */
    if (!dir) return errno == ENOENT ? S_OK : E_FAIL;
    int64_t items = 0;
    struct dirent *e;
    while ((e = readdir(dir)) != NULL)
        if (strcmp(e->d_name, ".") != 0 && strcmp(e->d_name, "..") != 0) items++;
    closedir(dir);

    total_size = 0;
    if (nftw(files, add_size, 16, FTW_PHYS) != 0) return E_FAIL;
    info->i64Size = total_size;
    info->i64NumItems = items;
    return S_OK;
}

int SHEmptyRecycleBin(void *hwnd, const uint16_t *root, uint32_t flags)
{
    (void)hwnd; (void)root; (void)flags;
    const char *subs[] = { "files", "info" };
    char path[4096];
    struct stat st;
    removal_failed = 0;
    for (int i = 0; i < 2; i++)
    {
        if (!trash_path(path, sizeof path, subs[i])) continue;
        if (lstat(path, &st) != 0) continue;
        /* Depth first, so each folder is already empty when its turn comes. */
        if (nftw(path, remove_entry, 16, FTW_PHYS | FTW_DEPTH) != 0) removal_failed = 1;
    }
    return removal_failed ? E_FAIL : S_OK;
}
