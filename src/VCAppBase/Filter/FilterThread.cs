/*
 * Runs the audio filter chain on a dedicated worker thread, between a producer that feeds samples
 * and a consumer that reads results. SetInputData optionally resamples incoming samples to the
 * process rate, gathers them in a ring buffer and cuts them into ProcessShiftLength frames, which
 * are queued for the worker. The worker applies each active filter in place, optionally resamples
 * back to the device rate, appends the result to an output ring buffer and returns the frame array
 * to a pool. StartThread must run before frames are accepted, and Stop ends the worker and clears
 * the pending input queue.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using UnityEngine;

using Fentevia.Collections;
using Fentevia.VCAppBase.Log;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.SP;

using Logger = Fentevia.VCAppBase.Log.Logger;


namespace Fentevia.VCAppBase.Filter
{

    ///<summary>
    ///フィルタを実行するスレッドです
    ///</summary>
    public class FilterThread : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Guards _orgQ, which the feeding thread fills and the worker drains.
        /// </summary>
        private object _lockOrg = new object();
        private Queue<float[]> _orgQ = new Queue<float[]>();

        /// <summary>
        /// Guards _outputBuffer, which the worker writes and the output getters read.
        /// </summary>
        private object _lockConv = new object();
        private Queue<float[]> _convQ = new Queue<float[]>();

        private object _lockStrage = new object();
        /// <summary>
        /// Pool of frame arrays, reused by GetFrame and refilled by ReleseFrame.
        /// </summary>
        private Queue<float[]> _frameStrageQ = new Queue<float[]>();

        private Thread _thread;
        /// <summary>
        /// Auto-reset, so each Set wakes one wait; because the worker only waits when the queue is
        /// empty, signals that coalesce lose no frames.
        /// </summary>
        private readonly AutoResetEvent _condition = new AutoResetEvent(false);

        private RingBuffer<float> _inputBuffer;
        private RingBuffer<float> _outputBuffer;

        private bool _doResampling = false;
        private Resampling _filter1; // 入力データ用フィルタ
        private Resampling _filter2; // 出力データ用フィルタ

        /// <summary>
        /// Holds resampled input and is written only by the feeding thread in SetInputData;
        /// _tmp2Data is the worker's counterpart, so the two threads never share a scratch array.
        /// </summary>
        private float[] _tmpData = new float[1000];
        private float[] _tmp2Data = new float[1000];

        

        [SerializeField] private int _processSampleRate  = 24000;
        [SerializeField] private float _processShiftTime = 0.005f;

        #endregion
        #region Properties

        /// <summary>
        /// Recomputed from _processSampleRate and _processShiftTime in Start and StartThread; 24000
        /// Hz × 0.005 s gives 120.
        /// </summary>
        public int ProcessShiftLength { get; private set; } = 220;

        public bool IsRunning { get; private set; }

        public IAudioFilter[] Filters { get; private set; }

        public int ProcessSampleRate { get { return this._processSampleRate; } }

        #endregion
        #region Methods

        /// <summary>
        /// Callers cannot await this async void method, so the restart happens after Stop completes
        /// on a pool thread; when the thread is not running, the new values only take effect at the
        /// next StartThread.
        /// </summary>
        public async void SetProcessConfig(int rate, float shiftTime)
        {
            bool running = IsRunning; // 現在の状態
            if( running ) // 実行中なら停止する
            {
                await Stop();
            }

            _processSampleRate = rate;
            _processShiftTime = shiftTime;

            if( running ) // 実行中だったなら復帰する
            {
                StartThread();
            }
        }

        #region Unity method

        private void Awake()
        {
            // フィルタを取得する
            Filters = GetComponents<IAudioFilter>();
        }

        private void Start()
        {
            // シフト長更新
            ProcessShiftLength = AudioManagerBase.CalculateShiftLength(_processSampleRate, _processShiftTime);
        }

        #endregion

        /// <summary>
        /// スレッドを生成＆開始する
        /// </summary>
        public void StartThread()
        {
            if( IsRunning )
            {
                return;
            }

            ProcessShiftLength = AudioManagerBase.CalculateShiftLength(_processSampleRate, _processShiftTime);
            // Both ring buffers get room for the larger of the device shift and the process shift;
            // for example, 221 against 120 gives 221.
            int linebuffer = System.Math.Max(AudioManagerBase.ShiftLength, ProcessShiftLength);
            Debug.Log("Audio shift: " + AudioManagerBase.ShiftLength);
            Debug.Log("Process shift: " + ProcessShiftLength);


            _inputBuffer = new RingBuffer<float>(linebuffer);
            _outputBuffer = new RingBuffer<float>(linebuffer);

            // リサンプリングフィルタを初期化する
            _doResampling = AudioManagerBase.SampleRate != _processSampleRate;
            // Resampling is needed only when the device and process rates differ; _filter1
            // converts input from the device rate to the process rate, and _filter2 converts
            // output back, each sized for its own side's shift.
            if( _doResampling )
            {
                Logger.Info("Enable Resampling. ");
                _filter1 = new Resampling(AudioManagerBase.SampleRate, _processSampleRate, 100, AudioManagerBase.ShiftLength);
                _filter2 = new Resampling(_processSampleRate, AudioManagerBase.SampleRate, 100, ProcessShiftLength);
            }

            _thread =  new Thread(RunInThread)
            {
                Name = "ProcessThread",
                Priority = System.Threading.ThreadPriority.Highest,
                IsBackground = true,
            };

            // フィルタを初期化する
            for (int i = 0; i < Filters.Length; ++i)
            {
                // Filters are initialized before IsRunning is set and the thread starts, so the
                // worker never runs an uninitialized filter.
                Filters[i].Initialize();
            }

            IsRunning = true;

            // IsRunning is already true here, so the worker's loop does not exit on its first
            // check.
            _thread.Start(this);
        }

        /// <summary>
        /// スレッドから実行する関数
        /// </summary>
        /// <param name="objectSelf"></param>
        private static void RunInThread(object objectSelf)
        {
            (objectSelf as FilterThread).run();
        }

        /// <summary>
        /// スレッドとして実行する内容
        /// </summary>
        private void run()
        {
            while (IsRunning)
            {
                float[] data = null; // 取り出したデータ

                lock (_lockOrg)
                {
                    if (_orgQ.Count > 0)
                    {   
                        // キューからデータを取り出す
                        data = _orgQ.Dequeue();
                    }
                }

                if( data == null ) // シグナル待機
                {   
                    // Blocks until SetInputFrame or Stop calls Set; after waking, the loop
                    // rechecks IsRunning and the queue.
                    _condition.WaitOne();
                }
                else if (data != null)
                {
                    // フィルタ処理開始
                    for (int j = 0; j < Filters.Length; ++j)
                    {
                        if (Filters[j].IsActive)
                        {
                            // Filters run in array order, the order GetComponents returned in
                            // Awake, and modify the frame in place.
                            Filters[j].FilterProcess(data);
                        }
                    }

                    // リサンプリング
                    if(_doResampling)
                    {
                        _filter2.Run(data);
                        // The resampler writes into _tmp2Data and returns how many samples it
                        // produced, so only that many are appended.
                        int _outLength = _filter2.GetResampledData(_tmp2Data);
                        lock(_lockConv) // ロック
                        {
                            _outputBuffer.InsertLast(_tmp2Data, _outLength);
                        }
                    }
                    else
                    {
                        lock (_lockConv) // ロック
                        {
                            _outputBuffer.InsertLast(data, -1);
                        }
                    }

                    // The frame goes back to the pool after its samples are appended to the output
                    // buffer.
                    ReleseFrame(data);
                }
            }
        }

        /// <summary>
        /// スレッドへ毎フレーム配列長のデータを与えます
        /// </summary>
        public void SetInputFrame(float[] data)
        {
            if (!IsRunning)
            {
                // Frames given while the thread is stopped are dropped.
                return;
            }

            lock (_lockOrg) // ロック
            {
                _orgQ.Enqueue(data);
            }

            _condition.Set();
        }

        /// <summary>
        /// スレッドへ任意の長さのデータを渡します
        /// </summary>
        /// <param name="data">入力音声データ</param>
        public void SetInputData(float[] data)
        {
            // 現在のドメインで一度リサンプリングする
            if(_doResampling)
            {
                _filter1.Run(data);
                int _outLength = _filter1.GetResampledData(_tmpData);
                _inputBuffer.InsertLast(_tmpData, _outLength);
            }
            else
            {
                _inputBuffer.InsertLast(data, -1);
            }

            // Frames are cut while more than one shift of samples is buffered.
            while( _inputBuffer.Count > ProcessShiftLength )
            {
                // With ProcessShiftLength 120, 250 buffered samples yield two frames and leave 10,
                // while 240 yield one frame and leave 120.
                float[] frame = GetFrame();
                _inputBuffer.ExtractFirst(frame);

                // 何らかに必要な処理量が溜まったらスレッドで処理する
                SetInputFrame(frame);
            }
        }

        /// <summary>
        /// 入力フレーム数を取得する
        /// </summary>
        public int GetInputFrameCount()
        {
            int val = 0;
            
            lock (_lockOrg) // ロック
            {
                val = this._orgQ.Count;
            }
            
            return val;
        }

        /// <summary>
        /// 出力フレーム数を取得する
        /// </summary>
        public int GetOutputFrameCount()
        {
            int val = 0;

            lock (_lockConv) // ロック
            {
                // Counts whole frames only: 250 buffered samples with a shift of 120 report 2.
                val = this._outputBuffer.Count / ProcessShiftLength;
            }

            return val;
        }

        /// <summary>
        /// スレッドから解析済みデータを取得します
        /// </summary>
        /// <returns></returns>
        public float[] GetOutputFrame()
        {
            if( !IsRunning )
            {
                return null;
            }

            float[] val = null;

            lock( _lockConv) // ロック
            {
                // Returns null unless at least one full frame is buffered; the array comes from
                // the frame pool.
                if(_outputBuffer.Count >= ProcessShiftLength)
                {
                    val = GetFrame();
                    _outputBuffer.ExtractFirst(val);
                }
            }

            return val;
        }

        public bool GetOUtputData(float[] data)
        {
            if (!IsRunning)
            {
                return false;
            }

            // While resampling, a request larger than the buffered output logs the resampler
            // buffer states and returns false, leaving data unchanged.
            if (_outputBuffer.Count < data.Length && _doResampling)
            {
                int resampledLength = _filter1.ResampledBufferLength;
                int originalLength = _filter1.OriginalBufferLength;
                int sendLength = _filter2.ResampledBufferLength;
                int receiveLength = _filter2.OriginalBufferLength;

                Debug.LogWarning("in" + _inputBuffer.Count + " out: " + _outputBuffer.Count + " ds in: " + originalLength + " ds out: " + resampledLength
                            + " us in: " + receiveLength + " us out: " + sendLength);

                return false;
            }


            lock(_lockConv)
            {
                _outputBuffer.ExtractFirst(data);
            }

            return true;
        }

        /// <summary>
        /// フレームを取得する
        /// </summary>
        public float[] GetFrame()
        {
            lock(_lockStrage)
            {
                // Pooled arrays of another length, from before a shift change, are dropped.
                while( _frameStrageQ.Count > 0)
                {
                    float[] frame = _frameStrageQ.Dequeue();
                    if (frame.Length == ProcessShiftLength) return frame;
                }
            }

            // Allocates a new array when the pool has none of the current length.
            return new float[ProcessShiftLength];
        }

        /// <summary>
        /// フレームを返却する
        /// </summary>
        public void ReleseFrame(float[] frame)
        {
            lock (_lockStrage)
            {
                _frameStrageQ.Enqueue(frame);
            }
        }

        public async Task Stop()
        {
            // The join runs on a pool thread, so an awaiting caller is not blocked while the
            // worker finishes its current frame.
            await Task.Run(() =>
            {
                if(IsRunning)
                {
                    IsRunning = false;
                    // Wakes a worker blocked in WaitOne so it can see IsRunning false and leave
                    // its loop before Join.
                    _condition.Set();
                    _thread.Join();
                    _convQ.Clear();
                    _orgQ.Clear();
                }
            });
            
        }

        #endregion
    }
}
