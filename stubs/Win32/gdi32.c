/*
 * Stand-in for the five Win32 entry points that reading an installed font's bytes calls
 * (gdi32: SelectObject, GetFontData, DeleteObject; user32: GetDC, ReleaseDC), for Mono on
 * Linux, where there is no gdi32 or user32. It is built twice, as libgdi32.so and
 * libuser32.so, and put beside the assemblies, where Mono's loader finds them.
 *
 * Under Mono, Font.ToHfont() gives libgdiplus's font handle. SelectObject keeps that handle
 * for the device context; GetFontData asks libgdiplus for the font's family and style, asks
 * fontconfig for the installed file that matches them, and returns that file's bytes
 * (table 0: the whole file; table 'ttcf': the whole file only when it is a font collection).
 * DeleteObject leaves the handle alone: it belongs to the Font object, which frees it.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GDI_ERROR (-1)
#define TTCF_TAG 0x66637474 /* "ttcf" read as a little-endian int */

typedef struct { void *font; } device_context;

typedef int (*GdipGetFamily_t)(void *font, void **family);
typedef int (*GdipGetFamilyName_t)(void *family, unsigned short *name, int language);
typedef int (*GdipGetFontStyle_t)(void *font, int *style);

typedef void *(*FcPatternCreate_t)(void);
typedef int (*FcPatternAddString_t)(void *p, const char *object, const unsigned char *s);
typedef int (*FcPatternAddInteger_t)(void *p, const char *object, int i);
typedef int (*FcConfigSubstitute_t)(void *config, void *p, int kind);
typedef void (*FcDefaultSubstitute_t)(void *p);
typedef void *(*FcFontMatch_t)(void *config, void *p, int *result);
typedef int (*FcPatternGetString_t)(const void *p, const char *object, int n, unsigned char **s);
typedef void (*FcPatternDestroy_t)(void *p);

static void *symbol(const char *library, const char *name)
{
    void *handle = dlopen(library, RTLD_NOW | RTLD_GLOBAL);
    return handle ? dlsym(handle, name) : NULL;
}

void *GetDC(void *hwnd)
{
    (void)hwnd;
    return calloc(1, sizeof(device_context));
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    free(hdc);
    return 1;
}

void *SelectObject(void *hdc, void *object)
{
    device_context *dc = (device_context *)hdc;
    void *old = dc->font;
    dc->font = object;
    return old;
}

int DeleteObject(void *object)
{
    (void)object;
    return 1;
}

/* The path of the installed font file for the family and GDI+ style (1 bold, 2 italic). */
static int find_font_file(const char *family, int style, char *path, size_t size)
{
    const char *fc = "libfontconfig.so.1";
    FcPatternCreate_t create = (FcPatternCreate_t)symbol(fc, "FcPatternCreate");
    FcPatternAddString_t add_string = (FcPatternAddString_t)symbol(fc, "FcPatternAddString");
    FcPatternAddInteger_t add_integer = (FcPatternAddInteger_t)symbol(fc, "FcPatternAddInteger");
    FcConfigSubstitute_t substitute = (FcConfigSubstitute_t)symbol(fc, "FcConfigSubstitute");
    FcDefaultSubstitute_t default_substitute = (FcDefaultSubstitute_t)symbol(fc, "FcDefaultSubstitute");
    FcFontMatch_t match = (FcFontMatch_t)symbol(fc, "FcFontMatch");
    FcPatternGetString_t get_string = (FcPatternGetString_t)symbol(fc, "FcPatternGetString");
    FcPatternDestroy_t destroy = (FcPatternDestroy_t)symbol(fc, "FcPatternDestroy");
    if (!create || !add_string || !add_integer || !substitute || !default_substitute || !match ||
        !get_string || !destroy)
        return 0;

    void *pattern = create();
    add_string(pattern, "family", (const unsigned char *)family);
    add_integer(pattern, "weight", (style & 1) ? 200 : 80);  /* FC_WEIGHT_BOLD, FC_WEIGHT_REGULAR */
    add_integer(pattern, "slant", (style & 2) ? 100 : 0);    /* FC_SLANT_ITALIC, FC_SLANT_ROMAN */
    substitute(NULL, pattern, 0);                            /* FcMatchPattern */
    default_substitute(pattern);

    int result = 0;
    void *font = match(NULL, pattern, &result);
    int found = 0;
    unsigned char *file = NULL;
    if (font && get_string(font, "file", 0, &file) == 0 && strlen((char *)file) < size)
    {
        strcpy(path, (char *)file);
        found = 1;
    }

    if (font)
        destroy(font);
    destroy(pattern);
    return found;
}

int GetFontData(void *hdc, int table, int offset, unsigned char *buffer, int length)
{
    device_context *dc = (device_context *)hdc;
    if (!dc || !dc->font || (table != 0 && table != TTCF_TAG))
        return GDI_ERROR;

    const char *gdiplus = "libgdiplus.so.0";
    GdipGetFamily_t get_family = (GdipGetFamily_t)symbol(gdiplus, "GdipGetFamily");
    GdipGetFamilyName_t get_family_name = (GdipGetFamilyName_t)symbol(gdiplus, "GdipGetFamilyName");
    GdipGetFontStyle_t get_style = (GdipGetFontStyle_t)symbol(gdiplus, "GdipGetFontStyle");
    void *family = NULL;
    unsigned short wide_name[32] = { 0 };
    int style = 0;
    if (!get_family || !get_family_name || !get_style || get_family(dc->font, &family) != 0 ||
        get_family_name(family, wide_name, 0) != 0 || get_style(dc->font, &style) != 0)
        return GDI_ERROR;

    /* Family names of installed fonts are plain ASCII here; other characters can't match. */
    char name[32];
    int i;
    for (i = 0; i < 31 && wide_name[i] != 0; i++)
        name[i] = wide_name[i] < 128 ? (char)wide_name[i] : '?';
    name[i] = 0;

    char path[4096];
    if (!find_font_file(name, style, path, sizeof(path)))
        return GDI_ERROR;

    FILE *file = fopen(path, "rb");
    if (!file)
        return GDI_ERROR;

    unsigned char tag[4] = { 0 };
    size_t read = fread(tag, 1, 4, file);
    int is_collection = read == 4 && memcmp(tag, "ttcf", 4) == 0;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    if ((table == TTCF_TAG && !is_collection) || offset < 0 || offset > size)
    {
        fclose(file);
        return GDI_ERROR;
    }

    int available = (int)(size - offset);
    if (buffer == NULL || length == 0)
    {
        fclose(file);
        return available;
    }

    int count = length < available ? length : available;
    fseek(file, offset, SEEK_SET);
    count = (int)fread(buffer, 1, (size_t)count, file);
    fclose(file);
    return count;
}
