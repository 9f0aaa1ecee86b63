/*
 * The tray application exposes only a close-request event to its owner.
 */
using AuraPlugin.Types.Cls;
using System;

namespace AuraPlugin.Types.Interfaces
{
    public interface ITrayApp
    {
        public event EventHandler onCloseRequest;
    }
}
