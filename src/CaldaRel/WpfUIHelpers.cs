/*
 * Bridges WPF and Windows Forms. ImageToImageSource converts a GDI+ image to a WPF BitmapImage by
 * encoding it as PNG in memory. GetHandle and WindowWrapper expose a WPF window's HWND as an
 * IWin32Window, so Windows Forms APIs can use a WPF window as their owner.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CaldaRel
{
	public static class WpfUIHelpers
    {
        public static System.Windows.Media.ImageSource ImageToImageSource(System.Drawing.Image image)
        {
            if (image == null)
                return null;

            BitmapImage src;
            using (MemoryStream memory = new MemoryStream())
            {
                image.Save(memory, ImageFormat.Png);
                src = new BitmapImage();
                src.BeginInit();
                // The bitmap gets its own stream copied from the buffer, so the first stream being
                // disposed at the end of the using block cannot leave it reading a closed stream.
                src.StreamSource = new MemoryStream(memory.ToArray());
                src.EndInit();
            }

            return src;
        }

        public static System.Windows.Forms.IWin32Window GetHandle(this Window window)
        {
            // The handle is IntPtr.Zero if the window has no HWND yet, for example before it has
            // been shown.
            return new WindowWrapper(new WindowInteropHelper(window).Handle);
        }
    }

    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }
        public WindowWrapper(Window window)
        {
            _hwnd = new WindowInteropHelper(window).Handle;
        }
        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        private IntPtr _hwnd;
    }
}
