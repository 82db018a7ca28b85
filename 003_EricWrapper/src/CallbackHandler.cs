using System;
using System.Diagnostics;

namespace EricWrapper
{
    /// <summary>
    /// Registers the library's log callback for the life of an operation, writing each message to
    /// the trace; Dispose unregisters it. The delegate is static, so the library never holds a
    /// collected one.
    /// </summary>
    public class CallbackHandler : IDisposable
    {
        private static readonly Eric.LogCallback logCallback = (text, benutzerdaten) => Trace.WriteLine(text, "ERiC");
        private bool disposed;

        public CallbackHandler(Eric eric)
        {
            Eric.EricRegistriereLogCallback(logCallback, IntPtr.Zero);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Eric.EricRegistriereLogCallback(null, IntPtr.Zero);
        }
    }
}
