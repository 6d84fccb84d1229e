/*
 * Captures audio from one WASAPI endpoint and turns it into FFT spectrum frames that callers pull
 * one at a time. LoadDevices fills the main window's device lists. Start picks a device from them
 * by friendly name, opening a capture device directly or an output device in loopback, and starts
 * a thread that runs CaptureLoop to hook the capture events and begin recording. GetFrame raises
 * RequestCalculateFft, and the next DataAvailable batch is then fed into a SampleAggregator whose
 * completed FFTs are copied into ResultBuffer. So GetFrame hands back the result of earlier
 * requests, not the one it just made.
 */
using NAudio.CoreAudioApi;
using NAudio.Dsp;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Peripheral_FX.Engine
{
    public class Audio
    {
        /// <summary>
        /// Null until Start creates a capture, and null again once Stop disposes it; SampleRate and
        /// IsReady test it before touching WaveFormat.
        /// </summary>
        private WasapiCapture WasapiCapture;
        /// <summary>
        /// Runs CaptureLoop, which returns as soon as recording has started or failed, so this
        /// thread does not stay alive for the length of the capture.
        /// </summary>
        private Thread CaptureThread { get; set; }

        /// <summary>
        /// Created by CaptureLoop with the configured FFT size; the DataAvailable handler feeds it,
        /// and its FftCalculated handler fills ResultBuffer.
        /// </summary>
        private SampleAggregator Samples { get; set; }
        /// <summary>
        /// Null until the first FFT completes; each completed FFT replaces it with a new array, so
        /// an array already returned by GetFrame keeps its values.
        /// </summary>
        private Complex[] ResultBuffer { get; set; }
        /// <summary>
        /// Set by GetFrame and cleared by the DataAvailable handler after it has fed one batch, so
        /// samples reach the aggregator only while frames are being requested.
        /// </summary>
        private bool RequestCalculateFft;

        /// <summary>
        /// Returns 0 with a logged warning when there is no capture or its format is not known yet.
        /// </summary>
        public int SampleRate
        {
            get
            {
                if (WasapiCapture == null)
                {
                    Logger.WriteLine(LoggingLevel.Warning, "WasapiCapture returned null");
                    return 0;
                }

                if (WasapiCapture.WaveFormat == null)
                {
                    Logger.WriteLine(LoggingLevel.Warning, "WasapiCapture.WaveFormat returned null");
                    return 0;
                }

                return WasapiCapture.WaveFormat.SampleRate;
            }
        }

        /// <summary>
        /// True when a capture with a known format exists; unlike SampleRate, it logs nothing.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (WasapiCapture == null || WasapiCapture.WaveFormat == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Does no setup; LoadDevices and Start do the work.
        /// </summary>
        public Audio()
        {

        }

        /// <summary>
        /// Returns without capturing when there is no main window, capture is disabled, no device
        /// name is set, or the name matches no listed device; only the last two are logged as
        /// errors. The device lists come from LoadDevices, so that must have run first.
        /// </summary>
        public void Start()
        {
            if (Properties.AppMainWindow == null)
            {
                return;
            }

            if (Properties.Settings.EnableAudioCapture == false)
            {
                return;
            }

            Logger.WriteLine(LoggingLevel.Info, "Starting audio capture");

            MMDevice device;
            if (Properties.Settings.AudioCaptureFromInputDevice)
            {
                if (Properties.Settings.InputDevice == null || Properties.Settings.InputDevice == "")
                {
                    Logger.WriteLine(LoggingLevel.Error, "No input device is selected");
                    return;
                }

                // Matches the stored name exactly; when two devices share a name, the first in the
                // list wins.
                device = Properties.AppMainWindow.InputDevices.FirstOrDefault(x => x.FriendlyName == Properties.Settings.InputDevice);
                if (device == null)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Failed to find input device");
                    return;
                }

                WasapiCapture = new WasapiCapture(device);
            }
            else
            {
                if (Properties.Settings.OutputDevice == null || Properties.Settings.OutputDevice == "")
                {
                    Logger.WriteLine(LoggingLevel.Error, "No output device is selected");
                    return;
                }

                device = Properties.AppMainWindow.OutputDevices.FirstOrDefault(x => x.FriendlyName == Properties.Settings.OutputDevice);
                if (device == null)
                {
                    Logger.WriteLine(LoggingLevel.Error, "Failed to find output device");
                    return;
                }

                // Loopback capture records what the output device is playing rather than what an
                // input device hears.
                WasapiCapture = new WasapiLoopbackCapture(device);
            }

            // CaptureLoop reads WasapiCapture and the settings, so both must be in place before
            // the thread starts.
            CaptureThread = new Thread(() => CaptureLoop());
            CaptureThread.Start();

            // Summary shown in the main window; the null-conditional reads print blanks when the
            // format is unknown.
            StringBuilder formattedText = new StringBuilder();
            formattedText.AppendLine("Audio Device: " + device?.FriendlyName);
            formattedText.AppendLine("Type: " + (Properties.Settings.AudioCaptureFromInputDevice ? "Input" : "Output"));
            formattedText.AppendLine(string.Format("Bits per Sample: {0}", WasapiCapture.WaveFormat?.BitsPerSample));
            formattedText.AppendLine(string.Format("Block Alignment: {0}", WasapiCapture.WaveFormat?.BlockAlign));
            formattedText.AppendLine(string.Format("Channels: {0}", WasapiCapture.WaveFormat?.Channels));
            formattedText.AppendLine(string.Format("Encoding: {0}", WasapiCapture.WaveFormat?.Encoding));
            formattedText.AppendLine(string.Format("Sample Rate: {0}", WasapiCapture.WaveFormat?.SampleRate));

            Properties.AppMainWindow.SAudioDetails.Text = formattedText.ToString();
        }

        /// <summary>
        /// This function blocks, and may take up to 10 seconds to return.
        /// This *shouldn't* lead to lockups, but it may do so.
        /// </summary>
        public void Stop()
        {
            if (WasapiCapture == null)
            {
                Logger.WriteLine(LoggingLevel.Info, "Could not stop audio capture as one does not exist.");
                return;
            }

            Logger.WriteLine(LoggingLevel.Info, "Stopping audio capture");
            // Counts polling passes; each pass sleeps one second and ten passes are allowed, which
            // bounds the wait at about ten seconds.
            int index = 0;
            while (WasapiCapture != null)
            {
                try
                {
                    // The first pass normally requests the stop, and a later pass disposes the
                    // capture once its state reads Stopped. A capture that stops within a second
                    // is disposed on pass two, after about two seconds. If it never reports
                    // Stopped, the loop ends after ten passes with the capture still held and not
                    // disposed.
                    if (WasapiCapture.CaptureState == CaptureState.Stopped)
                    {
                        Logger.WriteLine(LoggingLevel.Info, "Disposing of audio capture.");
                        WasapiCapture.Dispose();
                        WasapiCapture = null;
                    }
                    else
                    {
                        WasapiCapture.StopRecording();
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged with its pass number, and the loop tries again on the
                    // next pass.
                    Logger.WriteLine(LoggingLevel.Error, string.Format(" - [{0}] Failed to dispose of audio capture: {1} ", index, e.Message));
                    Console.WriteLine(string.Format("IT'S BROKEN {0}", index));
                }

                // Runs even after disposal, so a Stop that finds a capture waits at least one
                // second.
                Thread.Sleep(1000);
                index++;

                if (index >= 10)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the main window's output and input lists with the active render and capture
        /// endpoints, each paired with a names list in the same order. Unless told to skip, it then
        /// re-runs the input-device checkbox handler on the UI thread; Dispatcher.Invoke waits for
        /// that handler to finish.
        /// </summary>
        public void LoadDevices(bool SkipSettingsApplication = false)
        {
            Logger.WriteLine(LoggingLevel.Info, "Loading audio devices");
            MMDeviceEnumerator Enumerator = new MMDeviceEnumerator();
            Properties.AppMainWindow.OutputDevices = new System.Collections.ObjectModel.ObservableCollection<MMDevice>(Enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).ToList());
            Properties.AppMainWindow.OutputDeviceNames = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (var device in Properties.AppMainWindow.OutputDevices)
            {
                Properties.AppMainWindow.OutputDeviceNames.Add(device.FriendlyName);
            }

            Properties.AppMainWindow.InputDevices = new System.Collections.ObjectModel.ObservableCollection<MMDevice>(Enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToList());
            Properties.AppMainWindow.InputDeviceNames = new System.Collections.ObjectModel.ObservableCollection<string>();
            foreach (var device in Properties.AppMainWindow.InputDevices)
            {
                Properties.AppMainWindow.InputDeviceNames.Add(device.FriendlyName);
            }

            if (!SkipSettingsApplication)
            {
                Properties.AppMainWindow.Dispatcher.Invoke(() => { Properties.AppMainWindow.SUseAudioInputDevice_CheckChanged(null, null); });
            }
        }

        /// <summary>
        /// Returns the default endpoint for the console role in the given direction, or null after
        /// logging when none can be found.
        /// </summary>
        public MMDevice GetDefaultDevice(DataFlow direction)
        {
            try
            {
                return new MMDeviceEnumerator().GetDefaultAudioEndpoint(direction, Role.Console);
            }
            catch (Exception e)
            {
                Logger.WriteLine(LoggingLevel.Error, string.Format("Failed to find default audio device for {0}, {1}", direction, Role.Console));
                Logger.WriteLine(LoggingLevel.Error, e.Message);
                return null;
            }
        }

        private void CaptureLoop()
        {
            Logger.WriteLine(LoggingLevel.Debug, "Audio Capture Details");
            Logger.WriteLine(LoggingLevel.Debug, " -> Audio Device: " + (Properties.Settings.AudioCaptureFromInputDevice ? Properties.Settings.InputDevice : Properties.Settings.OutputDevice));
            Logger.WriteLine(LoggingLevel.Debug, " -> Type: " + (Properties.Settings.AudioCaptureFromInputDevice ? "Input" : "Output"));
            Logger.WriteLine(LoggingLevel.Debug, string.Format(" -> Bits per Sample: {0}", WasapiCapture.WaveFormat?.BitsPerSample));
            Logger.WriteLine(LoggingLevel.Debug, string.Format(" -> Block Alignment: {0}", WasapiCapture.WaveFormat?.BlockAlign));
            Logger.WriteLine(LoggingLevel.Debug, string.Format(" -> Channels: {0}", WasapiCapture.WaveFormat?.Channels));
            Logger.WriteLine(LoggingLevel.Debug, string.Format(" -> Encoding: {0}", WasapiCapture.WaveFormat?.Encoding));
            Logger.WriteLine(LoggingLevel.Debug, string.Format(" -> Sample Rate: {0}", WasapiCapture.WaveFormat?.SampleRate));

            // A power of two has a single bit set, so ANDing it with one less gives zero. 1024 &
            // 1023 is 0 and passes, while 1000 & 999 is 992 and is rejected. On rejection no
            // handlers are hooked and recording never starts.
            if ((Properties.Settings.FftSize & (Properties.Settings.FftSize - 1)) != 0)
            {
                Logger.WriteLine(LoggingLevel.Error, "FFT Length is not a power of two.");
                return;
            }

            Samples = new SampleAggregator(Properties.Settings.FftSize);
            // The aggregator keeps overwriting its buffer as samples arrive, so the result is
            // copied out before a later Add can change it.
            Samples.FftCalculated += (object sender, SampleAggregator.FftEventArgs e) => 
            {
                // Copy our results into the result buffer.
                ResultBuffer = new Complex[e.Result.Length];
                e.Result.CopyTo(ResultBuffer, 0);
            };

            WasapiCapture.DataAvailable += (object sender, WaveInEventArgs e) =>
            {
                // Batches that arrive while no frame has been requested are dropped entirely.
                if (!RequestCalculateFft)
                {
                    return;
                }

                // Convert raw bytes to float samples, one frame of BlockAlign bytes at a time. A mono
                // frame gives its one sample as both channels.
                int bytesPerSample = WasapiCapture.WaveFormat.BitsPerSample / 8;
                // For stereo, the right sample follows the left within a frame. Mono reads the
                // same bytes twice, and only the first two channels of a wider frame are used.
                int rightOffset = WasapiCapture.WaveFormat.Channels > 1 ? bytesPerSample : 0;
                // Only whole frames are read. With 16-bit stereo, BlockAlign is 4, so a 10-byte
                // batch gives frames at 0 and 4 and the last 2 bytes are dropped.
                for (int i = 0; i + WasapiCapture.WaveFormat.BlockAlign <= e.BytesRecorded; i += WasapiCapture.WaveFormat.BlockAlign)
                {
                    Samples.Add(ReadSample(e.Buffer, i, bytesPerSample), ReadSample(e.Buffer, i + rightOffset, bytesPerSample));
                }
                // One batch is consumed per request, so an FFT may need several requests. With an
                // FFT size of 1024 and 480 frames per batch, the third batch completes the first
                // FFT and leaves 416 samples toward the next.
                RequestCalculateFft = false;
            };

            try
            {
                // A failure to start is logged and ends the thread; nothing here retries it.
                WasapiCapture.StartRecording();
            }
            catch (Exception e)
            {
                Logger.WriteLine(LoggingLevel.Error, "Error initiating audio capture: " + e.Message);
                return;
            }

            Logger.WriteLine(LoggingLevel.Info, "Started audio capture");
        }

        /// <summary>
        /// 16-bit samples are PCM, scaled to -1..1; 32-bit samples are IEEE floats, as WASAPI's
        /// shared mix format gives them.
        /// </summary>
        private static float ReadSample(byte[] buffer, int offset, int bytesPerSample)
        {
            // The 16-bit value 16384 becomes 0.5 and -32768 becomes exactly -1; any width other
            // than two bytes is read as a four-byte float.
            return bytesPerSample == 2 ? BitConverter.ToInt16(buffer, offset) / 32768f : BitConverter.ToSingle(buffer, offset);
        }

        /// <summary>
        /// Returns whatever FFT has completed so far: null before the first one, and the same array
        /// until another FFT replaces it. The flag it sets only affects frames returned by later
        /// calls.
        /// </summary>
        public Complex[] GetFrame()
        {
            RequestCalculateFft = true;
            return ResultBuffer;
        }

        /// <summary>
        /// Collects mono samples into a fixed-length buffer, windowing each one. When the buffer is
        /// full, it transforms it in place and raises FftCalculated with that same buffer.
        /// </summary>
        public class SampleAggregator
        {
            // FFT
            public event EventHandler<FftEventArgs> FftCalculated;
            /// <summary>
            /// Also exposed as FftArgs.Result, so handlers see this exact array, which later Add
            /// calls overwrite.
            /// </summary>
            public Complex[] FftBuffer;
            public FftEventArgs FftArgs;
            int FftPosition;
            int FftLength;
            /// <summary>
            /// Base-2 exponent of the length, in the form the FFT routine takes it; for example, 10
            /// for a length of 1024.
            /// </summary>
            int M;

            public SampleAggregator(int fftLength)
            {
                FftLength = fftLength;
                M = (int)Math.Log(FftLength, 2);
                FftBuffer = new Complex[FftLength];
                FftArgs = new FftEventArgs(FftBuffer);
            }

            /// <summary>
            /// The two channels are averaged: left 0.4 and right 0.2 give 0.3.
            /// </summary>
            public void Add(float left, float right)
            {
                var monoSample = 0.5f * (left + right);

                // With no subscriber, the sample is discarded and the position does not move.
                if (FftCalculated != null)
                {
                    // The Hann weight depends on the position in the buffer, near zero at both
                    // ends and near one in the middle, which tapers the block's edges before the
                    // transform. The imaginary part is zeroed because the input is real.
                    FftBuffer[FftPosition].X = (float)(monoSample * FastFourierTransform.HannWindow(FftPosition, FftBuffer.Length));
                    FftBuffer[FftPosition].Y = 0f;
                    FftPosition++;

                    if (FftPosition >= FftBuffer.Length)
                    {
                        // The position is reset before the transform, so the next sample starts a
                        // fresh block.
                        FftPosition = 0;

                        // We only need to calculate the forward fft (t->wt) since our input is real (audio samples).
                        FastFourierTransform.FFT(true, M, FftBuffer);
                        // Raised synchronously on the thread that called Add, which here is the
                        // capture's DataAvailable callback.
                        FftCalculated(this, FftArgs);
                    }
                }
            }

            /// <summary>
            /// Holds a reference to the aggregator's buffer, not a copy.
            /// </summary>
            public class FftEventArgs : EventArgs
            {
                public Complex[] Result { get; set; }

                public FftEventArgs(Complex[] result)
                {
                    this.Result = result;
                }
            }
        }
    }
}
