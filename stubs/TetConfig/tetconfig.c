/*
 * Stand-in for the native eye-tracker configuration library TetConfig.dll (the platform's configuration store:
 * default tracker, user profiles, tracker-to-monitor mapping, display areas, calibrations, black bars, and its
 * monitor queries), for the calls of parts 012 and 099. There is no eye tracker or monitor configuration on this
 * machine: the stored settings are plain files under $TETCONFIG_DIR (default $HOME/.tetconfig), one file per value,
 * named by the value and its key (characters other than letters, digits, '.', '-' and '_' written as '_'; the parts
 * of a key joined by '|'; profile names in lower case, as they compare without case):
 *   default_eye_tracker, current_user_profile, black_bars    the value
 *   user_profiles                        the profile names, one a line
 *   tracked_eyes.<profile>               0 both, 1 left, 2 right
 *   monitor.<eye tracker url>            the monitor device instance id stored for the eye tracker
 *   mounting.<eye tracker url>           the tracker's mounting
 *   x_config.<url>|<monitor>             "<width px> <height px>" and the display area's 9 corner coordinates (mm)
 *   calibration.<profile>|<url>|<monitor>  timestamp, point count and the data in hex, one a line
 * The machine's monitors are described by files written by hand:
 *   display_devices                      the display device names, one a line
 *   monitors.<display device>            its monitor device names, one a line
 *   instance_id.<monitor device name>    the monitor's device instance id
 *   screen_bounds.<monitor instance id>  "<left> <top> <right> <bottom>" in pixels
 *   physical_size.<monitor instance id>  "<width mm> <height mm>" of the monitor
 *   native_resolution.<monitor instance id>  "<width> <height>"
 *   removable.<monitor instance id>      1 if removable
 *   tracker_monitor.<tracker serial>     the instance id of the monitor that has that tracker built in
 * A listener registered for settings changes is called when a value is written, by this or another process.
 * Mono finds it as libTetConfig.so beside the calling assembly (or on LD_LIBRARY_PATH).
 */
#include <ctype.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

enum {
    SUCCESS = 0, GENERAL_ERROR = 1, VALUE_NOT_SET = 2, ERRONEOUS_INPUT_ARGUMENTS = 3,
    INCOMPLETE_EYE_TRACKER_CONFIGURATION = 10, INVALID_MONITOR_MAPPING = 11, INCOMPLETE_USER_PROFILE = 12,
    NO_CALIBRATION = 13
};
enum { LOG_DEBUG = 0, LOG_WARNING = 1, LOG_ERROR = 2 };

/* Output buffers handed in without a capacity hold at least this many bytes (display device names: 64). */
#define NAME_CAPACITY 256
#define DISPLAY_NAME_CAPACITY 64
#define LIST_CAPACITY 65536

typedef void (*settings_changed_callback)(int status, void *user_data);
typedef void (*log_callback)(int log_type, const char *message);
typedef void (*profile_callback)(const char *name);

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static settings_changed_callback changed_callback;
static void *changed_user_data;
static log_callback log_function;
static int watching;

static void log_message(int type, const char *message)
{
    log_callback cb = log_function;
    if (cb) cb(type, message);
}

static void store_dir(char *path, size_t size)
{
    const char *dir = getenv("TETCONFIG_DIR");
    const char *home = getenv("HOME");
    if (dir) snprintf(path, size, "%s", dir);
    else snprintf(path, size, "%s/.tetconfig", home ? home : ".");
}

/* "<dir>/<name>.<key>", or "<dir>/<name>" without a key. */
static void value_path(const char *name, const char *key, char *path, size_t size)
{
    char dir[2048];
    store_dir(dir, sizeof dir);
    int length = snprintf(path, size, key ? "%s/%s." : "%s/%s", dir, name);
    for (const char *c = key; c && *c && length < (int)size - 1; c++)
        path[length++] = isalnum((unsigned char)*c) || strchr(".-_", *c) ? *c : '_';
    path[length] = 0;
}

