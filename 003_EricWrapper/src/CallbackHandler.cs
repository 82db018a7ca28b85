using System;
using System.Diagnostics;

namespace EricWrapper
{
    /// <summary>
    /// Receives the library's log callback for the life of an operation and writes each message
    /// to the trace; Dispose unregisters it.
    /// </summary>
    public class CallbackHandler : IDisposable
    {
        private Eric.LogCallback logCallback;

        public CallbackHandler(Eric eric)
        {
            logCallback = (text, benutzerdaten) => Trace.WriteLine(text, "ERiC");
            Eric.EricRegistriereLogCallback(logCallback, IntPtr.Zero);
        }

        public void Dispose()
        {
            if (logCallback == null) return;
            Eric.EricRegistriereLogCallback(null, IntPtr.Zero);
            logCallback = null;
        }
    }
}
