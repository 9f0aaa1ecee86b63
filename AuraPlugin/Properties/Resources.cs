using System.IO;

namespace AuraPlugin.Properties
{
    /// <summary>
    /// Resources embedded in the program: the ring-back tone (Properties/ringback.wav).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each read opens a new stream. The result is null if the manifest name does not match the
        /// embedded file's namespace and path.
        /// </summary>
        internal static Stream ringback => typeof(Resources).Assembly.GetManifestResourceStream("AuraPlugin.Properties.ringback.wav");
    }
}
