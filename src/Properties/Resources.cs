using System.Drawing;
using System.IO;

namespace Peripheral_FX.Properties
{
    /// <summary>
    /// Resources embedded in the program.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Manifest name of Resources\CorsairLogoTransparent.ico (its EmbeddedResource LogicalName).
        /// </summary>
        private const string CorsairLogoTransparentName = "CorsairLogoTransparent.ico";

        /// <summary>
        /// The tray icon, a new Icon on each call.
        /// </summary>
        internal static Icon CorsairLogoTransparent
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(CorsairLogoTransparentName))
                {
                    // Icon reads the whole stream in its constructor, so the stream can close.
                    return new Icon(stream);
                }
            }
        }
    }
}
