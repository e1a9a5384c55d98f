/*
 * Extension helpers for WPF: one turns a GDI icon into an ImageSource, and the other adds an
 * access-key underscore to button text.
 */
using System;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DC.Updater
{
    internal static class Util
    {
        internal static ImageSource ToImageSource(this System.Drawing.Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        internal static String TryAddKeyboardAccellerator(this String input)
        {
            // Text that already holds an underscore is returned unchanged, while "OK" becomes
            // "_OK".
            if (input.Contains("_"))
                return input;

            return "_" + input;

        }
    }
}
