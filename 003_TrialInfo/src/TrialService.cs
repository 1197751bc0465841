/*
 * The private constructor loads the library that holds TrialServiceApi, found through that
 * assembly's own path, and keeps the handle in m_pTrialServiceDll. The other members pass their
 * calls straight to TrialServiceApi and return its answers unchanged.
 */
using System;
using System.Runtime.InteropServices;
using TrialService;

namespace TrialInfo
{
    /// <summary>
    /// The half of TrialManager that loads the trial service and calls it.
    /// </summary>
    public sealed partial class TrialManager
    {
        private TrialManager()
        {
            m_pTrialServiceDll = Module1.LoadLibrary(typeof(TrialServiceApi).Assembly.Location);
        }

        public static bool registerUser(bool bForce)
        {
            return TrialServiceApi.RegisterUser(bForce);
        }

        private int _getTrialTime()
        {
            return TrialServiceApi.GetTrialTime();
        }

        private bool _checkInternet()
        {
            return TrialServiceApi.CheckInternet();
        }

        private int _updateLocalTrialTime()
        {
            return TrialServiceApi.UpdateLocalTrialTime();
        }
    }

    /// <summary>
    /// Loads and frees the trial service library.
    /// </summary>
    internal static class Module1
    {
        public static IntPtr LoadLibrary(string path)
        {
            IntPtr handle;
            // TryLoad doesn't throw on failure. It leaves the handle as IntPtr.Zero, which
            // FreeLibrary then skips.
            NativeLibrary.TryLoad(path, out handle);
            return handle;
        }

        public static void FreeLibrary(IntPtr handle)
        {
            if (handle != IntPtr.Zero)
            {
                NativeLibrary.Free(handle);
            }
        }
    }
}
