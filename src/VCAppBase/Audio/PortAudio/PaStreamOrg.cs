/*
 * Wraps a PortAudio stream without Unity, alongside static device discovery that all instances
 * share. The first instance, or the first read of InDevices or OutDevices, initializes PortAudio
 * and fills the device lists. A static counter of live instances lets the last disposed one
 * terminate PortAudio and reset that state. Each instance keeps its own input and output
 * PaStreamParameters and re-runs the support check in CheckParam when a device, channel count,
 * format or rate is set. It opens through PaWrapper.OpenStreamOrg, using a buffer length derived
 * from ShiftLength in milliseconds.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
	public class PaStreamOrg:IDisposable
	{
		private static bool _sInitialized = false;
		/// <summary>
		/// Number of constructed instances not yet disposed; when this reaches zero in Dispose,
		/// PortAudio is terminated.
		/// </summary>
		private static int _sCount = 0;
		private static List<PaDevice> _inDevices  = new List<PaDevice> ();
		public static List<PaDevice> InDevices { get { Initialize (); return _inDevices; } }
		public static List<string> InDeviceNames { get { return InDevices.Select (x => x.Name).ToList(); } }
		private static List<PaDevice> _outDevices = new List<PaDevice> ();
		public static List<PaDevice> OutDevices { get { Initialize (); return _outDevices; } }
		
		/// <summary>
		/// Does nothing once initialized. If Pa_Initialize fails, the flag stays false, the lists
		/// stay empty and the next call tries again.
		/// </summary>
		public static void Initialize()
		{
			if (_sInitialized) { return; }
			
			if (PaWrapper.Pa_Initialize () == PaError.NoError) {
				_sInitialized = true;
				updateDeviceList ();
			}
		}

		/// <summary>
		/// Rebuilds both lists from scratch. The loop index becomes the device id, and a device
		/// with both input and output channels is added to both lists as two separate PaDevice
		/// objects.
		/// </summary>
		private static void updateDeviceList()
		{
			if (!_sInitialized) { return; }
			
			_inDevices.Clear ();
			_outDevices.Clear ();
			int deviceCount = PaWrapper.Pa_GetDeviceCount ();
			if (deviceCount <= 0) { return; }
			
			for (int i = 0; i < deviceCount; i++) {
				PaDeviceInfo info = PaWrapper.GetDeviceInfo (i);
				if (info.maxInputChannels > 0) {
					PaDevice dev = new PaDevice(i,info);
					_inDevices.Add (dev);
				}
				if (info.maxOutputChannels > 0) {
					PaDevice dev = new PaDevice(i,info);
					_outDevices.Add (dev);
				}
			}
		}

		public delegate void ToggleDelegate(bool res);
		private IntPtr _stream = IntPtr.Zero;
		
		
		private PaWrapper.PaStreamCallbackDelegate _streamCallback;
		public PaWrapper.PaStreamCallbackDelegate StreamCallback {
			set { 
				_streamCallback = value; 
				if(_streamCallbackHandle.IsAllocated) { _streamCallbackHandle.Free (); }
				_streamCallbackHandle = GCHandle.Alloc (StreamCallback);
			}
			get { return _streamCallback; }
		}
		private GCHandle _streamCallbackHandle;

		private PaWrapper.PaStreamFinishedCallbackDelegate _finishedCallback;
		public PaWrapper.PaStreamFinishedCallbackDelegate FinishedCallback {
			set { 
				_finishedCallback = value;
				if(_finishedCallbackHandle.IsAllocated) { _finishedCallbackHandle.Free (); }
				_finishedCallbackHandle = GCHandle.Alloc (FinishedCallback);
			}
			get { return _finishedCallback; }
		}
		private GCHandle _finishedCallbackHandle;

		public bool IsSupported;

		public PaSampleFormat SampleFormat
		{
			set
			{
				// The change test reads only the input format, but both structs take the new
				// value.
				if (_inParam.sampleFormat != value)
				{
					_inParam.sampleFormat = value;
					_outParam.sampleFormat = value;
					CheckParam();
				}
			}
		}
		
		public int InputChannelCount
		{
			get
			{
				return _inParam.channelCount;
			}
			set
			{
				if (_inParam.channelCount != value)
				{
					_inParam.channelCount = value;
					CheckParam();
				}
			}
		}
		
		public int OutputChannelCount
		{
			set
			{
				if (_outParam.channelCount != value)
				{
					_outParam.channelCount = value;
					CheckParam();
				}
			}
		}

		private double _sampleRate = 44100.0;
		public double SampleRate
		{
			get { return _sampleRate; }
			set
			{
				_sampleRate = value;
				CheckParam();
			}
		}

		/// <summary>
		/// Frames per buffer passed to OpenStreamOrg. The constructor overwrites the starting value
		/// of 1024 through ShiftLength.
		/// </summary>
		private uint _framePerBuffer = 1024;
		/// <summary>
		/// Counts samples across input channels; for example, 220 frames and 2 channels give 440.
		/// </summary>
		public long BufferSize { get { return _framePerBuffer*InputChannelCount; } }
		private uint _shiftLength = 5;
		/// <summary>
		/// ShiftLength is in milliseconds. Frames are floor(SampleRate × ms / 1000), so 5 ms at
		/// 44100 Hz gives 220.5, kept as 220. Setting SampleRate later does not recompute the
		/// frames until ShiftLength is set again.
		/// </summary>
		public uint ShiftLength {
			get{ return _shiftLength; }
			set {
				_shiftLength = value;
				double hzShiftLength = SampleRate * _shiftLength / 1000d;
				_framePerBuffer = (uint) Math.Floor ( hzShiftLength);
			}
		}
		
		/// <summary>
		/// Only the id and latency change here; channel count and format come from their own
		/// setters.
		/// </summary>
		public void SetInDevice (PaDevice device)
		{
			_inParam.device = device.Id;
			_inParam.suggestedLatency = device.LowInLatency;
			CheckParam ();
		}
		
		public void SetOutDevice (PaDevice device)
		{
			_outParam.device = device.Id;
			_outParam.suggestedLatency = device.LowOutLatency;
			CheckParam ();
		}
		
		private PaStreamParameters _inParam;
		private PaStreamParameters _outParam;
		
		/// <summary>
		/// Each constructor call increments the shared count, even when PortAudio failed to
		/// initialize.
		/// </summary>
		public PaStreamOrg()
		{
			Initialize ();
			_sCount++;
			_inParam = new PaStreamParameters ();
			_outParam = new PaStreamParameters ();
			ShiftLength = 5;
		}

		private bool _isDisposed;
		~PaStreamOrg()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// When the last counted instance is disposed, PortAudio is terminated and the flag
		/// cleared, so a later instance or device-list read initializes it again. A failed
		/// terminate is only written to the console.
		/// </summary>
		private void Dispose(Boolean disposing)
		{
			if (_isDisposed) return;
			if (disposing)
			{
				// An open stream is closed before its callback handles are freed.
				Close();
				freeCallback();
				_sCount--;
				if (_sCount <= 0) {
					PaError res = PaWrapper.Pa_Terminate ();
					if (res != PaError.NoError) { Console.WriteLine (res); }
					_sInitialized = false;
				}
			}
			_isDisposed = true;
		}

		private void freeCallback()
		{
			if (_streamCallbackHandle.IsAllocated) { _streamCallbackHandle.Free (); }
			if(_finishedCallbackHandle.IsAllocated) { _finishedCallbackHandle.Free (); }
		}

		/// <summary>
		/// Closes any previous stream, holds the new callbacks through GC handles and opens with
		/// the current parameters. The finished callback is registered only if the open succeeded.
		/// </summary>
		public PaError Open(PaWrapper.PaStreamCallbackDelegate callback,PaWrapper.PaStreamFinishedCallbackDelegate fin=null)
		{
			if (_stream != IntPtr.Zero) { Close (); }
			StreamCallback = callback;
			FinishedCallback = fin;
			PaError res = PaWrapper.OpenStreamOrg (out _stream, ref _inParam, ref _outParam, SampleRate, _framePerBuffer, PaStreamFlags.NoFlag, StreamCallback, IntPtr.Zero);
			if (res != PaError.NoError) { return res; }

			res = PaWrapper.Pa_SetStreamFinishedCallback (_stream, _finishedCallback);
			
			return res;
		}
		
		public PaError Start()
		{
			return PaWrapper.Pa_StartStream (_stream);
		}
		
		public void Stop()
		{
			if (_stream == IntPtr.Zero) { return; }
			if (PaWrapper.Pa_IsStreamActive(_stream) == PaError.StreamIsActive) {
				PaWrapper.Pa_StopStream (_stream);
			}
		}
		
		public void Close()
		{
			if (_stream == IntPtr.Zero) { return; }
			Stop ();
			PaWrapper.Pa_CloseStream (_stream);
			_stream = IntPtr.Zero;
			freeCallback ();
		}
		
		/// <summary>
		/// Zero input channels selects the output-only check, and zero output channels the
		/// input-only one; if both are zero, the output-only check runs. The result is only stored
		/// in IsSupported.
		/// </summary>
		public void CheckParam()
		{
			PaError paError;
			if(_inParam.channelCount==0) { 
				paError = PaWrapper.Pa_IsFormatSupportedOut(IntPtr.Zero,ref _outParam, SampleRate);
			}else if(_outParam.channelCount==0) { 
				paError = PaWrapper.Pa_IsFormatSupportedIn(ref _inParam, IntPtr.Zero,SampleRate);
			}
			else { 
				paError = PaWrapper.Pa_IsFormatSupported (ref _inParam, ref _outParam, SampleRate);
			}
			IsSupported = paError == PaError.NoError;
		}
	}

}
