/* Stand-in for the Windows shell's SHGetKnownFolderPath (Shell32.dll): answers with the user's folders. */
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>
#include <unistd.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } guid_t;

static const struct { guid_t id; const char *xdg, *name; } folders[] = {
    { { 0x56784854, 0xC6CB, 0x462B, { 0x81, 0x69, 0x88, 0xE3, 0x50, 0xAC, 0xB8, 0x82 } }, NULL, "Contacts" },
    { { 0xB4BFCC3A, 0xDB2C, 0x424C, { 0xB0, 0x29, 0x7F, 0xE9, 0x9A, 0x87, 0xC6, 0x41 } }, "DESKTOP", "Desktop" },
    { { 0xFDD39AD0, 0x238F, 0x46AF, { 0xAD, 0xB4, 0x6C, 0x85, 0x48, 0x03, 0x69, 0xC7 } }, "DOCUMENTS", "Documents" },
    { { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } }, "DOWNLOAD", "Downloads" },
    { { 0x1777F761, 0x68AD, 0x4D8A, { 0x87, 0xBD, 0x30, 0xB7, 0x59, 0xFA, 0x33, 0xDD } }, NULL, "Favorites" },
    { { 0xBFB9D5E0, 0xC6A9, 0x404C, { 0xB2, 0xB2, 0xAE, 0x6D, 0xB6, 0xAF, 0x49, 0x68 } }, NULL, "Links" },
    { { 0x4BD8D571, 0x6D19, 0x48D3, { 0xBE, 0x97, 0x42, 0x22, 0x20, 0x08, 0x0E, 0x43 } }, "MUSIC", "Music" },
    { { 0x33E28130, 0x4E1E, 0x4676, { 0x83, 0x5A, 0x98, 0x39, 0x5C, 0x3B, 0xC3, 0xBB } }, "PICTURES", "Pictures" },
    { { 0x4C5C32FF, 0xBB9D, 0x43B0, { 0xB5, 0xB4, 0x2D, 0x72, 0xE5, 0x4E, 0xAA, 0xA4 } }, NULL, "Saved Games" },
    { { 0x7D1D3A04, 0xDEBB, 0x4115, { 0x95, 0xCF, 0x2F, 0x29, 0xDA, 0x29, 0x20, 0xDA } }, NULL, "Searches" },
    { { 0x18989B1D, 0x99B5, 0x455B, { 0x84, 0x1C, 0xAB, 0x7C, 0x74, 0xE4, 0xDD, 0xFC } }, "VIDEOS", "Videos" },
};

/* Looks up XDG_<key>_DIR="..." in user-dirs.dirs, expanding a leading $HOME. */
static int xdg_dir(const char *key, const char *home, char *out, size_t size)
{
    char file[4096], line[4096], prefix[64];
    const char *config = getenv("XDG_CONFIG_HOME");
    if (config && *config)
        snprintf(file, sizeof file, "%s/user-dirs.dirs", config);
    else
        snprintf(file, sizeof file, "%s/.config/user-dirs.dirs", home);
    FILE *f = fopen(file, "r");
    if (!f)
        return 0;
    snprintf(prefix, sizeof prefix, "XDG_%s_DIR=\"", key);
    int found = 0;
    while (!found && fgets(line, sizeof line, f)) {
        if (strncmp(line, prefix, strlen(prefix)) != 0)
            continue;
        char *value = line + strlen(prefix), *end = strchr(value, '"');
        if (!end)
            continue;
        *end = 0;
        if (strncmp(value, "$HOME", 5) == 0)
            snprintf(out, size, "%s%s", home, value + 5);
        else
            snprintf(out, size, "%s", value);
        found = 1;
    }
    fclose(f);
    return found;
}

/* Copies a UTF-8 string into a malloc'd UTF-16 string (freed by Marshal.FreeCoTaskMem, i.e. free). */
static char16_t *to_utf16(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    char16_t *out = malloc((strlen(s) + 1) * sizeof(char16_t)), *o = out;
    if (!out)
        return NULL;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = 0xD800 | (c >> 10);
            *o++ = 0xDC00 | (c & 0x3FF);
        } else {
            *o++ = c;
        }
    }
    *o = 0;
    return out;
}

int SHGetKnownFolderPath(const guid_t *rfid, uint32_t flags, void *token, char16_t **path)
{
    char dir[4096];
    const char *home = getenv("HOME");
    struct passwd *pw;
    (void)flags;
    (void)token;
    *path = NULL;
    if (!home || !*home)
        home = (pw = getpwuid(getuid())) ? pw->pw_dir : "";
    for (size_t i = 0; i < sizeof folders / sizeof folders[0]; i++) {
        if (memcmp(rfid, &folders[i].id, sizeof(guid_t)) != 0)
            continue;
        if (!folders[i].xdg || !xdg_dir(folders[i].xdg, home, dir, sizeof dir))
            snprintf(dir, sizeof dir, "%s/%s", home, folders[i].name);
        *path = to_utf16(dir);
        return *path ? 0 : (int)0x8007000E; /* E_OUTOFMEMORY */
    }
    return (int)0x80070057; /* E_INVALIDARG */
}
