/*
 * Stand-in for a sound card: an ALSA external PCM plug-in (ioplug) giving one duplex device,
 * 16-bit mono at any rate from 8000 to 192000 Hz. Capture hands out the samples of a raw file
 * (zeros past its end); playback appends the samples it gets to a raw file. Both run at the
 * stream's rate, paced by a timer, so that the application's callbacks come in real time: the
 * position moves with the clock from the stream's start, but playback never passes what was
 * written and capture never runs more than a buffer ahead of what was read, so nothing is lost
 * when the application is late. The file names come from the device's ALSA config
 * (capture_file, playback_file; see stub.conf).
 */
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/timerfd.h>
#include <time.h>
#include <unistd.h>
#include <alsa/asoundlib.h>
#include <alsa/pcm_external.h>

struct stub {
    snd_pcm_ioplug_t io;
    char *path;
    int file;
    int timer;
    struct timespec start;
    snd_pcm_uframes_t base;
};

static double seconds_since(const struct timespec *t)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (double)(now.tv_sec - t->tv_sec) + (double)(now.tv_nsec - t->tv_nsec) / 1e9;
}

/* The timer wakes poll once a period while the stream is prepared or running. */
static int stub_prepare(snd_pcm_ioplug_t *io)
{
    struct stub *s = io->private_data;
    long ns = (long)(1e9 * io->period_size / io->rate);
    struct itimerspec period = { { ns / 1000000000, ns % 1000000000 }, { ns / 1000000000, ns % 1000000000 } };
    return timerfd_settime(s->timer, 0, &period, NULL) < 0 ? -errno : 0;
}

static int stub_start(snd_pcm_ioplug_t *io)
{
    struct stub *s = io->private_data;
    clock_gettime(CLOCK_MONOTONIC, &s->start);
    s->base = io->hw_ptr;
    return 0;
}

static int stub_stop(snd_pcm_ioplug_t *io)
{
    return 0;
}

static snd_pcm_sframes_t stub_pointer(snd_pcm_ioplug_t *io)
{
    struct stub *s = io->private_data;
    snd_pcm_uframes_t pos = s->base + (snd_pcm_uframes_t)(seconds_since(&s->start) * io->rate);
    snd_pcm_uframes_t limit = io->stream == SND_PCM_STREAM_PLAYBACK ? io->appl_ptr : io->appl_ptr + io->buffer_size;
    if (pos > limit)
        pos = limit;
    if (pos < io->hw_ptr)
        pos = io->hw_ptr;
    return (snd_pcm_sframes_t)pos;
}

static snd_pcm_sframes_t stub_transfer(snd_pcm_ioplug_t *io, const snd_pcm_channel_area_t *areas,
                                       snd_pcm_uframes_t offset, snd_pcm_uframes_t size)
{
    struct stub *s = io->private_data;
    char *buf = (char *)areas->addr + (areas->first + areas->step * offset) / 8;
    size_t bytes = size * 2, done = 0;
    ssize_t n;

    if (s->file < 0)
        s->file = io->stream == SND_PCM_STREAM_PLAYBACK
            ? open(s->path, O_WRONLY | O_CREAT | O_APPEND, 0644)
            : open(s->path, O_RDONLY);
    if (io->stream == SND_PCM_STREAM_PLAYBACK) {
        while (s->file >= 0 && done < bytes && (n = write(s->file, buf + done, bytes - done)) > 0)
            done += (size_t)n;
    } else {
        while (s->file >= 0 && done < bytes && (n = read(s->file, buf + done, bytes - done)) > 0)
            done += (size_t)n;
        memset(buf + done, 0, bytes - done);
    }
    return (snd_pcm_sframes_t)size;
}

static int stub_poll_revents(snd_pcm_ioplug_t *io, struct pollfd *pfd, unsigned int nfds, unsigned short *revents)
{
    struct stub *s = io->private_data;
    unsigned long long expirations;
    snd_pcm_sframes_t avail;

    if (read(s->timer, &expirations, sizeof expirations) < 0 && errno != EAGAIN)
        return -errno;
    avail = snd_pcm_avail_update(io->pcm);
    if (avail < 0)
        *revents = POLLERR;
    else if ((snd_pcm_uframes_t)avail >= io->period_size)
        *revents = io->stream == SND_PCM_STREAM_PLAYBACK ? POLLOUT : POLLIN;
    else
        *revents = 0;
    return 0;
}