/* Reads the value file "<dir>/<name>.<key>" into buffer; VALUE_NOT_SET when there is none. */
static int read_value(const char *name, const char *key, char *buffer, size_t capacity)
{
    char path[4096];
    value_path(name, key, path, sizeof path);

    FILE *file = fopen(path, "r");
    if (!file)
        return VALUE_NOT_SET;
    size_t read = fread(buffer, 1, capacity - 1, file);
    fclose(file);
    while (read > 0 && (buffer[read - 1] == '\n' || buffer[read - 1] == '\r'))
        read--;
    buffer[read] = 0;
    return read > 0 ? SUCCESS : VALUE_NOT_SET;
}

/* Counts every change of the store in its ".generation" file, which the settings-changed listener
   watches: a directory's time stamp is too coarse to tell two quick changes apart. */
static void bump_generation(const char *dir)
{
    char path[4096], value[32] = "0";
    snprintf(path, sizeof path, "%s/.generation", dir);
    FILE *file = fopen(path, "r+");
    if (!file) file = fopen(path, "w+");
    if (!file) return;
    flock(fileno(file), LOCK_EX);
    if (!fgets(value, sizeof value, file)) strcpy(value, "0");
    rewind(file);
    fprintf(file, "%ld\n", atol(value) + 1);
    fflush(file);
    flock(fileno(file), LOCK_UN);
    fclose(file);
}

static long read_generation(const char *dir)
{
    char path[4096], value[32];
    snprintf(path, sizeof path, "%s/.generation", dir);
    FILE *file = fopen(path, "r");
    long generation = -1;
    if (file) {
        if (fgets(value, sizeof value, file)) generation = atol(value);
        fclose(file);
    }
    return generation;
}

/* Writes the value file (through a temporary file, so readers never see half a value); no value removes it. */
static int write_value(const char *name, const char *key, const char *value)
{
    char dir[2048], path[4096], temp[4200];
    store_dir(dir, sizeof dir);
    mkdir(dir, 0755);
    value_path(name, key, path, sizeof path);
    if (!value) {
        if (unlink(path) != 0) return VALUE_NOT_SET;
        bump_generation(dir);
        return SUCCESS;
    }
    snprintf(temp, sizeof temp, "%s.%d.tmp", path, (int)getpid());
    FILE *file = fopen(temp, "w");
    if (!file || fputs(value, file) < 0 || fclose(file) != 0 || rename(temp, path) != 0) {
        log_message(LOG_ERROR, "cannot write a configuration value");
        return GENERAL_ERROR;
    }
    bump_generation(dir);
    return SUCCESS;
}

/* Serialises read-modify-write cycles between threads and processes. */
static int lock_store(void)
{
    char dir[2048], path[4096];
    pthread_mutex_lock(&lock);
    store_dir(dir, sizeof dir);
    mkdir(dir, 0755);
    snprintf(path, sizeof path, "%s/.lock", dir);
    int fd = open(path, O_CREAT | O_RDWR, 0644);
    if (fd >= 0) flock(fd, LOCK_EX);
    return fd;
}

static void unlock_store(int fd)
{
    if (fd >= 0) { flock(fd, LOCK_UN); close(fd); }
    pthread_mutex_unlock(&lock);
}

static int copy_out(char *buffer, size_t capacity, const char *value)
{
    if (!buffer || strlen(value) + 1 > capacity) return ERRONEOUS_INPUT_ARGUMENTS;
    strcpy(buffer, value);
    return SUCCESS;
}

/* Key of one or more parts joined by '|'; the first part is a profile name when lower is set. */
static const char *join(char *key, size_t size, int lower, const char *a, const char *b, const char *c)
{
    snprintf(key, size, c ? "%s|%s|%s" : b ? "%s|%s" : "%s", a, b, c);
    for (char *k = key; lower && *k && *k != '|'; k++) *k = (char)tolower((unsigned char)*k);
    return key;
}

/* The index-th line of a list value, or VALUE_NOT_SET past its end. */
static int nth_line(const char *name, const char *key, unsigned index, char *buffer, size_t capacity)
{
    char list[LIST_CAPACITY], *save;
    int status = read_value(name, key, list, sizeof list);
    for (char *line = strtok_r(list, "\n", &save); status == SUCCESS; line = strtok_r(NULL, "\n", &save))
        if (!line) return VALUE_NOT_SET;
        else if (index-- == 0) return copy_out(buffer, capacity, line);
    return status;
}

