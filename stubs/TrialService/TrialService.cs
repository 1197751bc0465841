// Stand-in for the outside trial service (the native library that TrialInfo.TrialManager loads).
// It always refuses: no trial time is left, registration is refused and there is no internet.
namespace TrialService
{
    public static class TrialServiceApi
    {
        /// <summary>Registers this installation with the trial server; refused.</summary>
        public static bool RegisterUser(bool bForce)
        {
            return false;
        }

        /// <summary>Trial time left as the server sees it; none.</summary>
        public static int GetTrialTime()
        {
            return 0;
        }

        public static bool CheckInternet()
        {
            return false;
        }

        /// <summary>Counts the locally kept trial time down and returns what is left; none.</summary>
        public static int UpdateLocalTrialTime()
        {
            return 0;
        }
    }
}