static int stub_close(snd_pcm_ioplug_t *io)
{
    struct stub *s = io->private_data;
    if (s->file >= 0)
        close(s->file);
    close(s->timer);
    free(s->path);
    free(s);
    return 0;
}

static const snd_pcm_ioplug_callback_t stub_callback = {
    .start = stub_start,
    .stop = stub_stop,
    .pointer = stub_pointer,
    .transfer = stub_transfer,
    .close = stub_close,
    .prepare = stub_prepare,
    .poll_revents = stub_poll_revents,
};

static int set_constraints(snd_pcm_ioplug_t *io)
{
    static const unsigned int access[] = { SND_PCM_ACCESS_RW_INTERLEAVED, SND_PCM_ACCESS_MMAP_INTERLEAVED };
    static const unsigned int format[] = { SND_PCM_FORMAT_S16_LE };
    int err;

    if ((err = snd_pcm_ioplug_set_param_list(io, SND_PCM_IOPLUG_HW_ACCESS, 2, access)) < 0 ||
        (err = snd_pcm_ioplug_set_param_list(io, SND_PCM_IOPLUG_HW_FORMAT, 1, format)) < 0 ||
        (err = snd_pcm_ioplug_set_param_minmax(io, SND_PCM_IOPLUG_HW_CHANNELS, 1, 1)) < 0 ||
        (err = snd_pcm_ioplug_set_param_minmax(io, SND_PCM_IOPLUG_HW_RATE, 8000, 192000)) < 0 ||
        (err = snd_pcm_ioplug_set_param_minmax(io, SND_PCM_IOPLUG_HW_PERIOD_BYTES, 32, 65536)) < 0 ||
        (err = snd_pcm_ioplug_set_param_minmax(io, SND_PCM_IOPLUG_HW_PERIODS, 2, 64)) < 0 ||
        (err = snd_pcm_ioplug_set_param_minmax(io, SND_PCM_IOPLUG_HW_BUFFER_BYTES, 64, 1048576)) < 0)
        return err;
    return 0;
}

SND_PCM_PLUGIN_DEFINE_FUNC(stub)
{
    snd_config_iterator_t i, next;
    const char *capture_file = "mic.raw", *playback_file = "speaker.raw";
    struct stub *s;
    int err;

    snd_config_for_each(i, next, conf) {
        snd_config_t *n = snd_config_iterator_entry(i);
        const char *id;
        if (snd_config_get_id(n, &id) < 0 || !strcmp(id, "comment") || !strcmp(id, "type") || !strcmp(id, "hint"))
            continue;
        if (!strcmp(id, "capture_file") && snd_config_get_string(n, &capture_file) >= 0)
            continue;
        if (!strcmp(id, "playback_file") && snd_config_get_string(n, &playback_file) >= 0)
            continue;
        SNDERR("Unknown field %s", id);
        return -EINVAL;
    }

    s = calloc(1, sizeof *s);
    if (!s)
        return -ENOMEM;
    s->path = strdup(stream == SND_PCM_STREAM_PLAYBACK ? playback_file : capture_file);
    s->file = -1;
    s->timer = timerfd_create(CLOCK_MONOTONIC, TFD_NONBLOCK | TFD_CLOEXEC);
    s->io.version = SND_PCM_IOPLUG_VERSION;
    s->io.name = "Stand-in sound card";
    s->io.flags = SND_PCM_IOPLUG_FLAG_BOUNDARY_WA | SND_PCM_IOPLUG_FLAG_MONOTONIC;
    s->io.poll_fd = s->timer;
    s->io.poll_events = POLLIN;
    s->io.mmap_rw = 0;
    s->io.callback = &stub_callback;
    s->io.private_data = s;

    if (!s->path || s->timer < 0) {
        err = -errno;
        stub_close(&s->io);
        return err;
    }
    if ((err = snd_pcm_ioplug_create(&s->io, name, stream, mode)) < 0) {
        stub_close(&s->io);
        return err;
    }
    if ((err = set_constraints(&s->io)) < 0) {
        snd_pcm_ioplug_delete(&s->io);
        return err;
    }
    *pcmp = s->io.pcm;
    return 0;
}

SND_PCM_PLUGIN_SYMBOL(stub);