static int valid_profile_name(const char *name, char *normalized)
{
    if (!name) return 0;
    while (isspace((unsigned char)*name)) name++;
    size_t length = strlen(name);
    while (length && isspace((unsigned char)name[length - 1])) length--;
    if (length == 0 || length >= NAME_CAPACITY) return 0;
    for (size_t i = 0; i < length; i++)
        if (strchr("/\\:*?\"<>|", name[i]) || iscntrl((unsigned char)name[i])) return 0;
    memcpy(normalized, name, length);
    normalized[length] = 0;
    return 1;
}

/* The stored spelling of a profile name, found without case; 0 if there is no such profile. */
static int find_profile(const char *name, char *stored)
{
    char list[LIST_CAPACITY], *save;
    if (!name || read_value("user_profiles", NULL, list, sizeof list) != SUCCESS) return 0;
    for (char *line = strtok_r(list, "\n", &save); line; line = strtok_r(NULL, "\n", &save))
        if (!strcasecmp(line, name)) { if (stored) strcpy(stored, line); return 1; }
    return 0;
}

/* Rewrites the profile list with old_name left out, and new_name added when given. */
static int rewrite_profiles(const char *old_name, const char *new_name)
{
    char list[LIST_CAPACITY], result[LIST_CAPACITY] = "", *save;
    size_t used = 0;
    if (read_value("user_profiles", NULL, list, sizeof list) != SUCCESS) list[0] = 0;
    for (char *line = strtok_r(list, "\n", &save); line; line = strtok_r(NULL, "\n", &save))
        if (!old_name || strcasecmp(line, old_name)) used += snprintf(result + used, sizeof result - used, "%s\n", line);
    if (new_name) snprintf(result + used, sizeof result - used, "%s\n", new_name);
    return write_value("user_profiles", NULL, result);
}

static int read_numbers(const char *name, const char *key, int count, double *numbers)
{
    char value[1024];
    int status = read_value(name, key, value, sizeof value);
    char *next = value;
    for (int i = 0; status == SUCCESS && i < count; i++) {
        char *end;
        numbers[i] = strtod(next, &end);
        if (end == next) status = GENERAL_ERROR;
        next = end;
    }
    return status;
}

/* ---- settings-changed listener ---- */

/* The store as the listener last saw it; taken when the listener is registered, so a change made
   right after registering is seen even before the watching thread first runs. */
static char last_dir[2048];
static long last;

static void *watch(void *unused)
{
    char dir[2048];
    for (;;) {
        usleep(250000);
        store_dir(dir, sizeof dir);
        long now = read_generation(dir);
        if (now != last || strcmp(dir, last_dir) != 0) {
            last = now;
            strcpy(last_dir, dir);
            settings_changed_callback cb = changed_callback;
            if (cb) cb(SUCCESS, changed_user_data);
        }
    }
    return unused;
}

void tet_config_register_settings_changed_listener(settings_changed_callback callback, void *user_data)
{
    pthread_mutex_lock(&lock);
    changed_callback = callback;
    changed_user_data = user_data;
    if (callback && !watching) {
        pthread_t thread;
        store_dir(last_dir, sizeof last_dir);
        last = read_generation(last_dir);
        watching = pthread_create(&thread, NULL, watch, NULL) == 0;
        if (watching) pthread_detach(thread);
    }
    pthread_mutex_unlock(&lock);
}

void tet_config_set_logging(log_callback callback)
{
    log_function = callback;
}

/* ---- tracker, profile and mapping settings ---- */

int tet_config_get_stored_default_eye_tracker(char *url, unsigned capacity)
{
    char value[NAME_CAPACITY * 4];
    int status = read_value("default_eye_tracker", NULL, value, sizeof value);
    return status == SUCCESS ? copy_out(url, capacity, value) : status;
}

