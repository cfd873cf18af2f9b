// Stands in for the game's score server (score.example, sync.example): it takes
// requests as an HTTP proxy gets them, so http_proxy points the game here without changing the
// addresses the game builds.
// Nothing serves the leaderboard page (scores.example): the browser stand-in only prints its address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MissionStubs
{
	/// <summary>
	/// A TcpListener on 127.0.0.1 rather than an HttpListener, whose prefixes match the Host of
	/// the request, which through a proxy setting is score.example or sync.example. One request
	/// a connection; the request target may be an absolute URL (proxy form) or a plain path.
	/// </summary>
	public static class ScoreServer
	{
		static TcpListener listener;
		static ScoreBook book;

		/// <summary>
		/// Starts listening on 127.0.0.1; port 0 takes a free port. Returns the port.
		/// </summary>
		public static int Start(int port, string accountsFile, string scoresFile = null)
		{
			Stop();
			book = new ScoreBook(accountsFile, scoresFile);
			var started = new TcpListener(IPAddress.Loopback, port);
			started.Start();
			listener = started;
			Task.Run(() => Accept(started));
			return ((IPEndPoint)started.LocalEndpoint).Port;
		}

		public static void Stop()
		{
			listener?.Stop();
			listener = null;
		}

		static async Task Accept(TcpListener from)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await from.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					// Stopped.
					return;
				}
				_ = Task.Run(() => Serve(client));
			}
		}

		static void Serve(TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream())
			{
				try
				{
					var input = new BufferedStream(stream);
					string requestLine = ReadLine(input);
					if (string.IsNullOrEmpty(requestLine))
					{
						return;
					}
					int length = 0;
					bool expect = false;
					string line;
					while (!string.IsNullOrEmpty(line = ReadLine(input)))
					{
						int colon = line.IndexOf(':');
						if (colon < 0)
						{
							continue;
						}
						string name = line.Substring(0, colon).Trim();
						string value = line.Substring(colon + 1).Trim();
						if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						{
							length = int.Parse(value);
						}
						else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase))
						{
							expect = value.Equals("100-continue", StringComparison.OrdinalIgnoreCase);
						}
					}
					if (expect && length > 0)
					{
						Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
					}
					// The game posts an empty body; any body is read and dropped so closing does
					// not reset the connection.
					for (int i = 0; i < length && input.ReadByte() >= 0; i++)
					{
					}

					var parts = requestLine.Split(' ');
					bool found;
					string answer = Answer(parts.Length > 1 ? parts[1] : string.Empty, out found);
					Console.WriteLine(requestLine + " -> " + answer);
					byte[] body = Encoding.UTF8.GetBytes(answer);
					Write(stream, "HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\n"
						+ "Content-Type: text/plain; charset=utf-8\r\n"
						+ "Content-Length: " + body.Length + "\r\n"
						+ "Connection: close\r\n\r\n");
					stream.Write(body, 0, body.Length);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("score server: " + e.Message);
				}
			}
		}

		static string Answer(string target, out bool found)
		{
			// "http://score.example/score.ashx?..." through a proxy setting, "/score.ashx?..." directly.
			int scheme = target.IndexOf("://", StringComparison.Ordinal);
			if (scheme >= 0)
			{
				int slash = target.IndexOf('/', scheme + 3);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int mark = target.IndexOf('?');
			string path = mark < 0 ? target : target.Substring(0, mark);
			var query = ParseQuery(mark < 0 ? string.Empty : target.Substring(mark + 1));

			found = true;
			if (path.Equals("/score.ashx", StringComparison.OrdinalIgnoreCase))
			{
				return book.Submit(query);
			}
			if (path.Equals("/sync.ashx", StringComparison.OrdinalIgnoreCase))
			{
				return book.Sync(query);
			}
			found = false;
			return "Not found";
		}

		/// <summary>
		/// Values are unescaped with Uri.UnescapeDataString, the inverse of the game's
		/// Uri.EscapeDataString ("+" stays "+").
		/// </summary>
		static Dictionary<string, string> ParseQuery(string query)
		{
			var result = new Dictionary<string, string>();
			foreach (var pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string name = equals < 0 ? pair : pair.Substring(0, equals);
				string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
				result[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
			}
			return result;
		}

		/// <summary>
		/// A header line without its CRLF, or null at the end of the stream.
		/// </summary>
		static string ReadLine(Stream input)
		{
			var bytes = new List<byte>();
			int b;
			while ((b = input.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r')
				{
					bytes.Add((byte)b);
				}
			}
			if (b < 0 && bytes.Count == 0)
			{
				return null;
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
