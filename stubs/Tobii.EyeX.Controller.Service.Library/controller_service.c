/*
 * Stand-in for the native EyeX controller service library (plugins\Tobii.EyeX.Controller.Service.Library.dll)
 * that part 114 (Tobii.EyeXController.Wrapper) forwards the service plug-in calls to. There is no
 * eye-tracker controller here: the library keeps the service handle, whether it runs, and the last
 * message it was given. Only the called tsi_* functions. Mono reaches it through the dllmap in
 * Tobii.EyeXController.Wrapper.dll.config, beside that assembly.
 */
#include <stdint.h>

static intptr_t service_handle;
static int running;
static int last_message_type = -1;

void tsi_init(intptr_t *handle)
{
    service_handle = *handle;
}

void tsi_start_async(void)
{
    running = 1;
}

void tsi_stop(void)
{
    running = 0;
}

void tsi_receive_message(int message_type, void *payload)
{
    (void)payload;
    last_message_type = message_type;
}
