/* A plain stand-in for the USB CMOS cameras and their driver, CamAPIu.dll: two cameras that make
 * a test pattern. Each USB_* call returns 0 or a code below. */
#include <stdio.h>
#include <stdlib.h>
#include <jpeglib.h>
#include <math.h>
#include <pthread.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

enum { E_NODEV = 1, E_HANDLE, E_POINTER, E_PARAM, E_FILE, E_NOVIEW, E_VIEWING };

typedef struct { unsigned char *pBuffer; int Width, Height; } CapInfo;
typedef void (*FrameCB)(unsigned char *, void *);
typedef void (*AutoCB)(int, void *);

typedef struct
{
    const char *name;
    int model, sw, sh, w, h, gain[3], flip, gray, contrast, mark, show, vw, vh, sx, sy;
    double ex;
    volatile int run;
    long frames, n;
    struct timespec t0;
    pthread_t th;
    FILE *avi;
    FrameCB cb;
    void *ctx;
} Cam;

static Cam cams[] = { { "CMOS 130 stand-in", 5, 1280, 1024 }, { "CMOS 36 stand-in", 6, 752, 480 } };
static pthread_mutex_t avilock = PTHREAD_MUTEX_INITIALIZER;
#define CAM Cam *c = h; if (!c) return E_HANDLE
#define NCAM (sizeof cams / sizeof cams[0])

/* Renders the pattern as rows of B, G, R (bpp 3) or of gray (bpp 1), top row first. */
static void frame(Cam *c, unsigned char *d, int w, int h, int bpp)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++, d += bpp)
        {
            long fx = c->flip & 1 ? w - 1 - x : x, fy = c->flip & 2 ? h - 1 - y : y;
            long v[3] = { 255 * fx * fy / ((long)w * h), 255 * fy / h, 255 * fx / w };
            for (int i = 0; i < 3; i++)
                v[i] = fmin(v[i] * c->gain[2 - i] * c->ex / 32, 255);
            if (c->gray || bpp == 1)
                v[0] = v[1] = v[2] = (v[0] + v[1] + v[2]) / 3;
            for (int i = 0; i < bpp; i++)
                d[i] = v[i];
        }
}

static void put(FILE *f, unsigned v, int n)
{
    for (; n > 0; n--, v >>= 8)
        fputc(v & 255, f);
}

static void bitmapinfo(FILE *f, int w, int h, int bpp)
{
    put(f, 40, 4), put(f, w, 4), put(f, h, 4), put(f, 1, 2), put(f, bpp * 8, 2);
    put(f, 0, 16), put(f, bpp == 1 ? 256 : 0, 4), put(f, 0, 4);
}

/* Rows are kept bottom up, each padded to four bytes, in BMP and AVI. */
static unsigned dib(int w, int h, int bpp)
{
    return (w * bpp + 3) / 4 * 4 * h;
}

static void rows(FILE *f, int w, int h, unsigned char *d, int bpp)
{
    for (int y = h - 1; y >= 0; y--)
        fwrite(d + (long)y * w * bpp, w * bpp, 1, f), put(f, 0, -w * bpp & 3);
}

static void bmp(FILE *f, int w, int h, unsigned char *d, int bpp)
{
    int head = bpp == 1 ? 1078 : 54;
    fwrite("BM", 2, 1, f), put(f, head + dib(w, h, bpp), 4), put(f, 0, 4), put(f, head, 4);
    bitmapinfo(f, w, h, bpp);
    for (unsigned i = 0; bpp == 1 && i < 256; i++)
        put(f, i * 0x10101, 4);
    rows(f, w, h, d, bpp);
}

static void jpeg(FILE *f, int w, int h, unsigned char *d, int quality)
{
    struct jpeg_compress_struct j;
    struct jpeg_error_mgr e;
    j.err = jpeg_std_error(&e);
    jpeg_create_compress(&j);
    jpeg_stdio_dest(&j, f);
    j.image_width = w, j.image_height = h, j.input_components = 3, j.in_color_space = JCS_EXT_BGR;
    jpeg_set_defaults(&j);
    jpeg_set_quality(&j, quality, TRUE);
    jpeg_start_compress(&j, TRUE);
    for (unsigned char *row = d; j.next_scanline < j.image_height; row += w * 3)
        jpeg_write_scanlines(&j, &row, 1);
    jpeg_finish_compress(&j);
    jpeg_destroy_compress(&j);
}

