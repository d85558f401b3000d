/*
 * Declares an interval that defaults to 10, plus time and frame counters.
 */
using UnityEngine;

namespace Fentevia.VCAppBase.Log
{
    public class PerformanceLogger : MonoBehaviour
    {
        [SerializeField]
        private float _interval = 10;
        private float _timeCount;
        private int _frameCount;
    }
}
