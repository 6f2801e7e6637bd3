// Stand-in for the Unity Ads service (UnityEngine.Advertisements): the ad network is never reached.
// Show prints that an ad is shown, and the ad counts as showing for 30 seconds of the engine clock.
namespace UnityEngine.Advertisements
{
    public class ShowOptions
    {
    }

    public static class Advertisement
    {
        internal static bool initialized;
        static double showingUntil = double.MinValue;

        public static void Initialize(string gameId)
        {
            initialized = true;
            System.Console.WriteLine("[ads] initialised for " + gameId);
        }

        /// <summary>Ready once initialised.</summary>
        public static bool IsReady()
        {
            return initialized;
        }

        public static bool isShowing
        {
            get { return Engine.time < showingUntil; }
        }

        public static void Show()
        {
            System.Console.WriteLine("[ads] an ad is shown");
            showingUntil = Engine.time + 30;
        }
    }
}
