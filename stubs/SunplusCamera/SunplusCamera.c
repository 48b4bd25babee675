/*
 * Stand-in for the Sunplus camera library (SunplusCamera.dll) that 095's GibbonGazeFlash calls
 * through P/Invoke. There is no camera here: the ASIC registers are kept in memory, so a value
 * written is read back (the flash is bit 3 of register 0x2043 to its caller). Register access
 * before SunplusCam_Init fails (non-zero).
 */
#include <stdint.h>

#define REGISTERS 0x10000

static int initialized;
static uint8_t registers[256][REGISTERS];

int SunplusCam_Init(void) { initialized = 1; return 0; }

int SunplusCam_UnInit(void) { initialized = 0; return 0; }

int SetASICRegister(uint8_t slave, int16_t address, uint8_t value)
{
    if (!initialized) return -1;
    registers[slave][(uint16_t)address] = value;
    return 0;
}

int GetASICRegister(uint8_t slave, int16_t address, uint8_t *value)
{
    if (!initialized) return -1;
    *value = registers[slave][(uint16_t)address];
    return 0;
}
