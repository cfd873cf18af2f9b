// Stands in for the game's score server (score.example, sync.example): starts it
// from the command line.
using System;
using System.Threading;

namespace MissionStubs
{
	static class Program
	{
		/// <summary>
		/// Arguments: [port, default 8077] [accounts file] [scores file]; without a scores file the
		/// scores live in memory only.
		/// </summary>
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8077;
			port = ScoreServer.Start(port, args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
			Console.WriteLine("Score server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C stops it)");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			stop.Wait();
			ScoreServer.Stop();
		}
	}
}
