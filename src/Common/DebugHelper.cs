using System.Diagnostics;

namespace RenvoLin.Common
{
    /// <summary>
    /// Writes the project's trace lines through System.Diagnostics.Debug.
    /// </summary>
    public static class DebugHelper
    {
        public static void WriteLine(string format, params object[] args)
        {
            Debug.WriteLine(format, args);
        }
    }
}
