using System;

namespace MelveLor
{
    /// <summary>
    /// Temporary: a WinExe must have an entry point to link (CS5001), and the start (MelveLor.App,
    /// App.xaml) belongs to a later issue. It does nothing; MelveLor.csproj leaves this file out as
    /// soon as src/App.xaml exists.
    /// </summary>
    internal static class TemporaryEntry
    {
        [STAThread]
        private static void Main()
        {
        }
    }
}