int tet_config_store_default_eye_tracker(const char *url)
{
    return url ? write_value("default_eye_tracker", NULL, url) : ERRONEOUS_INPUT_ARGUMENTS;
}

int tet_config_get_stored_current_user_profile(char *name, unsigned capacity)
{
    char value[NAME_CAPACITY];
    int status = read_value("current_user_profile", NULL, value, sizeof value);
    return status == SUCCESS ? copy_out(name, capacity, value) : status;
}

/* The profile must exist; no name clears the current profile. */
int tet_config_store_current_user_profile(const char *name)
{
    char stored[NAME_CAPACITY];
    int fd = lock_store();
    int status = !name ? (write_value("current_user_profile", NULL, NULL), SUCCESS)
        : find_profile(name, stored) ? write_value("current_user_profile", NULL, stored) : ERRONEOUS_INPUT_ARGUMENTS;
    unlock_store(fd);
    return status;
}

int tet_config_validate_user_profile_name(const char *name, char *normalized)
{
    char trimmed[NAME_CAPACITY];
    return normalized && valid_profile_name(name, trimmed) ? copy_out(normalized, NAME_CAPACITY, trimmed) : ERRONEOUS_INPUT_ARGUMENTS;
}

int tet_config_create_user_profile(const char *name)
{
    char trimmed[NAME_CAPACITY];
    if (!valid_profile_name(name, trimmed)) return ERRONEOUS_INPUT_ARGUMENTS;
    int fd = lock_store();
    int status = find_profile(trimmed, NULL) ? GENERAL_ERROR : rewrite_profiles(NULL, trimmed);
    unlock_store(fd);
    return status;
}

/* Deleting a profile deletes its tracked-eye setting, and clears it as the current profile. */
int tet_config_delete_user_profile(const char *name)
{
    char key[NAME_CAPACITY], current[NAME_CAPACITY];
    int fd = lock_store();
    int status = find_profile(name, NULL) ? rewrite_profiles(name, NULL) : ERRONEOUS_INPUT_ARGUMENTS;
    if (status == SUCCESS) {
        write_value("tracked_eyes", join(key, sizeof key, 1, name, NULL, NULL), NULL);
        if (read_value("current_user_profile", NULL, current, sizeof current) == SUCCESS && !strcasecmp(current, name))
            write_value("current_user_profile", NULL, NULL);
    }
    unlock_store(fd);
    return status;
}

/* Renames the profile, also as the current profile, and moves its tracked-eye setting. */
int tet_config_rename_user_profile(const char *name, const char *new_name)
{
    char trimmed[NAME_CAPACITY], current[NAME_CAPACITY], eyes[16], old_key[NAME_CAPACITY], new_key[NAME_CAPACITY];
    if (!valid_profile_name(new_name, trimmed)) return ERRONEOUS_INPUT_ARGUMENTS;
    int fd = lock_store();
    int status = !find_profile(name, NULL) ? ERRONEOUS_INPUT_ARGUMENTS
        : strcasecmp(name, trimmed) && find_profile(trimmed, NULL) ? GENERAL_ERROR : rewrite_profiles(name, trimmed);
    if (status == SUCCESS) {
        if (read_value("current_user_profile", NULL, current, sizeof current) == SUCCESS && !strcasecmp(current, name))
            write_value("current_user_profile", NULL, trimmed);
        join(old_key, sizeof old_key, 1, name, NULL, NULL);
        if (read_value("tracked_eyes", old_key, eyes, sizeof eyes) == SUCCESS) {
            write_value("tracked_eyes", old_key, NULL);
            write_value("tracked_eyes", join(new_key, sizeof new_key, 1, trimmed, NULL, NULL), eyes);
        }
    }
    unlock_store(fd);
    return status;
}

int tet_config_enumerate_user_profiles(profile_callback callback)
{
    char name[NAME_CAPACITY];
    if (!callback) return ERRONEOUS_INPUT_ARGUMENTS;
    for (unsigned i = 0; nth_line("user_profiles", NULL, i, name, sizeof name) == SUCCESS; i++) callback(name);
    return SUCCESS;
}

