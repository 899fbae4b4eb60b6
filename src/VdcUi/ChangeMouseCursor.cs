using System;
using System.Windows;
using System.Windows.Input;

namespace VdcUi
{
    /// <summary>
    /// Interface to deal with the UI Hourglass turning while executing long processes.
    /// This is a Wrapper around using statement- E.G. using (new ChangeMouseCursor()) then excute code in the code block.
    /// In the end the cursor is turned back.
    /// </summary>
    public class ChangeMouseCursor : IDisposable
    {
        /// <summary>
        /// Save off where cursor originally was..
        /// </summary>
        private Cursor _previousCursor;
        /// <summary>
        /// Constructor - set the passed cursor to the current one.
        /// </summary>
        /// <param name="cursor"></param>
        public ChangeMouseCursor(Cursor cursor=null)
        {
            // Saving the previous override lets nested usings restore cursors in reverse order.
            _previousCursor = Mouse.OverrideCursor;
            if (cursor == null)
            {
                cursor = Cursors.Wait;
            }
            // Applies to the whole WPF application until Dispose.
            Mouse.OverrideCursor = cursor;
        }

        /// <summary>
        /// Reset to original cursor.
        /// </summary>
        public void Dispose()
        {
            // Also restores a null previous value, which removes the override.
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
