// Stand-in for the Unity Ads service, which is not rebuilt: IsReady() is always false and Show() shows nothing.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public enum DebugLevel { None, Error, Warning, Info, Debug }

        public static DebugLevel debugLevel = DebugLevel.None;
        public static bool IsReady() { return false; }
        public static void Show() { }
    }
}
