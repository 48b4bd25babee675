/* Stands in for the virtual camera driver's native interfaces, VCamInterface.dll (open the driver,
 * list its cameras, select one, hand it frames) and VCamInterfaceEx.dll (create and remove cameras).
 * Cameras are kept in this process: CreateVirtualCamera(i) adds camera i, listed with the path
 * "\\?\root#vcamdevapi#000<i>#TobiiVirtualCamera". The last frame handed to the selected camera is
 * kept, and what a client of the camera would see can be read with GetLastYUVBuffer and
 * GetYUVBufferCount. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_CAMERAS 8

static int initialized;
static int cameras[MAX_CAMERAS];
static int selected = -1;
static unsigned char *frame;
static int frame_length;
static int frame_count;

int Init(void) { initialized = 1; return 1; }

int Free(void)
{
    initialized = 0;
    selected = -1;
    return 1;
}

static int camera_at(int listed_index)
{
    for (int i = 0, n = 0; i < MAX_CAMERAS; i++)
        if (cameras[i] && n++ == listed_index) return i;
    return -1;
}

int GetNumDevices(void)
{
    int n = 0;
    if (!initialized) return 0;
    for (int i = 0; i < MAX_CAMERAS; i++) n += cameras[i];
    return n;
}

static void path_of(int camera, char *path, int max_len)
{
    snprintf(path, (size_t)max_len, "\\\\?\\root#vcamdevapi#%04d#TobiiVirtualCamera", camera);
}

int GetDevicePath(int index, char *device_path, int max_len)
{
    int camera = initialized ? camera_at(index) : -1;
    if (camera < 0 || !device_path || max_len <= 0) return 0;
    path_of(camera, device_path, max_len);
    return (int)strlen(device_path);
}

/* Selects the camera with that path; the property set id is not checked. */
int SetDevice(const char *device_path, const char *prop_guid)
{
    char path[256];
    (void)prop_guid;
    if (!initialized || !device_path) return 0;
    for (int i = 0; i < MAX_CAMERAS; i++) {
        if (!cameras[i]) continue;
        path_of(i, path, sizeof path);
        if (strcmp(path, device_path) == 0) {
            selected = i;
            return 1;
        }
    }
    return 0;
}

void DestroyDevice(void) { selected = -1; }

int SetYUVBuffer(const unsigned char *data, int length)
{
    if (!initialized || selected < 0 || !data || length <= 0) return 0;
    if (length != frame_length) {
        unsigned char *resized = realloc(frame, (size_t)length);
        if (!resized) return 0;
        frame = resized;
        frame_length = length;
    }
    memcpy(frame, data, (size_t)length);
    frame_count++;
    return 1;
}

int GetYUVBufferCount(void) { return frame_count; }

int GetLastYUVBuffer(unsigned char *destination, int max_len)
{
    if (!frame || !destination || max_len < frame_length) return 0;
    memcpy(destination, frame, (size_t)frame_length);
    return frame_length;
}

int vcam_create_camera(int index)
{
    if (index < 0 || index >= MAX_CAMERAS) return 0;
    cameras[index] = 1;
    return 1;
}

int vcam_remove_camera(int index)
{
    if (index < 0 || index >= MAX_CAMERAS || !cameras[index]) return 0;
    cameras[index] = 0;
    if (selected == index) selected = -1;
    return 1;
}
