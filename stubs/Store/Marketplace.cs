// Stand-in for the phone's marketplace and web browser, which a desktop does not have.
// The game is always unpaid (trial) here; only a test's own call to SetTrial changes that.
// Showing the store page or an address prints what was asked for.
using System;

namespace Mission.Stubs
{
    public static class Marketplace
    {
        private static bool trial = true;

        public static bool IsTrial
        {
            get { return trial; }
        }

        /// <summary>
        /// For tests only: the game itself never calls it.
        /// </summary>
        public static void SetTrial(bool isTrial)
        {
            trial = isTrial;
        }

        /// <summary>
        /// The last page or address shown, so a test can see what the game asked for.
        /// </summary>
        public static string LastShown { get; private set; }

        public static void ShowStorePage(bool buy)
        {
            Show(buy ? "store: purchase page" : "store: rating page");
        }

        public static void OpenUrl(string url)
        {
            Show("browser: " + url);
        }

        private static void Show(string page)
        {
            LastShown = page;
            Console.WriteLine(page);
        }
    }
}
