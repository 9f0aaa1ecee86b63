using System;
using System.Windows.Forms;

namespace AuraPlugin
{
    /// <summary>
    /// Raises onHotKey when Ctrl+Shift+D is pressed while listening (the tray menu is open).
    /// Watches the key messages of the application's message loop, so no global hot key is registered.
    /// </summary>
    public class HotKeyCaptureForm : Form, IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const Keys HotKey = Keys.Control | Keys.Shift | Keys.D;

        public event EventHandler onHotKey;

        public void StartListeningHotKey()
        {
            Application.AddMessageFilter(this);
        }

        public void StopListeningHotKey()
        {
            Application.RemoveMessageFilter(this);
        }

        /// <summary>
        /// The filter is installed only while the tray menu is open.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            // WParam carries the virtual key of the pressed key. ORed with the modifiers held now,
            // it must equal Ctrl+Shift+D exactly, so extra modifiers such as Alt don't match.
            if ((m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) && ((Keys)(int)m.WParam | ModifierKeys) == HotKey)
            {
                onHotKey?.Invoke(this, EventArgs.Empty);
                // Returning true consumes the key so the open menu does not also act on it.
                return true;
            }
            return false;
        }
    }
}
