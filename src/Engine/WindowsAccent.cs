using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pixel = Peripheral_FX.Engine.Pixel;
using LColor = Peripheral_FX.Engine.Pixel.LColor;

namespace Peripheral_FX.Engine
{
    /// <summary>
    /// Provides the color of the accent through Windows
    /// </summary>
    public static class WindowsAccent
    {
        /// <summary>
        /// Written both by the static constructor and by WndProc when the colour changes. Readers
        /// always get the latest whole value.
        /// </summary>
        public static LColor AccentColor { get; set; }

        static WindowsAccent()
        {
            // Read once when the class is first touched; later updates depend on WndProc being
            // hooked to a window.
            AccentColor = GetWindowColorizationColor();
        }

        #region 'Dwm Color'

        // WM_DWMCOLORIZATIONCOLORCHANGED
        // Notifies all top-level windows that the colorization color
        //  has changed. lParam contains the same information that is in the ColorizationColor member of
        //  the DWMCOLORIZATIONPARAMS structure retrieved by a call to DwmGetColorizationParameters.
        private const int WM_DWMCOLORIZATIONCOLORCHANGED = 0x0320;

        /// <summary>
        /// The 32bbp colorization color and 8bbp opacity value of the frame.
        /// </summary>
        private static LColor GetWindowColorizationColor()
        {
            // The packed ColorizationColor is 0xAARRGGBB. The shifts below split it into alpha,
            // red, green and blue in that order.
            DWMCOLORIZATIONPARAMS param = new DWMCOLORIZATIONPARAMS();
            // Imported by ordinal 127 from dwmapi, because the function has no exported name
            // there.
            NativeMethods.DwmGetColorizationParameters(ref param);
            return new LColor(
                (byte)((param.ColorizationColor >> 24) & 0xFF),
                (byte)((param.ColorizationColor >> 16) & 0xFF),
                (byte)((param.ColorizationColor >> 8) & 0xFF),
                (byte)((param.ColorizationColor >> 0) & 0xFF));
        }

        /// <summary>
        /// Intercepts messages from an HwndSource. How to catch events when users change the Aero color and other values.
        /// </summary>
        /// <param name="hwnd">The HWND of the message.</param>
        /// <param name="msg">The message ID.</param>
        /// <param name="wParam">The message's wParam value.</param>
        /// <param name="lParam">The message's lParam value.</param>
        /// <param name="handled">Whether or not the message was handled.</param>
        /// <returns>The appropriate return value depends on the particular message. See the message documentation details.</returns>
        public static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Re-reads the parameters rather than using lParam, so all channels come from one
            // source. handled is left unchanged, so other hooks still see the message.
            if (msg == WM_DWMCOLORIZATIONCOLORCHANGED)
            {
                AccentColor = GetWindowColorizationColor();
                return IntPtr.Zero;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The field order and count must match the native structure layout, because it is filled
        /// by reference through interop.
        /// </summary>
        public struct DWMCOLORIZATIONPARAMS
        {
            public uint ColorizationColor,
                ColorizationAfterglow,
                ColorizationColorBalance,
                ColorizationAfterglowBalance,
                ColorizationBlurBalance,
                ColorizationGlassReflectionIntensity,
                ColorizationOpaqueBlend;
        }

        internal static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("dwmapi.dll", EntryPoint = "#127")]
            internal static extern void DwmGetColorizationParameters(ref DWMCOLORIZATIONPARAMS parameters);
        }

        #endregion
    }
}
