// Заглушка рекламного сервиса UnityEngine.Advertisements: реклама не грузится, показ печатается и считается.
namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        static bool ready;
        /// <summary>
        /// Always true in this stub, unlike Unity Ads, where support depends on the platform.
        /// </summary>
        public static bool isSupported => true;
        public static int shown { get; private set; }
        public static void Initialize(string gameId, bool testMode) => ready = true;
        public static bool IsReady() => ready;
        public static void Show() { shown++; System.Console.WriteLine("Реклама показана"); }
        internal static void Reset() { ready = false; shown = 0; }
    }
}
