/*
 * Read access to the flattened runtime settings, keyed by dotted paths.
 */
using System.Collections.Generic;

namespace AuraPlugin.Types.Interfaces
{
    public interface IRuntimeData
    {
        bool HasFile();
        Dictionary<string, string> GetAllConfig();
        string? GetKey(string key);
    }
}
