/* Stand-in for the native browser core (RobotCore), which is Windows-only and not rebuilt here. A page
   is a file on disk: no network, layout, scripts, images or CSS. The behaviour of each export is the one
   shared/native-api.md gives it. Strings come in as UTF-8 and go out as UTF-16 held by the frame. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    int shown; /* first, so that the frame's address is its "HWND" */
    int closed, script, image, css, tooltip, backForward, stadu, timeout, x, y, fromHistory, count, cur;
    char *page, *pending, *userAgent, *imageUrl, *softInfo, **history;
    uint16_t *out;
} Frame;

static void keep(char **to, const char *s)
{
    free(*to);
    *to = s ? strdup(s) : NULL;
}

static uint16_t *wide(Frame *f, const char *s, size_t n)
{
    const unsigned char *p = (const void *)s, *end = p + n;
    uint16_t *o = f->out = realloc(f->out, (n + 1) * 2);
    while (p < end) {
        unsigned c = *p++, k = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        for (c &= 0xFF >> (k + 1 + !!k); k-- && p < end; c = c << 6 | (*p++ & 0x3F))
            ;
        if (c > 0xFFFF)
            c -= 0x10000, *o++ = 0xD800 | c >> 10, c = 0xDC00 | (c & 0x3FF);
        *o++ = c;
    }
    *o = 0;
    return f->out;
}

static char *narrow(const uint16_t *w)
{
    size_t n = 0;
    while (w[n])
        n++;
    char *s = malloc(n * 3 + 1), *o = s;
    for (; *w; w++) {
        unsigned c = *w, k;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++w - 0xDC00);
        k = c < 0x80 ? 0 : c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
        *o++ = k ? (0xFF80 >> k) | c >> 6 * k : c;
        while (k--)
            *o++ = 0x80 | (c >> 6 * k & 0x3F);
    }
    *o = 0;
    return s;
}

static char *readPage(const char *url)
{
    FILE *in = fopen(url + (strncmp(url, "file://", 7) ? 0 : 7), "rb");
    char *page = malloc(1);
    size_t n = 0, got;
    for (char buf[4096]; in && (got = fread(buf, 1, sizeof buf, in)) > 0; n += got)
        memcpy((page = realloc(page, n + got + 1)) + n, buf, got);
    if (in)
        fclose(in);
    page[n] = 0;
    return page;
}

void RobotSetURL(Frame *f, const char *url)
{
    if (url) {
        keep(&f->pending, url);
        f->fromHistory = 0;
    }
}

Frame *RobotInit(const char *url)
{
    Frame *f = calloc(1, sizeof *f);
    f->shown = f->script = f->image = f->css = f->tooltip = f->backForward = 1;
    f->cur = -1;
    RobotSetURL(f, url);
    return f;
}

int LoadFinished(Frame *f)
{
    char *url = f->pending;
    if (f->closed)
        return 0;
    if (url) {
        f->pending = NULL;
        free(f->page);
        f->page = readPage(url);
        if (f->fromHistory) {
            free(url);
        } else {
            while (f->count > f->cur + 1)
                free(f->history[--f->count]);
            f->history = realloc(f->history, (f->count + 1) * sizeof *f->history);
            f->history[f->cur = f->count++] = url;
        }
    }
    return 1;
}

void CancelLoad(Frame *f) { keep(&f->pending, NULL); }

static void loadEntry(Frame *f, int at)
{
    keep(&f->pending, f->history[f->cur = at]);
    f->fromHistory = 1;
}

void Refresh(Frame *f)
{
    if (f->cur >= 0)
        loadEntry(f, f->cur);
}

int CanGoBack(Frame *f, unsigned count) { return f->backForward && f->cur >= 0 && (unsigned)f->cur >= count; }
int CanGoForward(Frame *f, unsigned count) { return f->backForward && (unsigned)(f->count - 1 - f->cur) >= count; }

int GoBack(Frame *f)
{
    int can = CanGoBack(f, 1);
    if (can)
        loadEntry(f, f->cur - 1);
    return can;
}

int GoForward(Frame *f)
{
    int can = CanGoForward(f, 1);
    if (can)
        loadEntry(f, f->cur + 1);
    return can;
}

uint16_t *RobotGetHtml(Frame *f) { return wide(f, f->page ? f->page : "", f->page ? strlen(f->page) : 0); }

uint16_t *GetTitle(Frame *f)
{
    char *start = f->page ? strstr(f->page, "<title>") : NULL, *end = start ? strstr(start, "</title>") : NULL;
    return end ? wide(f, start + 7, end - start - 7) : wide(f, "", 0);
}

/* The next start tag at or after p; *end is set to its closing '>'. */
static char *nextTag(char *p, char **end)
{
    while (p && (p = strchr(p, '<')) && !isalpha((unsigned char)p[1]))
        p++;
    return p && (*end = strchr(p, '>')) ? p : NULL;
}

/* The value of attribute name="…" in the tag from t to end, with its length in *n. */
static char *attr(char *t, char *end, const char *name, size_t *n)
{
    size_t k = strlen(name);
    for (char *p = t; p + k + 2 < end; p++)
        if (isspace((unsigned char)*p) && !strncmp(p + 1, name, k) && !strncmp(p + k + 1, "=\"", 2)) {
            char *v = p + k + 3, *q = memchr(v, '"', end - v);
            *n = q ? q - v : 0;
            return q ? v : NULL;
        }
    return NULL;
}