/* The headers of an uncompressed AVI of c->n frames, 10 a second. */
static void avihead(Cam *c)
{
    FILE *f = c->avi;
    unsigned size = dib(c->w, c->h, 3), movi = 4 + c->n * (size + 8);
    unsigned avih[] = { 100000, size * 10, 0, 0, c->n, 0, 1, size, c->w, c->h, 0, 0, 0, 0 };
    unsigned strh[] = { 0, 0, 0, 1, 10, 0, c->n, size, -1, 0, 0, c->w | c->h << 16 };
    fseek(f, 0, SEEK_SET);
    fwrite("RIFF", 4, 1, f), put(f, 212 + movi, 4), fwrite("AVI LIST", 8, 1, f), put(f, 192, 4);
    fwrite("hdrlavih", 8, 1, f), put(f, 56, 4), fwrite(avih, 56, 1, f), fwrite("LIST", 4, 1, f);
    put(f, 116, 4), fwrite("strlstrh", 8, 1, f), put(f, 56, 4), fwrite("vidsDIB ", 8, 1, f);
    fwrite(strh, 48, 1, f), fwrite("strf", 4, 1, f), put(f, 40, 4), bitmapinfo(f, c->w, c->h, 3);
    fwrite("LIST", 4, 1, f), put(f, movi, 4), fwrite("movi", 4, 1, f);
}

/* The preview: a frame every 100 ms, handed on, recorded and counted. */
static void *view(void *h)
{
    Cam *c = h;
    unsigned char *d = NULL;
    while (c->run)
    {
        int w = c->w, ht = c->h;
        d = realloc(d, (long)w * ht * 3);
        frame(c, d, w, ht, 3);
        if (c->cb)
            c->cb(d, c->ctx);
        pthread_mutex_lock(&avilock);
        if (c->avi)
            fwrite("00db", 4, 1, c->avi), put(c->avi, dib(w, ht, 3), 4), rows(c->avi, w, ht, d, 3), c->n++;
        pthread_mutex_unlock(&avilock);
        c->frames++;
        usleep(100000);
    }
    free(d);
    return NULL;
}

#define KEEP(fn, field) int fn(void *h, int v) { CAM; c->field = v; return 0; }
#define KEEP2(fn, a, b) int fn(void *h, int x, int y) { CAM; c->a = x, c->b = y; return 0; }
#define GET(fn, value) int fn(void *h, int *v) { CAM; *v = value; return 0; }
KEEP(USB_SetContrastValue, contrast)
KEEP(USB_SetShowAutoMark, mark)
KEEP(USB_SetShowVideo, show)
KEEP(USB_SetGainR, gain[0])
KEEP(USB_SetGainG, gain[1])
KEEP(USB_SetGainB, gain[2])
KEEP2(USB_SetVideoSize, vw, vh)
KEEP2(USB_SetScrollOffset, sx, sy)
GET(USB_GetGainR, c->gain[0])
GET(USB_GetGainG, c->gain[1])
GET(USB_GetGainB, c->gain[2])
GET(USB_GetDeviceType, c->model)
GET(USB_GetTotalDeviceNum, NCAM)
#define MODE(fn, field, last) int fn(void *h, unsigned v) { CAM; if (v > last) return E_PARAM; c->field = v; return 0; }
MODE(USB_SetParamFlip, flip, 3)
MODE(USB_SetParamColor, gray, 1)

static int fits(Cam *c, CapInfo *ci)
{
    return ci->Width <= c->sw && ci->Height <= c->sh;
}

/* Renders the frame into d and saves it in file, as a JPEG when quality >= 0. */
static int shot(void *h, CapInfo *ci, unsigned char *d, int bpp, const char *file, int quality)
{
    CAM;
    if (!fits(c, ci))
        return E_PARAM;
    if (!d)
        return E_POINTER;
    frame(c, d, ci->Width, ci->Height, bpp);
    if (!file)
        return 0;
    FILE *f = fopen(file, "wb");
    if (!f)
        return E_FILE;
    if (quality < 0)
        bmp(f, ci->Width, ci->Height, d, bpp);
    else
        jpeg(f, ci->Width, ci->Height, d, quality);
    fclose(f);
    return 0;
}

/* The mean levels of B, G, R and of all three. */
static double means(Cam *c, double m[3])
{
    long n = (long)c->w * c->h;
    unsigned char *d = malloc(n * 3);
    frame(c, d, c->w, c->h, 3);
    m[0] = m[1] = m[2] = 0;
    for (long i = 0; i < n * 3; i++)
        m[i % 3] += d[i] / (double)n;
    free(d);
    return (m[0] + m[1] + m[2]) / 3;
}

