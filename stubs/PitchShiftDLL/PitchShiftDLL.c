/*
 * Stand-in for the native pitch shifter PitchShiftDLL: the entry points that src/ calls, handing
 * pitch and formant (spectrum ratio) scaling to Rubber Band in real-time mode, with formants kept
 * unless the spectrum ratio moves them. The original's model order, correlation shift, step size
 * and synthesis order have no counterpart there and are taken but not used; Run's scale is not used
 * either, as Rubber Band takes samples on any scale.
 */
#include <stdlib.h>
#include <string.h>
#include <rubberband/rubberband-c.h>

static RubberBandState stretcher;
static double formant_ratio = 1.0;
static float *pending;
static int pending_count, pending_capacity, largest_chunk, started;

/* (Re)creates the stretcher for the sample rate, the pitch ratio and the last formant ratio. */
void InitializePitchShift(int order, int shiftl, double sample_rate, double pitch_ratio,
                          float correlation_shift_msec, unsigned int step_size)
{
    if (stretcher)
        rubberband_delete(stretcher);
    stretcher = rubberband_new((unsigned int)sample_rate, 1,
                               RubberBandOptionProcessRealTime | RubberBandOptionEngineFiner
                               | RubberBandOptionFormantPreserved, 1.0, pitch_ratio);
    rubberband_set_formant_scale(stretcher, formant_ratio);
    pending_count = largest_chunk = started = 0;
}

/*
 * Shifts length samples in place and gives back as many, delayed by the stretcher's latency:
 * zeros until its output comes. The stretcher hands out its output in chunks, so the output starts
 * once a chunk more than length is waiting, and a later chunk comes before that runs out.
 */
int Run(float *input, int length, double scale)
{
    const float *in[1] = { input };
    float *out[1];
    int available, n;

    if (!stretcher)
        return length;
    rubberband_process(stretcher, in, (unsigned int)length, 0);
    available = rubberband_available(stretcher);
    if (available > largest_chunk)
        largest_chunk = available;
    if (available > 0) {
        if (pending_count + available > pending_capacity) {
            pending_capacity = 2 * (pending_count + available);
            pending = realloc(pending, sizeof(float) * (size_t)pending_capacity);
        }
        out[0] = pending + pending_count;
        pending_count += (int)rubberband_retrieve(stretcher, out, (unsigned int)available);
    }
    if (!started)
        started = pending_count >= length + largest_chunk;
    n = !started ? 0 : pending_count < length ? pending_count : length;
    memcpy(input, pending, sizeof(float) * (size_t)n);
    memset(input + n, 0, sizeof(float) * (size_t)(length - n));
    pending_count -= n;
    memmove(pending, pending + n, sizeof(float) * (size_t)pending_count);
    return length;
}

void SetPitchRatio(float ratio)
{
    if (stretcher)
        rubberband_set_pitch_scale(stretcher, ratio);
}

void SetSpectrumRatio(double ratio)
{
    formant_ratio = ratio;
    if (stretcher)
        rubberband_set_formant_scale(stretcher, ratio);
}

void SetSynthesisOrder(unsigned int order_syn)
{
}