/* Whether the value v of n bytes is x, or with words, lists x among its space-separated words. */
static int matches(const char *v, size_t n, const char *x, int words)
{
    size_t k = strlen(x);
    if (!words)
        return n == k && !strncmp(v, x, k);
    for (const char *end = v + n, *q; v < end; v = q) {
        while (v < end && *v == ' ')
            v++;
        for (q = v; q < end && *q != ' '; q++)
            ;
        if (k && q - v == (long)k && !strncmp(v, x, k))
            return 1;
    }
    return 0;
}

static char *findTag(char *t, const char *name, const char *x, int words, char **end)
{
    size_t n;
    char *v;
    for (; x && (t = nextTag(t, end)); t = *end)
        if ((v = attr(t, *end, name, &n)) && matches(v, n, x, words))
            return t;
    return NULL;
}

/* Clicks the element whose start tag runs from t to end: a link navigates, relative to the current page's folder. */
static void clickElement(Frame *f, char *t, char *end)
{
    size_t n, k = 0;
    char *v = attr(t, end, "href", &n), *base = f->history[f->cur], *slash = strrchr(base, '/'), *url;
    if (!v)
        return;
    if (slash && *v != '/' && !memchr(v, ':', n))
        k = slash - base + 1;
    url = malloc(k + n + 1);
    memcpy(url, base, k);
    memcpy(url + k, v, n);
    url[k + n] = 0;
    RobotSetURL(f, url);
    free(url);
}

static int clickAll(Frame *f, const char *name, const char *x, int words)
{
    char *end, *t = f->page;
    int hit = 0;
    for (; (t = findTag(t, name, x, words, &end)); t = end, hit = 1) {
        clickElement(f, t, end);
        if (!words)
            return 1;
    }
    return hit;
}

int RobotClickElementById(Frame *f, const char *id) { return clickAll(f, "id", id, 0); }
int ClickElementByName(Frame *f, const char *name) { return clickAll(f, "name", name, 0); }
int ClickElementsByClass(Frame *f, const char *className) { return clickAll(f, "class", className, 1); }

int ClickElementByText(Frame *f, const uint16_t *text)
{
    char *s = narrow(text), *key = malloc(strlen(s) + 3), *at, *t;
    sprintf(key, ">%s<", s);
    if ((at = f->page ? strstr(f->page, key) : NULL)) {
        for (t = at; t > f->page && *t != '<'; t--)
            ;
        clickElement(f, t, at);
    }
    free(s);
    free(key);
    return at != NULL;
}

/* Replaces the n bytes of the page at `at` by s. */
static void splice(Frame *f, char *at, size_t n, const char *s)
{
    size_t i = at - f->page;
    char *page = malloc(strlen(f->page) - n + strlen(s) + 1);
    memcpy(page, f->page, i);
    strcpy(stpcpy(page + i, s), at + n);
    free(f->page);
    f->page = page;
}

void SetElementTextById(Frame *f, const char *id, const char *text)
{
    char *end, *t = findTag(f->page, "id", id, 0, &end), *v, *s;
    size_t n;
    if (!t || !text)
        return;
    if ((v = attr(t, end, "value", &n))) {
        splice(f, v, n, text);
    } else {
        v = attr(t, end, "id", &n);
        sprintf(s = malloc(strlen(text) + 10), " value=\"%s\"", text);
        splice(f, v + n + 1, 0, s);
        free(s);
    }
}

void SetCursorPosition(Frame *f, int x, int y) { f->x = x, f->y = y; }
void GetCursorPosition(Frame *f, int *x, int *y) { *x = f->x, *y = f->y; }
int Click(Frame *f) { return !f->closed && f->x >= 0 && f->y >= 0 && f->x < 1024 && f->y < 768; }

int ClickElementByPoint(Frame *f, int x, int y)
{
    if (!f)
        return 0;
    SetCursorPosition(f, x, y);
    return Click(f);
}

void SetEnableScript(Frame *f, int on) { f->script = on; }
void SetEnableImage(Frame *f, int on) { f->image = on; }
void SetEnableCSS(Frame *f, int on) { f->css = on; }
void SetEnableDefaultToolTip(Frame *f, int on) { f->tooltip = on; }
void SetEnableBackForward(Frame *f, int on) { f->backForward = on; }
void SetUserAgent(Frame *f, const char *s) { keep(&f->userAgent, s); }
void SetEnableImageUrl(Frame *f, const char *s) { keep(&f->imageUrl, s); }
void SetSoftInfo(Frame *f, const char *s) { keep(&f->softInfo, s); }
void SetPageTimeoutSeconds(Frame *f, int seconds) { f->timeout = seconds; }
void RobotSetStadu(Frame *f, int on) { f->stadu = on; }
void *WindowImplBase_getHWND(Frame *f) { return &f->shown; }

void Close(Frame *f)
{
    f->shown = 0;
    f->closed = 1;
    keep(&f->page, NULL);
    keep(&f->pending, NULL);
}

void OnFinalMessage(Frame *f)
{
    Close(f);
    while (f->count)
        free(f->history[--f->count]);
    free(f->history);
    free(f->userAgent);
    free(f->imageUrl);
    free(f->softInfo);
    free(f->out);
    free(f);
}