/* Auto exposure (ae) scales the exposure toward target, else the R and B gains toward G. */
static int doauto(void *h, int ae, int on, int target, AutoCB cb, void *ctx)
{
    CAM;
    double m[3];
    for (int i = 0; on && i < 5; i++)
    {
        double level = means(c, m);
        if (ae)
            c->ex *= (target + 1) / (level + 1);
        else
        {
            c->gain[0] = c->gain[0] * (m[1] + 1) / (m[2] + 1) + 0.5;
            c->gain[2] = c->gain[2] * (m[1] + 1) / (m[0] + 1) + 0.5;
        }
    }
    if (on && cb)
        cb(means(c, m) + 0.5, ctx);
    return 0;
}

int USB_Initialize(const char *filter, int *index, CapInfo *ci, void **hCamera)
{
    if ((unsigned)*index >= NCAM)
        return E_NODEV;
    Cam *c = &cams[*index];
    c->w = ci->Width = c->sw, c->h = ci->Height = c->sh;
    c->gain[0] = c->gain[1] = c->gain[2] = 32, c->ex = 1, c->flip = c->gray = 0, c->cb = NULL;
    *hCamera = c;
    return 0;
}

int USB_SetCapInfo(void *h, CapInfo *ci)
{
    CAM;
    if (!fits(c, ci))
        return E_PARAM;
    c->w = ci->Width, c->h = ci->Height;
    return 0;
}

int USB_StartView(void *h, const char *name, unsigned style, int x, int y, int w, int ht,
    void *parent, void *menu)
{
    CAM;
    if (c->run)
        return E_VIEWING;
    c->run = 1, c->frames = 0;
    clock_gettime(CLOCK_MONOTONIC, &c->t0);
    pthread_create(&c->th, NULL, view, c);
    return 0;
}

int USB_StopView(void *h)
{
    CAM;
    if (!c->run)
        return E_NOVIEW;
    c->run = 0;
    pthread_join(c->th, NULL);
    return 0;
}

int USB_Uninitialize(void *h)
{
    CAM;
    return 0;
}

int USB_SetDoAWB(void *h, int on, unsigned char target, AutoCB cb, void *ctx)
{
    return doauto(h, 0, on, target, cb, ctx);
}

int USB_SetDoAE(void *h, int on, unsigned char target, AutoCB cb, void *ctx)
{
    return doauto(h, 1, on, target, cb, ctx);
}

int USB_GetRgbFrameToBmp(void *h, CapInfo *ci, unsigned char *d, const char *file, int save)
{
    return shot(h, ci, d, 3, save ? file : NULL, -1);
}

int USB_GetRgbFrameToJpeg(void *h, CapInfo *ci, unsigned char *d, const char *file, int quality)
{
    return shot(h, ci, d, 3, file, quality);
}

int USB_GetRawFrame(void *h, CapInfo *ci)
{
    return shot(h, ci, ci->pBuffer, 1, NULL, -1);
}

int USB_GetRawFrameToBmp(void *h, CapInfo *ci, const char *file)
{
    return shot(h, ci, ci->pBuffer, 1, file, -1);
}

int USB_SetFrameCallBack(void *h, FrameCB cb, void *ctx)
{
    CAM;
    c->cb = cb, c->ctx = ctx;
    return 0;
}

int USB_CaptureToAvi(void *h, int start, const char *file)
{
    CAM;
    if (start && !c->run)
        return E_NOVIEW;
    FILE *f = start ? fopen(file, "wb") : NULL;
    if (start && !f)
        return E_FILE;
    pthread_mutex_lock(&avilock);
    if (c->avi)
        avihead(c), fclose(c->avi);
    c->avi = f, c->n = 0;
    if (f)
        avihead(c);
    pthread_mutex_unlock(&avilock);
    return 0;
}

int USB_GetFriendlyName(void *h, char *name)
{
    CAM;
    if (!name)
        return E_POINTER;
    strcpy(name, c->name);
    return 0;
}

int USB_GetFrameRate(void *h, float *rate)
{
    CAM;
    if (!c->run)
        return E_NOVIEW;
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    *rate = c->frames / (t.tv_sec - c->t0.tv_sec + (t.tv_nsec - c->t0.tv_nsec) / 1e9);
    return 0;
}
