/*
 * Priority classes for the WASAPI stream thread; the values must match the native enum order.
 */
namespace Fentevia.VCAppBase.Audio.PortAudio
{
    public enum PaWasapiThreadPriority : uint
    {
        eThreadPriorityNone = 0,
        /// <summary>
        /// Implicitly numbered: Audio is 1, up to WindowManager at 7.
        /// </summary>
        eThreadPriorityAudio,
        eThreadPriorityCapture,
        eThreadPriorityDistribution,
        eThreadPriorityGames,
        eThreadPriorityPlayback,
        eThreadPriorityProAudio,
        eThreadPriorityWindowManager
    }
}
