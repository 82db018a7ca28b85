using System;
using System.Globalization;

namespace DbAccess.Tests
{
    /// <summary>de-DE, whose decimal separator is a comma, as the current culture until disposed.</summary>
    public sealed class GermanCulture : IDisposable
    {
        private readonly CultureInfo _previous = CultureInfo.CurrentCulture;

        public GermanCulture() { CultureInfo.CurrentCulture = new CultureInfo("de-DE"); }

        public void Dispose() { CultureInfo.CurrentCulture = _previous; }
    }
}
