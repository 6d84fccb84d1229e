using System.Runtime.InteropServices;

namespace Peripheral_FX
{
    /// <summary>
    /// One entry of the profile list: the profile's name (its file name without ".xml") and the
    /// full path of its file.
    /// </summary>
    public class ListProfile
    {
        public string Name { get; set; }
        public string Path { get; set; }

        public ListProfile(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }

    /// <summary>
    /// One entry of the theme list: the theme's name (its file name without ".xml") and the full
    /// path of its file.
    /// </summary>
    public class ListTheme
    {
        public string Name { get; set; }
        public string Path { get; set; }

        public ListTheme(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }

    /// <summary>
    /// Marks the loaded profile as locked against creating a new one over it. Starts unlocked.
    /// </summary>
    public class ProfileLockClass
    {
        public bool IsLocked { get; private set; }

        public void SetLock(bool locked)
        {
            IsLocked = locked;
        }
    }

    /// <summary>
    /// The user32 GetLastInputInfo structure: cbSize must hold the structure's size before the
    /// call; dwTime is the tick count of the last input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
