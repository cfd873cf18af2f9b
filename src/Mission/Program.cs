/*
 * Runs DesktopGame until it exits, then disposes it.
 */
namespace Mission
{
    public static class Program
    {
        public static void Main()
        {
            using (var game = new DesktopGame())
            {
                game.Run();
            }
        }
    }
}
