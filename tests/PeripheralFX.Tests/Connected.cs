using System;
using System.Collections.Generic;
using System.Linq;
using Peripheral_FX;
using Peripheral_FX.DeviceManager.HidDevices;
using Peripheral_FX.DeviceManager.XmlClasses;
using Peripheral_FX.Engine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PeripheralFX.Tests
{
    /// <summary>
    /// Stands the found HID devices in for a search (no handle, so nothing is written) and loads
    /// their definitions as the program does after one.
    /// </summary>
    internal static class Connected
    {
        public static List<CorsairDevice> Devices(params (string Name, DeviceType Type)[] devices)
        {
            Properties.HidDevices.Corsair = devices.Select(d => new HidDevice() { Name = d.Name, Type = d.Type, Handle = IntPtr.Zero }).ToList();
            Properties.Devices.InitializeAllDeviceResources();
            return Properties.Devices.CorsairDevices;
        }

        public static CorsairDevice Keyboard()
        {
            return Devices(("K70 RGB", DeviceType.Keyboard)).Single();
        }
    }
}
