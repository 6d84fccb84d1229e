/*
 * Holds the application's settings in a form XmlSerializer maps to a root element named Settings
 * with no namespace, with one child element per public property. It also turns a target framerate
 * and the last frame's duration into a wait time in milliseconds.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Peripheral_FX
{
    [Serializable()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "Settings")]
    public class XmlSettings
    {
        /// <summary>
        /// XmlSerializer needs a public getter and setter on each of these, and an element absent
        /// from the XML leaves its property at the type default.
        /// </summary>
        public bool AudioCaptureFormat { get; set; }
        public bool AudioCaptureFromInputDevice { get; set; }
        public bool AutoLoadLastProfile { get; set; }
        public bool CloseToTray { get; set; }
        public int CpuRefresh { get; set; }
        public bool EnableAudioCapture { get; set; }
        public bool EnableLivePreview { get; set; }
        public int FftSize { get; set; }
        public int GpuRefresh { get; set; }
        public string InputDevice { get; set; }
        public string LastProfile { get; set; }
        public string LastTheme { get; set; }
        public bool MinimizeToTray { get; set; }
        public string OutputDevice { get; set; }
        public int OutputFramerate { get; set; }
        public int RenderFramerate { get; set; }
        public bool StartMinimized { get; set; }

        public bool StartWithWindows { get; set; }

        public bool SwitchProfileWhenIdle { get; set; }

        public string SwitchProfileWhenIdleProfile { get; set; }

        public int SwitchProfileWhenIdleTime { get; set; }

        public bool SwitchProfileWhenLocked { get; set; }

        public string SwitchProfileWhenLockedProfile { get; set; }
        public bool UseDefaultInputDevice { get; set; }

        public bool UseDefaultOutputDevice { get; set; }

        public int WindowHeight { get; set; }
        public int WindowWidth { get; set; }

        /// <summary>
        /// The budget is 1000 / TargetFramerate milliseconds minus the time already spent, and the
        /// cast truncates toward zero. At 60 fps, a 5 ms frame gives 16.67 - 5 = 11.67, so 11. A 30
        /// ms frame gives -13.33, so -13, which means a negative value when behind.
        /// </summary>
        public int CalculateFrameTime(double LastFrameTime, double TargetFramerate)
        {
            return (int)(1000 / TargetFramerate - LastFrameTime);
        }
    }





}
