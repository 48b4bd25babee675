/* Stands in for the native image library TobiiEyeXNv12Utils.dll that the virtual camera's image
 * modifications call: in-place edits of NV12 frames (a full-size luma plane followed by a half-size
 * plane of interleaved U and V samples) and of packed 24-bit RGB images. Every function returns 0
 * on success and -1 on bad arguments. */
#include <math.h>
#include <stdlib.h>
#include <string.h>

static int valid(const unsigned char *p, int w, int h) { return p && w > 0 && h > 0 && w % 2 == 0 && h % 2 == 0; }

static size_t nv12_size(int w, int h) { return (size_t)w * h * 3 / 2; }

static unsigned char clamp_byte(float v) { return v < 0 ? 0 : v > 255 ? 255 : (unsigned char)(v + 0.5f); }

/* Scales the rectangle (sx, sy, sw, sh) of src to the whole of dst, nearest sample. */
static void scale_rect(const unsigned char *src, int sw_full, int sh_full, int sx, int sy, int sw, int sh,
                       unsigned char *dst, int dw, int dh)
{
    const unsigned char *src_uv = src + (size_t)sw_full * sh_full;
    unsigned char *dst_uv = dst + (size_t)dw * dh;
    for (int y = 0; y < dh; y++) {
        int ys = sy + (int)((long long)y * sh / dh);
        for (int x = 0; x < dw; x++) {
            int xs = sx + (int)((long long)x * sw / dw);
            dst[(size_t)y * dw + x] = src[(size_t)ys * sw_full + xs];
        }
    }
    for (int y = 0; y < dh / 2; y++) {
        int ys = (sy + (int)((long long)y * 2 * sh / dh)) / 2;
        for (int x = 0; x < dw / 2; x++) {
            int xs = (sx + (int)((long long)x * 2 * sw / dw)) / 2;
            dst_uv[(size_t)y * dw + 2 * x] = src_uv[(size_t)ys * sw_full + 2 * xs];
            dst_uv[(size_t)y * dw + 2 * x + 1] = src_uv[(size_t)ys * sw_full + 2 * xs + 1];
        }
    }
}

/* Zooms towards the target rectangle: at zoomFactor 0 the frame is unchanged, at 1 the target
 * fills it; in between the shown rectangle moves linearly from the frame to the target. */
int nv12ZoomIn(unsigned char *image, int w, int h, int left, int top, int tw, int th, float zoomFactor)
{
    if (!valid(image, w, h) || tw <= 0 || th <= 0 || left < 0 || top < 0 || left + tw > w || top + th > h) return -1;
    float f = zoomFactor < 0 ? 0 : zoomFactor > 1 ? 1 : zoomFactor;
    int rx = (int)(left * f) & ~1, ry = (int)(top * f) & ~1;
    int rw = (int)(w + (tw - w) * f), rh = (int)(h + (th - h) * f);
    if (rw < 2) rw = 2;
    if (rh < 2) rh = 2;
    if (rx + rw > w) rw = w - rx;
    if (ry + rh > h) rh = h - ry;
    unsigned char *copy = malloc(nv12_size(w, h));
    if (!copy) return -1;
    memcpy(copy, image, nv12_size(w, h));
    scale_rect(copy, w, h, rx, ry, rw, rh, image, w, h);
    free(copy);
    return 0;
}

/* Lowers intensity by loweringFactor (0 keeps the frame, 1 takes it all): mode 0 fades towards
 * black, mode 1 towards mid grey; colour fades towards neutral in both. */
int nv12LowerIntensity(unsigned char *image, int w, int h, float loweringFactor, int mode)
{
    if (!valid(image, w, h) || (mode != 0 && mode != 1)) return -1;
    float f = loweringFactor < 0 ? 0 : loweringFactor > 1 ? 1 : loweringFactor;
    float target = mode == 0 ? 16.0f : 128.0f;
    size_t luma = (size_t)w * h;
    for (size_t i = 0; i < luma; i++) image[i] = clamp_byte(image[i] + (target - image[i]) * f);
    for (size_t i = luma; i < nv12_size(w, h); i++) image[i] = clamp_byte(image[i] + (128.0f - image[i]) * f);
    return 0;
}

/* Blends the second frame into the first: fadeFactor 0 keeps the first, 1 gives the second. */
int nv12FadeImage(unsigned char *from, const unsigned char *to, int w, int h, float fadeFactor)
{
    if (!valid(from, w, h) || !to) return -1;
    float f = fadeFactor < 0 ? 0 : fadeFactor > 1 ? 1 : fadeFactor;
    for (size_t i = 0; i < nv12_size(w, h); i++) from[i] = clamp_byte(from[i] + (to[i] - from[i]) * f);
    return 0;
}

/* Scales a whole frame to another size. */
int nv12ScaleImage(const unsigned char *src, int sw, int sh, unsigned char *dst, int dw, int dh)
{
    if (!valid(src, sw, sh) || !valid(dst, dw, dh)) return -1;
    scale_rect(src, sw, sh, 0, 0, sw, sh, dst, dw, dh);
    return 0;
}

/* Scrambles a packed RGB image: within each row of chunks, every chunk trades places with its
 * neighbour, so that the picture cannot be read while its colours stay. */
int rgbDisplaceImage(unsigned char *image, int w, int h, int chunkX, int chunkY)
{
    if (!image || w <= 0 || h <= 0 || chunkX <= 0 || chunkY <= 0) return -1;
    size_t chunk_bytes = (size_t)chunkX * 3;
    unsigned char *tmp = malloc(chunk_bytes);
    if (!tmp) return -1;
    for (int y = 0; y < h; y++)
        for (int cx = 0; cx + 2 * chunkX <= w; cx += 2 * chunkX) {
            unsigned char *a = image + ((size_t)y * w + cx) * 3, *b = a + chunk_bytes;
            memcpy(tmp, a, chunk_bytes);
            memcpy(a, b, chunk_bytes);
            memcpy(b, tmp, chunk_bytes);
        }
    free(tmp);
    return 0;
}