int tet_config_store_tracked_eyes(const char *profile, int tracked_eye)
{
    char key[NAME_CAPACITY], value[16];
    if (!profile || tracked_eye < 0 || tracked_eye > 2) return ERRONEOUS_INPUT_ARGUMENTS;
    snprintf(value, sizeof value, "%d", tracked_eye);
    return write_value("tracked_eyes", join(key, sizeof key, 1, profile, NULL, NULL), value);
}

int tet_config_get_stored_tracked_eyes(const char *profile, int *tracked_eye)
{
    char key[NAME_CAPACITY], value[16];
    if (!profile || !tracked_eye) return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_value("tracked_eyes", join(key, sizeof key, 1, profile, NULL, NULL), value, sizeof value);
    if (status == SUCCESS) *tracked_eye = atoi(value);
    return status;
}

int tet_config_get_stored_monitor(const char *eye_tracker_url, char *monitor_device_id, unsigned int capacity)
{
    if (!eye_tracker_url || !monitor_device_id || capacity == 0)
        return ERRONEOUS_INPUT_ARGUMENTS;
    return read_value("monitor", eye_tracker_url, monitor_device_id, capacity);
}

int tet_config_store_monitor(const char *eye_tracker_url, const char *monitor_device_id)
{
    if (!eye_tracker_url || !monitor_device_id) return ERRONEOUS_INPUT_ARGUMENTS;
    return write_value("monitor", eye_tracker_url, monitor_device_id);
}

int tet_config_store_eye_tracker_mounting(const char *eye_tracker_url, int mounting)
{
    char value[16];
    if (!eye_tracker_url) return ERRONEOUS_INPUT_ARGUMENTS;
    snprintf(value, sizeof value, "%d", mounting);
    return write_value("mounting", eye_tracker_url, value);
}

/* The display area is stored per tracker and monitor, with the resolution it was stored for. */
int tet_config_store_static_mapping(const char *url, const char *monitor, unsigned width, unsigned height,
    double ulx, double uly, double ulz, double urx, double ury, double urz, double llx, double lly, double llz)
{
    char key[NAME_CAPACITY * 2], value[1024];
    if (!url || !monitor) return ERRONEOUS_INPUT_ARGUMENTS;
    snprintf(value, sizeof value, "%u %u %.17g %.17g %.17g %.17g %.17g %.17g %.17g %.17g %.17g",
        width, height, ulx, uly, ulz, urx, ury, urz, llx, lly, llz);
    return write_value("x_config", join(key, sizeof key, 0, url, monitor, NULL), value);
}

/* The display area in millimetres does not depend on the resolution asked for. */
int tet_config_get_stored_x_config(const char *url, const char *monitor, unsigned width, unsigned height,
    double *ulx, double *uly, double *ulz, double *urx, double *ury, double *urz, double *llx, double *lly, double *llz)
{
    char key[NAME_CAPACITY * 2];
    double numbers[11], *corners[] = { ulx, uly, ulz, urx, ury, urz, llx, lly, llz };
    if (!url || !monitor) return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_numbers("x_config", join(key, sizeof key, 0, url, monitor, NULL), 11, numbers);
    for (int i = 0; status == SUCCESS && i < 9; i++) *corners[i] = numbers[i + 2];
    return status;
}

/* Unset means off. */
int tet_config_get_black_bars_active(unsigned *active)
{
    char value[16];
    if (!active) return ERRONEOUS_INPUT_ARGUMENTS;
    *active = read_value("black_bars", NULL, value, sizeof value) == SUCCESS ? (unsigned)atoi(value) : 0;
    return SUCCESS;
}

int tet_config_set_black_bars_active(unsigned active)
{
    return write_value("black_bars", NULL, active ? "1" : "0");
}

/* ---- calibrations ---- */

