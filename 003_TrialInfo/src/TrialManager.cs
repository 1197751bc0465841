/*
 * Exposes trial-period queries as static methods that forward to one shared instance, created on
 * first use, which holds a trial service library handle and passes it to Module1.FreeLibrary on
 * disposal.
 */
using System;
using System.Runtime.InteropServices;

namespace TrialInfo
{
    public sealed partial class TrialManager : IDisposable
    {
        private static TrialManager S_Instance;

        private IntPtr m_pTrialServiceDll;

        public static TrialManager Instance
        {
            get
            {
                if (S_Instance == null)
                {
                    // Created on first access; later reads return the same object.
                    S_Instance = new TrialManager();
                }
                return S_Instance;
            }
        }

        public static int GetTrialTime()
        {
            // Each static wrapper goes through Instance, so whichever runs first creates the
            // shared object.
            return Instance._getTrialTime();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool CheckInternet()
        {
            return Instance._checkInternet();
        }

        public static int UpdateLocalTrialTime()
        {
            return Instance._updateLocalTrialTime();
        }

        private void FreeTrialServiceLibrary()
        {
            Module1.FreeLibrary(m_pTrialServiceDll);
        }

        /// <summary>
        /// Only the disposing path frees the library handle; passing false does nothing here.
        /// </summary>
        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                FreeTrialServiceLibrary();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the runtime not to finalize this object once it has been disposed.
            GC.SuppressFinalize(this);
        }
    }
}
