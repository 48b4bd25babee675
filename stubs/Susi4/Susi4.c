/*
 * Stand-in for the SUSI 4 board library (Susi4.dll) that 095's GibbonGaze calls through
 * P/Invoke (SusiSupport/SusiWrapper.cs). There is no accessory board here: the controls, LED
 * intensities and button settings it is given are kept in memory and read back; the CPU
 * temperature and BIOS version are this machine's (from /sys), the versions are this library's.
 * A call before SusiLibInitialize, or with an id it doesn't hold, fails (non-zero status).
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define SUCCESS 0u
#define FAILURE 1u
#define SLOTS 64

#define CPU_TEMPERATURE_ID 131072u
#define DRIVER_VERSION_ID 65536u
#define LIBRARY_VERSION_ID 65537u
#define FIRMWARE_VERSION_ID 65538u
#define BIOS_VERSION_ID 4u
#define VERSION (1u << 24) /* 1.0.0: major in the top byte, minor in the next, build below */

static int initialized;
static uint32_t component_ctrl[SLOTS];
static uint32_t led_intensity[SLOTS];
static uint32_t touchpad_button_ctrl[SLOTS][SLOTS];

static int valid(uint32_t id) { return initialized && id < SLOTS; }

uint32_t SusiLibInitialize(void) { initialized = 1; return SUCCESS; }

uint32_t SusiLibUninitialize(void)
{
    if (!initialized) return FAILURE;
    initialized = 0;
    return SUCCESS;
}

uint32_t SusiComponentGetCtrl(uint32_t id, uint32_t *ctrl)
{
    if (!valid(id)) return FAILURE;
    *ctrl = component_ctrl[id];
    return SUCCESS;
}

uint32_t SusiComponentSetCtrl(uint32_t id, uint32_t ctrl)
{
    if (!valid(id)) return FAILURE;
    component_ctrl[id] = ctrl;
    return SUCCESS;
}

uint32_t SusiLedGetIntensity(uint32_t id, uint32_t *intensity)
{
    if (!valid(id)) return FAILURE;
    *intensity = led_intensity[id];
    return SUCCESS;
}

uint32_t SusiLedSetIntensity(uint32_t id, uint32_t intensity)
{
    if (!valid(id) || intensity > 100) return FAILURE;
    led_intensity[id] = intensity;
    return SUCCESS;
}

uint32_t SusiTouchpadBtnGetCtrl(uint32_t touchpad, uint32_t button, uint32_t *ctrl)
{
    if (!valid(touchpad) || button >= SLOTS) return FAILURE;
    *ctrl = touchpad_button_ctrl[touchpad][button];
    return SUCCESS;
}

uint32_t SusiTouchpadBtnSetCtrl(uint32_t touchpad, uint32_t button, uint32_t ctrl)
{
    if (!valid(touchpad) || button >= SLOTS) return FAILURE;
    touchpad_button_ctrl[touchpad][button] = ctrl;
    return SUCCESS;
}

static int read_line(const char *path, char *buffer, size_t size)
{
    FILE *file = fopen(path, "r");
    if (!file) return 0;
    int ok = fgets(buffer, (int)size, file) != NULL;
    fclose(file);
    buffer[strcspn(buffer, "\n")] = 0;
    return ok;
}

uint32_t SusiBoardGetValue(uint32_t id, uint32_t *value)
{
    char line[32];
    if (!initialized) return FAILURE;
    switch (id)
    {
    case CPU_TEMPERATURE_ID: /* millidegrees Celsius in /sys, tenths of a kelvin here */
        if (!read_line("/sys/class/thermal/thermal_zone0/temp", line, sizeof line)) return FAILURE;
        long millicelsius;
        if (sscanf(line, "%ld", &millicelsius) != 1) return FAILURE;
        *value = (uint32_t)(millicelsius / 100 + 2732);
        return SUCCESS;
    case DRIVER_VERSION_ID:
    case LIBRARY_VERSION_ID:
    case FIRMWARE_VERSION_ID:
        *value = VERSION;
        return SUCCESS;
    default:
        return FAILURE;
    }
}

uint32_t SusiBoardGetStringA(uint32_t id, char *value, uint32_t *length)
{
    char line[256] = "";
    if (!initialized || id != BIOS_VERSION_ID || *length == 0) return FAILURE;
    read_line("/sys/class/dmi/id/bios_version", line, sizeof line);
    strncpy(value, line, *length - 1);
    value[*length - 1] = 0;
    *length = (uint32_t)strlen(value) + 1;
    return SUCCESS;
}

/* No battery sits on this bus here. */
uint32_t SusiSMBReadWord(uint32_t id, uint8_t address, uint8_t command, uint16_t *value)
{
    return FAILURE;
}
