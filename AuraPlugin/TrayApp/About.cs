using System.Windows.Forms;

namespace AuraPlugin
{
    /// <summary>
    /// The About window of the tray program.
    /// </summary>
    public class About : Form
    {
        public About()
        {
            // Only the window title is set here.
            Text = "About";
        }
    }
}
