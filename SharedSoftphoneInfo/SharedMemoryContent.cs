using System;
using System.Collections.Generic;

namespace SharedSoftphoneInfo
{
    /// <summary>
    /// Memory mapped file content class
    /// Contains a list of value created by the application
    /// Contains a list of supported wait event handlers for each client
    /// </summary>
    internal class SharedMemoryContent
    {
        /// <summary>
        /// List of current client event handlers Name
        /// </summary>
        public List<string> EventTriggerHandleNames { get; set; }

        /// <summary>
        /// Per client shared information information data based on a dictionary
        /// </summary>
        public Dictionary<Guid, SerializedSharedData> SharedDataCollection { get; set; } 
    }
}
