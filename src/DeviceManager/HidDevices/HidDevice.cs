using System;

namespace Peripheral_FX.DeviceManager.HidDevices
{
    /// <summary>
    /// A connected Corsair device: Name equals the Name of its definition file, and Handle is the
    /// open Win32 handle of the HID interface that takes its colour reports.
    /// </summary>
    public class HidDevice
    {
        public string Name { get; set; }
        public DeviceType Type { get; set; }

        /// <summary>
        /// IntPtr.Zero when the device has no open handle, so nothing is sent to it.
        /// </summary>
        public IntPtr Handle { get; set; }
    }
}