static int read_calibration(const char *profile, const char *url, const char *monitor, char *timestamp, size_t timestamp_capacity,
    int *points, unsigned char *data, int data_size, int *actual_size)
{
    char key[NAME_CAPACITY * 3], *save;
    if (!profile || !url || !monitor) return ERRONEOUS_INPUT_ARGUMENTS;
    char *value = malloc(LIST_CAPACITY * 4);
    if (read_value("calibration", join(key, sizeof key, 1, profile, url, monitor), value, LIST_CAPACITY * 4) != SUCCESS) { free(value); return NO_CALIBRATION; }
    char *stamp = strtok_r(value, "\n", &save), *count = strtok_r(NULL, "\n", &save), *hex = strtok_r(NULL, "\n", &save);
    int size = hex ? (int)strlen(hex) / 2 : 0, status = stamp && count && hex ? SUCCESS : GENERAL_ERROR;
    if (status == SUCCESS && actual_size) *actual_size = size;
    if (status == SUCCESS && points) *points = atoi(count);
    if (status == SUCCESS && timestamp && timestamp_capacity) status = copy_out(timestamp, timestamp_capacity, strcmp(stamp, "-") ? stamp : "");
    if (status == SUCCESS && data) {
        if (data_size < size) status = ERRONEOUS_INPUT_ARGUMENTS;
        for (int i = 0; status == SUCCESS && i < size; i++) {
            unsigned byte;
            sscanf(hex + 2 * i, "%2x", &byte);
            data[i] = (unsigned char)byte;
        }
    }
    free(value);
    return status;
}

int tet_config_get_stored_calibration_data_size(const char *profile, const char *url, const char *monitor, int *data_size)
{
    int status = read_calibration(profile, url, monitor, NULL, 0, NULL, NULL, 0, data_size);
    return status == NO_CALIBRATION ? VALUE_NOT_SET : status;
}

int tet_config_get_stored_calibration(const char *profile, const char *url, const char *monitor, char *timestamp, int capacity,
    int *points, int *ignore1, int *ignore2, unsigned char *data, int data_size, int *actual_size)
{
    if (ignore1) *ignore1 = 0;
    if (ignore2) *ignore2 = 0;
    return read_calibration(profile, url, monitor, timestamp, capacity > 0 ? (size_t)capacity : 0, points, data, data_size, actual_size);
}

int tet_config_store_calibration(const char *profile, const char *url, const char *monitor, const char *timestamp,
    int points, const unsigned char *data, int data_size)
{
    char key[NAME_CAPACITY * 3];
    if (!profile || !url || !monitor || !data || data_size < 0) return ERRONEOUS_INPUT_ARGUMENTS;
    char *value = malloc(2 * (size_t)data_size + NAME_CAPACITY + 32);
    int used = sprintf(value, "%s\n%d\n", timestamp && *timestamp ? timestamp : "-", points);
    for (int i = 0; i < data_size; i++) used += sprintf(value + used, "%02x", data[i]);
    int status = write_value("calibration", join(key, sizeof key, 1, profile, url, monitor), value);
    free(value);
    return status;
}

int tet_config_delete_calibration(const char *profile, const char *url, const char *monitor)
{
    char key[NAME_CAPACITY * 3];
    if (!profile || !url || !monitor) return ERRONEOUS_INPUT_ARGUMENTS;
    return write_value("calibration", join(key, sizeof key, 1, profile, url, monitor), NULL) == SUCCESS ? SUCCESS : NO_CALIBRATION;
}

/* Usable when the tracker is mapped to this monitor with a display area, and the current profile is calibrated on it. */
int tet_config_validate_user_profile(const char *url, const char *monitor, unsigned width, unsigned height)
{
    char mapped[NAME_CAPACITY], profile[NAME_CAPACITY];
    double c;
    if (!url || !monitor) return ERRONEOUS_INPUT_ARGUMENTS;
    if (tet_config_get_stored_monitor(url, mapped, sizeof mapped) != SUCCESS
        || tet_config_get_stored_x_config(url, monitor, width, height, &c, &c, &c, &c, &c, &c, &c, &c, &c) != SUCCESS)
        return INCOMPLETE_EYE_TRACKER_CONFIGURATION;
    if (strcmp(mapped, monitor)) return INVALID_MONITOR_MAPPING;
    if (tet_config_get_stored_current_user_profile(profile, sizeof profile) != SUCCESS) return INCOMPLETE_USER_PROFILE;
    return read_calibration(profile, url, monitor, NULL, 0, NULL, NULL, 0, NULL);
}

