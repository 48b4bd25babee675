/* Stands in for the native stream library tobii_stream_engine, for the calls that part 093 declares with
 * [DllImport("tobii_stream_engine")] (InternalExperimentalInterop) and the tree makes: the low-frequency head
 * rotation stream. That stream is an internal-level feature, granted only under a licence of that level; the
 * simulated tracker validates no licence (see src/Interop.cs, tobii_device_create_ex), so, as the library does
 * for a device opened without such a key, an open device is answered TOBII_ERROR_INSUFFICIENT_LICENSE and
 * no sample is delivered. */
#include <stddef.h>

enum { TOBII_ERROR_INSUFFICIENT_LICENSE = 2, TOBII_ERROR_INVALID_PARAMETER = 8 };

typedef void (*tobii_head_rotation_callback_t)(const void *head_rotation, void *user_data);

int tobii_low_frequency_head_rotation_subscribe(void *device, tobii_head_rotation_callback_t callback, void *user_data)
{
    (void)user_data;
    return device == NULL || callback == NULL ? TOBII_ERROR_INVALID_PARAMETER : TOBII_ERROR_INSUFFICIENT_LICENSE;
}

int tobii_low_frequency_head_rotation_unsubscribe(void *device)
{
    return device == NULL ? TOBII_ERROR_INVALID_PARAMETER : TOBII_ERROR_INSUFFICIENT_LICENSE;
}
