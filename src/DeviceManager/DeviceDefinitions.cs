using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Peripheral_FX.DeviceManager.HidDevices;
using Peripheral_FX.DeviceManager.XmlClasses;

namespace Peripheral_FX.DeviceManager
{
    /// <summary>
    /// The definitions (Devices\Corsair\*.xml) of the connected devices. CorsairDevices[i]
    /// describes HidDevices.Corsair[i]: the UI indexes both lists with one SelectedDeviceId.
    /// </summary>
    public class DeviceDefinitions
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(CorsairDevice));

        public List<CorsairDevice> CorsairDevices { get; set; } = new List<CorsairDevice>();

        /// <summary>
        /// Loads the definition of each found HID device, in the order of HidDevices.Corsair. A
        /// device whose definition can't be loaded is taken off the HID list too (its handle is
        /// closed), so that the two lists stay aligned.
        /// </summary>
        public void InitializeAllDeviceResources()
        {
            List<CorsairDevice> devices = new List<CorsairDevice>();
            foreach (HidDevice hidDevice in Engine.Properties.HidDevices.Corsair.ToArray())
            {
                CorsairDevice definition = LoadDefinition(hidDevice);
                if (definition == null)
                {
                    Engine.Properties.HidDevices.Remove(hidDevice);
                    continue;
                }
                devices.Add(definition);
            }
            CorsairDevices = devices;
        }

        /// <summary>
        /// The device's definition, or null (logged) when it is missing, unreadable, has no keys
        /// or names another device.
        /// </summary>
        private static CorsairDevice LoadDefinition(HidDevice hidDevice)
        {
            string file = HidDeviceList.DefinitionFile(hidDevice.Name);
            if (file == null)
            {
                Logger.WriteLine(LoggingLevel.Error, "No device definition is known for " + hidDevice.Name);
                return null;
            }

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "Corsair", file);
            try
            {
                CorsairDevice definition;
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    definition = (CorsairDevice)Serializer.Deserialize(stream);
                }

                // The renderer and the UI read layout[0].key of every device.
                if (definition.layout == null || definition.layout.Length == 0 || definition.layout[0] == null || definition.layout[0].key == null)
                {
                    Logger.WriteLine(LoggingLevel.Error, "The device definition " + path + " has no layout keys.");
                    return null;
                }

                // Both are matched with the HID device's: the renderer finds the handle by name.
                if (definition.Name != hidDevice.Name || definition.Type != hidDevice.Type)
                {
                    Logger.WriteLine(LoggingLevel.Error, "The device definition " + path + " describes " + definition.Name + " (" + definition.Type + "), not " + hidDevice.Name + " (" + hidDevice.Type + ").");
                    return null;
                }

                Logger.WriteLine(LoggingLevel.Debug, "Loaded the device definition " + path);
                return definition;
            }
            catch (Exception e)
            {
                // XmlSerializer puts the cause of a malformed file in the inner exception.
                string cause = e.InnerException != null ? e.Message + " " + e.InnerException.Message : e.Message;
                Logger.WriteLine(LoggingLevel.Error, "Failed to load the device definition " + path + ": " + cause);
                return null;
            }
        }
    }
}
