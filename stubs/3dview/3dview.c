/*
 * Stands in for the native 3D view library that CaldaRel imports as "3dview.dll" and "3DView.dll"
 * (VdcProject, MagnetLive/SyncManager, NorleniaTopicAttributeTypeCollection): UnloadPlugins,
 * getTopicFormat, setTopicFormat and TopicFormatEdit. It keeps the topic format XML that it is
 * given, reads one from a file when one is named, and TopicFormatEdit hands the kept format back
 * unchanged. Built with gcc into a .so for Mono.
 *
 * Strings cross as BSTR. Under Mono on Linux a BSTR points just past a 4-byte length prefix that
 * counts bytes, followed by UTF-16 characters and a terminating 0; the block comes from malloc and
 * Mono frees it with free(bstr - 4). Mono frees the BSTRs it passes in and the ones handed back;
 * a ref parameter that gets a new BSTR has its old one freed here.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t *BSTR;

static uint16_t *keptFormat = NULL;
static uint32_t keptFormatLen = 0;

static BSTR bstr_alloc(const uint16_t *chars, uint32_t len)
{
    uint32_t *block = malloc(sizeof(uint32_t) + (len + 1) * sizeof(uint16_t));
    if (block == NULL)
        return NULL;
    block[0] = len * sizeof(uint16_t);
    BSTR s = (BSTR)(block + 1);
    if (len != 0)
        memcpy(s, chars, len * sizeof(uint16_t));
    s[len] = 0;
    return s;
}

static void bstr_free(BSTR s)
{
    if (s != NULL)
        free((uint32_t *)s - 1);
}

static uint32_t bstr_len(BSTR s)
{
    return s == NULL ? 0 : ((uint32_t *)s)[-1] / sizeof(uint16_t);
}

static BSTR bstr_from_ascii(const char *text)
{
    uint32_t len = (uint32_t)strlen(text);
    uint16_t *chars = malloc((len + 1) * sizeof(uint16_t));
    if (chars == NULL)
        return NULL;
    for (uint32_t i = 0; i < len; i++)
        chars[i] = (unsigned char)text[i];
    BSTR s = bstr_alloc(chars, len);
    free(chars);
    return s;
}

static void keep_format(const uint16_t *chars, uint32_t len)
{
    uint16_t *copy = malloc((len + 1) * sizeof(uint16_t));
    if (copy == NULL)
        return;
    memcpy(copy, chars, len * sizeof(uint16_t));
    free(keptFormat);
    keptFormat = copy;
    keptFormatLen = len;
}

/* UTF-16 path to a UTF-8 file name; backslashes become slashes, as the callers write Windows paths. */
static char *path_from_bstr(BSTR s)
{
    uint32_t len = bstr_len(s);
    char *out = malloc(len * 3 + 1);
    if (out == NULL)
        return NULL;
    size_t n = 0;
    for (uint32_t i = 0; i < len; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c == '\\')
            c = '/';
        if (c < 0x80)
            out[n++] = (char)c;
        else if (c < 0x800)
        {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return out;
}

/* File bytes to UTF-16: a UTF-16LE byte order mark is honoured, anything else is read as UTF-8. */
static uint16_t *text_from_bytes(const unsigned char *b, size_t size, uint32_t *lenOut)
{
    uint16_t *out = malloc((size + 1) * sizeof(uint16_t));
    if (out == NULL)
        return NULL;
    uint32_t n = 0;
    size_t i = 0;
    if (size >= 2 && b[0] == 0xFF && b[1] == 0xFE)
    {
        for (i = 2; i + 1 < size; i += 2)
            out[n++] = (uint16_t)(b[i] | (b[i + 1] << 8));
        *lenOut = n;
        return out;
    }
    if (size >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
        i = 3;
    while (i < size)
    {
        uint32_t c = b[i];
        int more = 0;
        if (c >= 0xF0)
        {
            c &= 0x07;
            more = 3;
        }
        else if (c >= 0xE0)
        {
            c &= 0x0F;
            more = 2;
        }
        else if (c >= 0xC0)
        {
            c &= 0x1F;
            more = 1;
        }
        i++;
        while (more-- > 0 && i < size)
            c = (c << 6) | (b[i++] & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 + (c >> 10));
            out[n++] = (uint16_t)(0xDC00 + (c & 0x3FF));
        }
        else
            out[n++] = (uint16_t)c;
    }
    *lenOut = n;
    return out;
}

/* The stand-in loads no plugins, so there are none to unload. */
void UnloadPlugins(int32_t force)
{
    (void)force;
}

/*
 * With a file named, its topic format becomes the kept one; without, the kept format is handed
 * back. Returns null when the file cannot be read or no format is kept yet.
 */
BSTR getTopicFormat(BSTR fileToLoad)
{
    if (bstr_len(fileToLoad) != 0)
    {
        char *path = path_from_bstr(fileToLoad);
        if (path == NULL)
            return NULL;
        FILE *f = fopen(path, "rb");
        free(path);
        if (f == NULL)
            return NULL;
        size_t cap = 4096, size = 0;
        unsigned char *bytes = malloc(cap);
        size_t got;
        while (bytes != NULL && (got = fread(bytes + size, 1, cap - size, f)) > 0)
        {
            size += got;
            if (size == cap)
            {
                unsigned char *bigger = realloc(bytes, cap * 2);
                if (bigger == NULL)
                {
                    free(bytes);
                    bytes = NULL;
                }
                else
                {
                    bytes = bigger;
                    cap *= 2;
                }
            }
        }
        fclose(f);
        if (bytes == NULL)
            return NULL;
        uint32_t len = 0;
        uint16_t *text = text_from_bytes(bytes, size, &len);
        free(bytes);
        if (text == NULL)
            return NULL;
        keep_format(text, len);
        free(text);
    }
    if (keptFormat == NULL)
        return NULL;
    return bstr_alloc(keptFormat, keptFormatLen);
}

/* Keeps the given format; an empty one is refused with a message in errorInfo. */
int32_t setTopicFormat(BSTR xmlData, BSTR *errorInfo)
{
    if (bstr_len(xmlData) == 0)
    {
        bstr_free(*errorInfo);
        *errorInfo = bstr_from_ascii("No topic format was given.");
        return 0;
    }
    keep_format(xmlData, bstr_len(xmlData));
    return 1;
}

/* There is no editor: the kept format goes back unchanged, as if the dialog was confirmed. */
int32_t TopicFormatEdit(void *handle, BSTR *xmlData)
{
    (void)handle;
    if (keptFormat == NULL)
        return 0;
    bstr_free(*xmlData);
    *xmlData = bstr_alloc(keptFormat, keptFormatLen);
    return 1;
}
