/*
 * Stand-in for the native stream engine service core (ses_windows.dll) that part 012's
 * StreamEngineServicePlugin hosts. There is no eye tracker and no stream client here: RunService
 * keeps the plug-in's listeners, feature handlers and log sink, logs that it runs and serves until
 * StopService; no client ever connects, so the listeners and handlers are not called. Only the
 * called functions. Mono finds it as libses_windows.so beside the plug-in assembly.
 */
#include <pthread.h>
#include <stdint.h>

typedef void (*service_log_func)(intptr_t context, int level, const char *text);

typedef struct { void *func; intptr_t user_data; } callback;
typedef struct { callback connected, disconnected, subscribed, unsubscribed; } event_listeners;
typedef struct { callback get_display_info, send_statistics; } feature_handlers;
typedef struct { service_log_func log_func; intptr_t log_context; } custom_log;

enum { NO_ERROR = 0, INVALID_PARAMETER = 1 };
enum { LOG_INFO = 2 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t stopped = PTHREAD_COND_INITIALIZER;
static int running;
static event_listeners listeners;
static feature_handlers handlers;

int RunService(const event_listeners *event_listeners, const feature_handlers *feature_handlers, const custom_log *log)
{
    if (event_listeners == 0 || feature_handlers == 0 || log == 0 || log->log_func == 0)
        return INVALID_PARAMETER;

    pthread_mutex_lock(&lock);
    listeners = *event_listeners;
    handlers = *feature_handlers;
    running = 1;
    pthread_mutex_unlock(&lock);
    log->log_func(log->log_context, LOG_INFO, "Stream engine service running (stand-in, no eye tracker)");

    pthread_mutex_lock(&lock);
    while (running)
        pthread_cond_wait(&stopped, &lock);
    pthread_mutex_unlock(&lock);
    log->log_func(log->log_context, LOG_INFO, "Stream engine service stopped");
    return NO_ERROR;
}

void StopService(void)
{
    pthread_mutex_lock(&lock);
    running = 0;
    pthread_cond_broadcast(&stopped);
    pthread_mutex_unlock(&lock);
}
