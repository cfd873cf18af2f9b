using System;
using Mission.Stubs;

namespace Mission
{
    /// <summary>
    /// The desktop host: the store and the browser are stand-ins, and the console stands in for
    /// the phone's on-screen keyboard.
    /// </summary>
    public class DesktopGame : MissionGame
    {
        public DesktopGame()
        {
            // A desktop window; the phone's full screen takes the display's size without the window.
            graphics.IsFullScreen = false;
        }

        protected override bool IsTrial()
        {
            return Marketplace.IsTrial;
        }

        protected override void ExitApp()
        {
            Exit();
        }

        protected override void game_OnOpenUrl(string url)
        {
            Marketplace.OpenUrl(url);
        }

        protected override void game_OnShowInStore(bool buy)
        {
            Marketplace.ShowStorePage(buy);
        }

        /// <summary>
        /// Asks on the console; an empty line or the end of input cancels, which finish gets as
        /// null or "".
        /// </summary>
        protected override void EnterText(string caption, string textBefore, string defText, EnterTextFinishDelegate enterTextFinish)
        {
            dialogShowed = true;
            Console.WriteLine(caption);
            Console.Write(string.IsNullOrEmpty(defText) ? textBefore + ": " : textBefore + " [" + defText + "]: ");
            string text = Console.ReadLine();
            dialogShowed = false;
            enterTextFinish(text);
        }
    }
}
