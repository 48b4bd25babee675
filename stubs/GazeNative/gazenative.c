/* Stands in for the native gaze trace overlay GazeNative.dll, which draws where the user looked as a
 * fading trail over the screen. There is no display here, so nothing is drawn: the stand-in keeps the
 * trail the overlay would draw. Each added point is smoothed towards the previous one by Filter and
 * starts at intensity Strength; every Update multiplies all intensities by Decay and drops the points
 * that have faded below (1 - Trail) of Strength. */
#include <string.h>

#define MAX_POINTS 1024

typedef struct { float x, y, intensity; } point_t;

static point_t trail[MAX_POINTS];
static int count;
static int initialized, visible;
static int bounds[4];
static float size = 0.05f, strength = 1.0f, decay = 0.9f, filter = 0.5f, trail_length = 0.5f;
static float color[4] = { 1, 1, 1, 1 }, background[4] = { 0, 0, 0, 0 };

int GazeNative_Initialize(void) { initialized = 1; count = 0; return 0; }
void GazeNative_Stop(void) { initialized = 0; visible = 0; count = 0; }
void GazeNative_Show(void) { visible = initialized; }
void GazeNative_Hide(void) { visible = 0; }

void GazeNative_AddGazePoint(int x, int y)
{
    if (!initialized) return;
    float fx = (float)x, fy = (float)y;
    if (count > 0) {
        fx = trail[count - 1].x + (fx - trail[count - 1].x) * (1 - filter);
        fy = trail[count - 1].y + (fy - trail[count - 1].y) * (1 - filter);
    }
    if (count == MAX_POINTS) {
        memmove(trail, trail + 1, sizeof(point_t) * (MAX_POINTS - 1));
        count--;
    }
    trail[count].x = fx;
    trail[count].y = fy;
    trail[count].intensity = strength;
    count++;
}

void GazeNative_Update(void)
{
    int kept = 0;
    for (int i = 0; i < count; i++) {
        trail[i].intensity *= decay;
        if (trail[i].intensity >= strength * (1 - trail_length)) trail[kept++] = trail[i];
    }
    count = kept;
}

void GazeNative_SetScreenBounds(int x, int y, int width, int height)
{
    bounds[0] = x; bounds[1] = y; bounds[2] = width; bounds[3] = height;
}

void GazeNative_GetScreenBounds(int *x, int *y, int *width, int *height)
{
    *x = bounds[0]; *y = bounds[1]; *width = bounds[2]; *height = bounds[3];
}

float GazeNative_GetSize(void) { return size; }
void GazeNative_SetSize(float value) { size = value; }
float GazeNative_GetStrength(void) { return strength; }
void GazeNative_SetStrength(float value) { strength = value; }
float GazeNative_GetDecay(void) { return decay; }
void GazeNative_SetDecay(float value) { decay = value; }
float GazeNative_GetFilter(void) { return filter; }
void GazeNative_SetFilter(float value) { filter = value; }
float GazeNative_GetTrail(void) { return trail_length; }
void GazeNative_SetTrail(float value) { trail_length = value; }

void ColorProperty_Get(float *c) { memcpy(c, color, sizeof color); }
void ColorProperty_Set(float r, float g, float b, float a) { color[0] = r; color[1] = g; color[2] = b; color[3] = a; }
void BackgroundColorProperty_Get(float *c) { memcpy(c, background, sizeof background); }
void BackgroundColorProperty_Set(float r, float g, float b, float a) { background[0] = r; background[1] = g; background[2] = b; background[3] = a; }
