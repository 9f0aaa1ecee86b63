namespace AuraPlugin.Types.Cls
{
    /// <summary>
    /// JSON request received from a web client: {"type": "...", "requestId": "...", "data": {...}}.
    /// </summary>
    public class WebSocketRequest
    {
        public string type { get; set; }
        public string requestId { get; set; }
        /// <summary>
        /// Members are resolved at run time, so a missing field fails only when read.
        /// </summary>
        public dynamic data { get; set; }
    }
}