/* ---- monitors ---- */

int tet_config_get_display_device_name(unsigned index, char *name)
{
    return nth_line("display_devices", NULL, index, name, DISPLAY_NAME_CAPACITY);
}

int tet_config_get_monitor_device_name(const char *display_device, unsigned index, char *name)
{
    if (!display_device) return ERRONEOUS_INPUT_ARGUMENTS;
    return nth_line("monitors", display_device, index, name, NAME_CAPACITY);
}

int tet_config_get_monitor_device_instance_id(const char *monitor_device, char *instance_id)
{
    char value[NAME_CAPACITY * 2];
    if (!monitor_device) return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_value("instance_id", monitor_device, value, sizeof value);
    return status == SUCCESS ? copy_out(instance_id, NAME_CAPACITY, value) : status;
}

/* Success with an empty id when no monitor has the tracker built in. */
int tet_config_get_monitor_that_contains_tracker(const char *serial, char *instance_id)
{
    char value[NAME_CAPACITY * 2];
    if (!serial) return ERRONEOUS_INPUT_ARGUMENTS;
    return copy_out(instance_id, NAME_CAPACITY, read_value("tracker_monitor", serial, value, sizeof value) == SUCCESS ? value : "");
}

int tet_config_get_screen_bounds_pixels(const char *monitor_device_instance_id, int *left, int *top, int *right, int *bottom)
{
    double bounds[4];
    if (!monitor_device_instance_id) return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_numbers("screen_bounds", monitor_device_instance_id, 4, bounds);
    if (status != SUCCESS) return status;
    *left = (int)bounds[0];
    *top = (int)bounds[1];
    *right = (int)bounds[2];
    *bottom = (int)bounds[3];
    return SUCCESS;
}

int tet_config_get_monitor_physical_size(const char *monitor_device_instance_id, unsigned int *width, unsigned int *height)
{
    char value[64];
    if (!monitor_device_instance_id || !width || !height)
        return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_value("physical_size", monitor_device_instance_id, value, sizeof value);
    if (status != SUCCESS)
        return status;
    return sscanf(value, "%u %u", width, height) == 2 ? SUCCESS : GENERAL_ERROR;
}

int tet_config_get_monitor_native_resolution(const char *instance_id, unsigned *width, unsigned *height)
{
    char value[64];
    if (!instance_id || !width || !height) return ERRONEOUS_INPUT_ARGUMENTS;
    int status = read_value("native_resolution", instance_id, value, sizeof value);
    if (status != SUCCESS) return status;
    return sscanf(value, "%u %u", width, height) == 2 ? SUCCESS : GENERAL_ERROR;
}

/* Only the native video mode is known, so it is the one mode that can match. */
int tet_config_find_video_mode_matching_aspect_ratio(const char *instance_id, double aspect_ratio, double epsilon, unsigned *width, unsigned *height)
{
    int status = tet_config_get_monitor_native_resolution(instance_id, width, height);
    if (status != SUCCESS) return status;
    double ratio = *height ? (double)*width / *height : 0;
    return ratio - aspect_ratio <= epsilon && aspect_ratio - ratio <= epsilon ? SUCCESS : VALUE_NOT_SET;
}

/* The out value is marshalled as a 4-byte BOOL. */
int tet_config_is_monitor_device_removable(const char *instance_id, int *removable)
{
    char value[16];
    if (!instance_id || !removable) return ERRONEOUS_INPUT_ARGUMENTS;
    *removable = read_value("removable", instance_id, value, sizeof value) == SUCCESS && atoi(value) != 0;
    return SUCCESS;
}

/* There is no HID eye tracker here to mirror monitor data to. */
int tet_config_mirror_edid_data_for_hid_support(const char *instance_id)
{
    log_message(LOG_WARNING, "no HID eye tracker to mirror the monitor's EDID data to");
    return GENERAL_ERROR;
}

int tet_config_mirror_monitor_rotation_for_hid_support(int rotation)
{
    log_message(LOG_WARNING, "no HID eye tracker to mirror the monitor rotation to");
    return GENERAL_ERROR;
}
