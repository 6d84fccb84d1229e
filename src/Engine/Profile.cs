using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Peripheral_FX.DeviceManager.XmlClasses;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// The profile being edited and rendered. Loading it, or adding a device to it, rebuilds the
    /// renderer: one RenderDevice for each profile device that is connected.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// Null until a profile is loaded.
        /// </summary>
        public XmlProfile ProfileData { get; set; }

        /// <summary>
        /// The file name in the Profiles folder, without ".xml".
        /// </summary>
        public string ProfileName { get; set; } = "";

        /// <summary>
        /// Returns false, and keeps the current profile, when the file is missing or is not a
        /// profile.
        /// </summary>
        public bool LoadProfile(string path)
        {
            Logger.WriteLine(LoggingLevel.Info, "Loading profile " + path);
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    ProfileData = (XmlProfile)new XmlSerializer(typeof(XmlProfile)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LoggingLevel.Error, "Failed to load the profile " + path + ": " + e.Message);
                return false;
            }
            ProfileName = Path.GetFileNameWithoutExtension(path);
            BuildRenderer();
            return true;
        }

        /// <summary>
        /// Writes the profile to Profiles\name.xml; a profile with no data yet is written empty.
        /// </summary>
        public bool SaveProfile(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles", name + ".xml");
            Logger.WriteLine(LoggingLevel.Info, "Saving profile " + path);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    new XmlSerializer(typeof(XmlProfile)).Serialize(stream, ProfileData ?? new XmlProfile());
                }
            }
            catch (Exception e)
            {
                Logger.WriteLine(LoggingLevel.Error, "Failed to save the profile " + path + ": " + e.Message);
                return false;
            }
            ProfileName = name;
            return true;
        }

        public void ClearProfile()
        {
            Properties.Renderer.StopThreads();
            Properties.Renderer.Devices = new List<Renderer.RenderDevice>();
            ProfileData = null;
            ProfileName = "";
        }

        public void AddDevice(CorsairDevice device)
        {
            ProfileData.Device.Add(new XmlProfile.ProfileDevice() { Name = device.Name });
            BuildRenderer();
        }

        /// <summary>
        /// Adds a layer with working defaults over the device's key pixels: those of its first
        /// layer, or the device's own while it has no layer (Rendered is replaced by merged pixels,
        /// which lose the key bounds, once a layer is drawn).
        /// </summary>
        public void AddLayer(Renderer.RenderDevice device)
        {
            device.Profile.Layer.Add(new XmlProfile.ProfileDevice.ProfileDeviceLayer()
            {
                Name = "Layer " + (device.Profile.Layer.Count + 1),
                Pixels = (device.Profile.Layer.Count > 0) ? device.Profile.Layer[0].Pixels : device.Rendered
            });
        }

        public void DeleteLayer(Renderer.RenderDevice device, int index)
        {
            device.Profile.Layer.RemoveAt(index);
        }

        private void BuildRenderer()
        {
            Properties.Renderer.StopThreads();
            Properties.Renderer.Devices = new List<Renderer.RenderDevice>();
            foreach (XmlProfile.ProfileDevice device in ProfileData.Device)
            {
                CorsairDevice connected = Properties.Devices.CorsairDevices.FirstOrDefault(x => x.Name == device.Name);
                if (connected == null)
                {
                    Logger.WriteLine(LoggingLevel.Warning, "The profile's device " + device.Name + " is not connected.");
                    continue;
                }
                Properties.Renderer.NewDevice(device, connected);
            }
            Properties.Renderer.StartThreads();
        }
    }
}
