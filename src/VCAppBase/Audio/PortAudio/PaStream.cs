/*
 * Wraps one PortAudio stream as a Unity component: callers choose input and output devices,
 * channel count, sample rate and sample format, then open, play, stop and close the native stream.
 * Most setters can run CheckParam. CheckParam first rebuilds the two PaStreamParameters structs
 * through setDevice, then asks PortAudio whether that combination is supported and stores the
 * answer in IsSupported. OpenBoth and OpenOutput rebuild the same structs and pass them to
 * PaWrapper.OpenStream, together with callbacks kept alive by GC handles. Callback handles are
 * released on Close, but the WASAPI info blocks are released only on disposal.
 */
using System;
using System.Runtime.InteropServices;
using Fentevia.VCAppBase.Log;
using UnityEngine;
using Logger = Fentevia.VCAppBase.Log.Logger;
using LogType = Fentevia.VCAppBase.Log.LogType;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
	/// <summary>
	/// The negative execution order makes Unity run this component's Start before components left
	/// at the default order of zero, so its defaults are in place before other scripts use it.
	/// </summary>
	[DefaultExecutionOrder(-900)]
	public class PaStream : MonoBehaviour, IDisposable
	{
		/// <summary>
		/// Chooses which support check CheckParam runs. Both, like any other value, falls through
		/// to the combined input-and-output check.
		/// </summary>
		public enum OpenMode
		{
			Input = 0,
			Output = 1,
			Both = 2,
		}

		[SerializeField]
		private PaSampleFormat _format = PaSampleFormat.Int16;
		/// <summary>
		/// Frames-per-buffer value passed to OpenStream. SetChannelNum and SetShiftLength keep it
		/// equal to ShiftLength times ChannelNum, so 1024 frames and 2 channels give 2048. It stays
		/// 0 until a channel count is set.
		/// </summary>
		private uint _bufferSize;

		public uint ShiftLength { get; private set; } = 1024u;
		private IntPtr _stream = IntPtr.Zero;
		private PaStreamParameters _inParam;
		private PaStreamParameters _outParam;
		public float SampleRate { get; private set; } = 44100.0f;
		public PaSampleFormat SampleFormat {
			get { return _format; }
			set {
				_format = value;
				CheckParam ();
			}
		}
		public uint ChannelNum { get; private set; }

		/// <summary>
		/// Passing false skips CheckParam, so several settings can be changed before a single
		/// check. Input and output both use this one channel count.
		/// </summary>
		public void SetChannelNum(uint num,bool doCheck=true)
		{
			ChannelNum = num;
			_bufferSize = ShiftLength * ChannelNum;
			if (doCheck) { CheckParam (); }
		}
		public void SetSampleRate(float sampleRate, bool doCheck = true)
		{
			this.SampleRate = sampleRate;
			if(doCheck){ CheckParam(); }
		}

		public PaDevice InputDevice { get; private set; }
		/// <summary>
		/// Null clears the device, and setDevice then writes -1 into the input parameters. The log
		/// line is written only for a non-null device.
		/// </summary>
		public void SetInputDevice (PaDevice input,bool doCheck=true)
		{
			InputDevice = input;
			if(doCheck) { CheckParam (); }
			if (input != null) { Logger.Push ("Set input device:" + InputDevice.Name); }
		}
		public PaDevice OutputDevice { get; private set; }
		public void SetOutputDevice (PaDevice output,bool doCheck=true)
		{
			OutputDevice = output;
			if(doCheck) { CheckParam (); }
			if (output != null) { Logger.Push ("Set output device:" + OutputDevice.Name); }
		}
		private PaWrapper.PaStreamCallbackDelegate _streamCallback;
		/// <summary>
		/// The GCHandle keeps the delegate reachable for the garbage collector while native code
		/// holds its function pointer. The old handle is freed before a new one is taken, so at
		/// most one stays allocated.
		/// </summary>
		public PaWrapper.PaStreamCallbackDelegate StreamCallback {
			get { return _streamCallback; }
			set {
				_streamCallback = value;
				if (_streamCallbackHandle.IsAllocated) { _streamCallbackHandle.Free (); }
				_streamCallbackHandle = GCHandle.Alloc (StreamCallback);
			}
		}
		private GCHandle _streamCallbackHandle;
		private PaWrapper.PaStreamFinishedCallbackDelegate _finishedCallback;
		public PaWrapper.PaStreamFinishedCallbackDelegate FinishedCallback {
			get { return _finishedCallback; }
			set {
				_finishedCallback = value;
				if (_finishedCallbackHandle.IsAllocated) { _finishedCallbackHandle.Free (); }
				_finishedCallbackHandle = GCHandle.Alloc (FinishedCallback);
			}
		}
		private GCHandle _finishedCallbackHandle;
		/// <summary>
		/// Unmanaged PaWasapiStreamInfo blocks that setDevice builds once and freePtr releases on
		/// disposal.
		/// </summary>
		private IntPtr _inWasapiPtr = IntPtr.Zero;
		private IntPtr _outWasapiPtr = IntPtr.Zero;
		/// <summary>
		/// Result of the last CheckParam call.
		/// </summary>
		public bool IsSupported;
		[SerializeField]
		private OpenMode _openMode;
		private bool _isDisposed;

		/// <summary>
		/// Resets buffer sizing to 1024 frames and clears both devices without running CheckParam.
		/// ChannelNum keeps its current value, so _bufferSize becomes 1024 times it.
		/// </summary>
		private void Start()
		{
			SetShiftLength(1024u);
			SetInputDevice(null, false);
			SetOutputDevice(null, false);
		}

		/// <summary>
		/// Unity calls this when the component or its object is destroyed, so the native stream and
		/// memory are released with it.
		/// </summary>
		private void OnDestroy()
		{
			Dispose(true);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(Boolean disposing)
		{
			// OnDestroy and Dispose can both reach this method. The flag stops the handles and
			// native blocks from being freed twice. An open stream is closed before they go.
			if (_isDisposed) return;
			if (disposing)
			{
				Close();
				freeCallback();
				freePtr();
			}
			_isDisposed = true;
		}

		/// <summary>
		/// The IsAllocated checks make repeat calls harmless, which matters because Close and
		/// Dispose both reach this method.
		/// </summary>
		private void freeCallback()
		{
			if (_streamCallbackHandle.IsAllocated) { _streamCallbackHandle.Free (); }
			if(_finishedCallbackHandle.IsAllocated) { _finishedCallbackHandle.Free (); }
		}

		/// <summary>
		/// Any open stream is closed first. Both devices must be set: if either is null, the method
		/// returns InvalidDevice without opening, although the new callbacks are already held.
		/// After a successful open, the finished callback is registered on the new stream and the
		/// result of that registration is returned.
		/// </summary>
		public PaError OpenBoth(PaWrapper.PaStreamCallbackDelegate callback, PaWrapper.PaStreamFinishedCallbackDelegate fin = null)
		{
			if (_stream != IntPtr.Zero) { Close (); }
			StreamCallback = callback;
			FinishedCallback = fin;

			// Refreshes both parameter structs from the current devices, channel count and format
			// before they are logged and passed to native code.
			setDevice ();

			if (InputDevice != null) {
				Debug.Log ("In: " + InputDevice.Name + ", " + InputDevice.Id);
				Debug.Log (_inParam.device + ", " + _inParam.channelCount + "," + _inParam.sampleFormat);
			} else {
				Logger.Push ("Input device is not set.", LogType.WARNING);
				return PaError.InvalidDevice;
			}
			if (OutputDevice != null) {
				Debug.Log ("Out: " + OutputDevice.Name + ", " + OutputDevice.Id);
				Debug.Log (_outParam.device + ", " + _outParam.channelCount + "," + _outParam.sampleFormat);
			} else {
				Logger.Push ("Output device is not set.", LogType.WARNING);
				return PaError.InvalidDevice;
			}
			
			PaError res = PaWrapper.OpenStream (out _stream, ref _inParam, ref _outParam, SampleRate, _bufferSize, PaStreamFlags.NoFlag, StreamCallback, IntPtr.Zero);
			if (res != PaError.NoError) { return res; }

			res = PaWrapper.Pa_SetStreamFinishedCallback (_stream, _finishedCallback);
			
			return res;
		}
		
		/// <summary>
		/// Opens a playback-only stream. The input parameters get device -1 after setDevice runs,
		/// so any input device set earlier is ignored for this stream. A null OutputDevice only
		/// skips the logging; the open is still attempted.
		/// </summary>
		public PaError OpenOutput(PaWrapper.PaStreamCallbackDelegate callback, PaWrapper.PaStreamFinishedCallbackDelegate fin = null)
		{
			if (_stream != IntPtr.Zero) { Close (); }
			StreamCallback = callback;
			FinishedCallback = fin;
			
			setDevice ();

			if (OutputDevice != null) {
				Debug.Log ("Out: " + OutputDevice.Name + ", " + OutputDevice.Id);
				Debug.Log (_outParam.device + ", " + _outParam.channelCount + "," + _outParam.sampleFormat);
			}

			_inParam.device = -1;

			PaError res = PaWrapper.OpenStream (out _stream, ref _inParam, ref _outParam, SampleRate, _bufferSize, PaStreamFlags.NoFlag, StreamCallback, IntPtr.Zero);
			if (res != PaError.NoError) { return res; }
			
			res = PaWrapper.Pa_SetStreamFinishedCallback (_stream, _finishedCallback);
			
			return res;
		}

		
		/// <summary>
		/// Starts whatever stream handle is held and does not check first that one is open.
		/// </summary>
		public PaError Play()
		{
			return PaWrapper.Pa_StartStream (_stream);
		}
		
		/// <summary>
		/// Stops only when PortAudio reports the stream active, so a call on a stopped or absent
		/// stream does nothing.
		/// </summary>
		public void Stop()
		{
			if (_stream == IntPtr.Zero) { return; }
			if (PaWrapper.Pa_IsStreamActive(_stream) == PaError.StreamIsActive) {
				PaWrapper.Pa_StopStream (_stream);
			}
		}
		
		/// <summary>
		/// Stops, closes and forgets the native stream, then frees the callback handles. Each open
		/// assigns the callbacks again.
		/// </summary>
		public void Close()
		{
			if (_stream == IntPtr.Zero) { return; }
			Stop ();
			PaWrapper.Pa_CloseStream (_stream);
			_stream = IntPtr.Zero;
			freeCallback ();
		}
		
		/// <summary>
		/// For an ASIO or WASAPI device, the sample rate is replaced by that device's default rate:
		/// it goes to AudioManagerBase.SetSampleRate and is read back from
		/// AudioManagerBase.SampleRate. When both devices qualify, the output device is handled
		/// last and its rate wins. The format check then follows _openMode, and its result is
		/// stored in IsSupported and logged as a warning when unsupported.
		/// </summary>
		public bool CheckParam()
		{
			// setDevice runs first so the device checks and the support query see the current
			// settings.
			setDevice ();
			if (InputDevice != null) { 
				if (InputDevice.ApiInfo.type == PaHostApiTypeId.paASIO ||
					InputDevice.ApiInfo.type == PaHostApiTypeId.paWASAPI) {
					AudioManagerBase.SetSampleRate ((int)InputDevice.DefaultSampleRate);
					SampleRate = AudioManagerBase.SampleRate;
				}
			}
			if (OutputDevice != null) { 
				if (OutputDevice.ApiInfo.type == PaHostApiTypeId.paASIO ||
					OutputDevice.ApiInfo.type == PaHostApiTypeId.paWASAPI) {
					AudioManagerBase.SetSampleRate ((int)OutputDevice.DefaultSampleRate);
					SampleRate = AudioManagerBase.SampleRate;
				}
			}

			PaError paError = PaError.InvalidDevice;
			switch (_openMode) {
				case OpenMode.Input:
					paError = PaWrapper.Pa_IsFormatSupportedIn (ref _inParam, IntPtr.Zero, SampleRate);
					break;
				case OpenMode.Output:
					paError = PaWrapper.Pa_IsFormatSupportedOut (IntPtr.Zero, ref _outParam, SampleRate);
					break;
				default:
					paError = PaWrapper.Pa_IsFormatSupported (ref _inParam, ref _outParam, SampleRate);
					break;
			}

			IsSupported = paError == PaError.NoError;
			if (!IsSupported) { Logger.Push ("Check parameter : " + paError,LogType.WARNING); }
			return IsSupported;
		}

		/// <summary>
		/// Unlike the other setters, this runs no check and only recomputes _bufferSize; for
		/// example, 512 frames with 2 channels gives 1024.
		/// </summary>
		public void SetShiftLength(uint length)
		{
			ShiftLength = length;
			_bufferSize = ShiftLength * ChannelNum;
		}

		/// <summary>
		/// FreeCoTaskMem does nothing for IntPtr.Zero, so a block that was never allocated causes
		/// no trouble here.
		/// </summary>
		private void freePtr()
		{
			Marshal.FreeCoTaskMem (_inWasapiPtr);
			Marshal.FreeCoTaskMem (_outWasapiPtr);
		}

		/// <summary>
		/// Copies device id, low latency, channel count and format into each parameter struct. For
		/// a WASAPI device, hostApiSpecificStreamInfo points at a block asking for exclusive mode
		/// and pro-audio thread priority; other host APIs get IntPtr.Zero. A null device only sets
		/// device to -1 and leaves the other fields as they were.
		/// </summary>
		private void setDevice()
		{
			if (InputDevice != null)
			{
				_inParam.device = InputDevice.Id;
				_inParam.suggestedLatency = InputDevice.LowInLatency;
				_inParam.channelCount = (int)ChannelNum;
				_inParam.sampleFormat = _format;
				
				if(InputDevice.ApiInfo.type == PaHostApiTypeId.paWASAPI)
				{
					// The block is built once and reused on later calls, so its contents never
					// change after the first WASAPI setup.
					if (_inWasapiPtr == IntPtr.Zero) {
						PaWasapiStreamInfo inInfo = new PaWasapiStreamInfo();
						inInfo.size = (uint)Marshal.SizeOf (typeof(PaWasapiStreamInfo));
						inInfo.hostApiType = PaHostApiTypeId.paWASAPI;
						inInfo.version = 1;
						inInfo.flags = PaWasapiFlags.paWinWasapiExclusive
							| PaWasapiFlags.paWinWasapiThreadPriority;
						inInfo.channelMask = 0;
						inInfo.hostProcessorInput = null;
						inInfo.hostProcessorOutput = null;
						inInfo.threadPriority = PaWasapiThreadPriority.eThreadPriorityProAudio;
						inInfo.streamCategory = PaWasapiStreamCategory.eAudioCategorySpeech;
						inInfo.streamOption = PaWasapiStreamOption.eStreamOptionNone;
						
						_inWasapiPtr = Marshal.AllocCoTaskMem (Marshal.SizeOf (typeof(PaWasapiStreamInfo)));
						Marshal.StructureToPtr (inInfo, _inWasapiPtr, true);
					}
					_inParam.hostApiSpecificStreamInfo = _inWasapiPtr;
                }
                else
                {
                    _inParam.hostApiSpecificStreamInfo = IntPtr.Zero;
                }
			} else {
				_inParam.device = -1;
			}

			
			if (OutputDevice != null)
			{
				_outParam.device = OutputDevice.Id;
				_outParam.suggestedLatency = OutputDevice.LowOutLatency;
				_outParam.channelCount = (int)ChannelNum;
				_outParam.sampleFormat = _format;
				
				if(OutputDevice.ApiInfo.type == PaHostApiTypeId.paWASAPI)
				{
					// The output block follows the same build-once rule and uses the same flags as
					// the input block.
					if (_outWasapiPtr == IntPtr.Zero) {
						PaWasapiStreamInfo outInfo = new PaWasapiStreamInfo();
						outInfo.size = (uint)Marshal.SizeOf (typeof(PaWasapiStreamInfo));
						outInfo.hostApiType = PaHostApiTypeId.paWASAPI;
						outInfo.version = 1;
						outInfo.flags = PaWasapiFlags.paWinWasapiExclusive
							| PaWasapiFlags.paWinWasapiThreadPriority;
						outInfo.channelMask = 0;
						outInfo.hostProcessorInput = null;
						outInfo.hostProcessorOutput = null;
						outInfo.threadPriority = PaWasapiThreadPriority.eThreadPriorityProAudio;
						outInfo.streamCategory = PaWasapiStreamCategory.eAudioCategorySpeech;
						outInfo.streamOption = PaWasapiStreamOption.eStreamOptionNone;

						_outWasapiPtr = Marshal.AllocCoTaskMem (Marshal.SizeOf (typeof(PaWasapiStreamInfo)));
						Marshal.StructureToPtr (outInfo, _outWasapiPtr, true);
					}
					_outParam.hostApiSpecificStreamInfo = _outWasapiPtr;
                }
                else
                {
                    _outParam.hostApiSpecificStreamInfo = IntPtr.Zero;
                }
			} else {
				_outParam.device = -1;
			}
		}
	}

}
