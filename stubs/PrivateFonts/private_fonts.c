/*
 * Fix for a platform bug, preloaded into Mono (LD_PRELOAD): Debian's libgdiplus hands each private
 * font collection's fontconfig configuration to Pango (1.44 and later) before any font is added,
 * and Pango keeps the empty font list it read then, so fonts loaded with PrivateFontCollection
 * (a resource pack's letter font) draw as empty boxes and break the painting of their controls.
 * Here, adding a font to such a configuration tells Pango that the configuration changed.
 */
#define _GNU_SOURCE
#include <dlfcn.h>

typedef int FcBool;
typedef struct { void *config, *font_map; } Pairing;

static Pairing pairings[64];
static int pairing_count;

void pango_fc_font_map_set_config(void *font_map, void *config)
{
	static void (*real)(void *, void *);
	if (!real)
		real = (void (*)(void *, void *))dlsym(RTLD_NEXT, "pango_fc_font_map_set_config");
	real(font_map, config);
	if (pairing_count < 64)
		pairings[pairing_count++] = (Pairing){ config, font_map };
}

FcBool FcConfigAppFontAddFile(void *config, const unsigned char *file)
{
	static FcBool (*real)(void *, const unsigned char *);
	if (!real)
		real = (FcBool (*)(void *, const unsigned char *))dlsym(RTLD_NEXT, "FcConfigAppFontAddFile");
	FcBool added = real(config, file);
	void (*changed)(void *) = (void (*)(void *))dlsym(RTLD_DEFAULT, "pango_fc_font_map_config_changed");
	for (int i = 0; i < pairing_count; i++)
		if (pairings[i].config == config && changed)
			changed(pairings[i].font_map);
	return added;
}
