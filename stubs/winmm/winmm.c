/* Stand-in for the sound device: the waveOut functions of winmm.dll that NAudio's WaveOut calls
   with a function callback. Each written buffer is consumed in real time on a thread of the device,
   then reported with WOM_DONE. When WINMM_OUT names a file, each buffer's PCM is appended to it. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define WOM_DONE 0x3BD

typedef struct {
    char *data;
    uint32_t length, recorded;
    uintptr_t user;
    uint32_t flags, loops;
    void *next;
    uintptr_t reserved;
} WAVEHDR;

typedef struct {
    uint16_t tag, channels;
    uint32_t samplesPerSec, avgBytesPerSec;
    uint16_t blockAlign, bitsPerSample, extra;
} WAVEFORMATEX;

typedef void (*Callback)(void *hwo, uint32_t msg, uintptr_t instance, WAVEHDR *hdr, uintptr_t param);

typedef struct Buffer {
    WAVEHDR hdr;
    char *pcm;
    struct Buffer *next;
} Buffer;

typedef struct {
    Callback callback;
    uintptr_t instance;
    uint32_t bytesPerSec;
    Buffer *head, *tail;
    int closing;
    pthread_mutex_t lock;
    pthread_cond_t wake;
    FILE *out;
} Device;

/* The device's thread does not keep its host from exiting: under Mono it joins the runtime
   at its start and asks not to be waited for at shutdown. */
static int not_waited_for(void *thread) { return 0; }

static void join_runtime(void)
{
    void *(*root)(void) = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    void *(*attach)(void *) = (void *(*)(void *))dlsym(RTLD_DEFAULT, "mono_thread_attach");
    void (*manage)(void *, int (*)(void *)) = (void (*)(void *, int (*)(void *)))dlsym(RTLD_DEFAULT, "mono_thread_set_manage_callback");
    if (root && attach && manage) manage(attach(root()), not_waited_for);
}

static void drop(Device *d)
{
    while (d->head) {
        Buffer *b = d->head;
        d->head = b->next;
        free(b->pcm);
        free(b);
    }
    d->tail = NULL;
}

static void *play(void *arg)
{
    Device *d = arg;
    join_runtime();
    pthread_mutex_lock(&d->lock);
    while (!d->closing) {
        Buffer *b = d->head;
        if (!b) {
            pthread_cond_wait(&d->wake, &d->lock);
            continue;
        }
        d->head = b->next;
        if (!d->head) d->tail = NULL;
        pthread_mutex_unlock(&d->lock);
        double seconds = (double)b->hdr.length / d->bytesPerSec;
        struct timespec ts = { (time_t)seconds, (long)((seconds - (time_t)seconds) * 1e9) };
        nanosleep(&ts, NULL);
        if (d->out) {
            fwrite(b->pcm, 1, b->hdr.length, d->out);
            fflush(d->out);
        }
        pthread_mutex_lock(&d->lock);
        if (!d->closing) {
            pthread_mutex_unlock(&d->lock);
            d->callback(d, WOM_DONE, d->instance, &b->hdr, 0);
            pthread_mutex_lock(&d->lock);
        }
        free(b->pcm);
        free(b);
    }
    drop(d);
    pthread_mutex_unlock(&d->lock);
    if (d->out) fclose(d->out);
    free(d);
    return NULL;
}

int waveOutOpen(Device **hwo, uintptr_t device, WAVEFORMATEX *format, Callback callback, uintptr_t instance, uint32_t flags)
{
    Device *d = calloc(1, sizeof(Device));
    d->callback = callback;
    d->instance = instance;
    d->bytesPerSec = format->avgBytesPerSec;
    const char *out = getenv("WINMM_OUT");
    if (out && *out) d->out = fopen(out, "ab");
    pthread_mutex_init(&d->lock, NULL);
    pthread_cond_init(&d->wake, NULL);
    pthread_t thread;
    pthread_create(&thread, NULL, play, d);
    pthread_detach(thread);
    *hwo = d;
    return 0;
}

int waveOutPrepareHeader(Device *d, WAVEHDR *hdr, uint32_t size) { return 0; }

int waveOutUnprepareHeader(Device *d, WAVEHDR *hdr, uint32_t size) { return 0; }

int waveOutWrite(Device *d, WAVEHDR *hdr, uint32_t size)
{
    Buffer *b = calloc(1, sizeof(Buffer));
    b->hdr = *hdr;
    b->pcm = malloc(hdr->length);
    memcpy(b->pcm, hdr->data, hdr->length);
    pthread_mutex_lock(&d->lock);
    if (d->tail) d->tail->next = b; else d->head = b;
    d->tail = b;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->lock);
    return 0;
}

/* Pending buffers are dropped: WaveOut.Stop itself reports the stop of a function callback. */
int waveOutReset(Device *d)
{
    pthread_mutex_lock(&d->lock);
    drop(d);
    pthread_mutex_unlock(&d->lock);
    return 0;
}

/* The device's thread frees it once it has woken. */
int waveOutClose(Device *d)
{
    pthread_mutex_lock(&d->lock);
    d->closing = 1;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->lock);
    return 0;
}
