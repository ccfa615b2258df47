/*
 * Preloaded helper (LD_PRELOAD), not a stand-in for a Windows entry point. It works around a fault
 * of Debian's libgdiplus 6.1: a font added to a PrivateFontCollection goes into the collection's
 * fontconfig config (FcConfigAppFontAddFile), but the collection's pango font map is not told that
 * its config changed, so no font of the collection can be measured or drawn (Font.Height throws
 * FontFamilyNotFound; later libgdiplus versions fix it). This file remembers which pango font map
 * uses which config (pango_fc_font_map_set_config), forgets it when the config is destroyed
 * (FcConfigDestroy, as when the collection is disposed) and, when a font is added to a config, calls
 * pango_fc_font_map_config_changed on its font map. 001's StaffLoginWindow draws with such fonts.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>

#define MAX_MAPS 64

static struct { void *config; void *fontmap; } maps[MAX_MAPS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

void pango_fc_font_map_set_config(void *fontmap, void *config)
{
    static void (*real)(void *, void *);
    int i, slot = -1;
    if (!real)
        real = (void (*)(void *, void *))dlsym(RTLD_NEXT, "pango_fc_font_map_set_config");
    real(fontmap, config);
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_MAPS; i++) {
        if (maps[i].fontmap == fontmap || (slot < 0 && !maps[i].fontmap))
            slot = i;
        if (maps[i].fontmap == fontmap)
            break;
    }
    if (slot >= 0) {
        maps[slot].config = config;
        maps[slot].fontmap = config ? fontmap : 0;
    }
    pthread_mutex_unlock(&lock);
}

int FcConfigAppFontAddFile(void *config, const unsigned char *file)
{
    static int (*real)(void *, const unsigned char *);
    static void (*changed)(void *);
    int i, added;
    if (!real) {
        real = (int (*)(void *, const unsigned char *))dlsym(RTLD_NEXT, "FcConfigAppFontAddFile");
        changed = (void (*)(void *))dlsym(RTLD_DEFAULT, "pango_fc_font_map_config_changed");
    }
    added = real(config, file);
    pthread_mutex_lock(&lock);
    for (i = 0; added && changed && i < MAX_MAPS; i++)
        if (maps[i].fontmap && maps[i].config == config)
            changed(maps[i].fontmap);
    pthread_mutex_unlock(&lock);
    return added;
}

void FcConfigDestroy(void *config)
{
    static void (*real)(void *);
    int i;
    if (!real)
        real = (void (*)(void *))dlsym(RTLD_NEXT, "FcConfigDestroy");
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_MAPS; i++)
        if (maps[i].fontmap && maps[i].config == config)
            maps[i].fontmap = 0;
    pthread_mutex_unlock(&lock);
    real(config);
}
