/*
 * Lists log files, zips them and resolves their paths, where null means no result.
 */
using System.Collections.Generic;

namespace AuraPlugin.Types.Interfaces;

public interface IAuraLogOperation
{
    List<string> GetAllLogFileNames();
    string? CreateZip();
    string? GetLogFileFullPath(string fileName);
}
