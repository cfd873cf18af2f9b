// Stands in for the game's score server (score.example, sync.example): the
// accounts it is given, the scores it keeps and the answers of score.ashx and sync.ashx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MissionLib;
using MissionLib.Cypher;
using MissionLib.Levels;

namespace MissionStubs
{
	/// <summary>
	/// Accounts file: one "code,password,player" a line (the player may hold commas, code and
	/// password may not; "#" starts a comment). Scores file: one "level,score,player" a line,
	/// rewritten after each kept score.
	/// </summary>
	internal class ScoreBook
	{
		class Account
		{
			public string Password;
			public string Player;
		}

		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		// level -> player -> best score
		readonly Dictionary<string, Dictionary<string, int>> scores = new Dictionary<string, Dictionary<string, int>>();
		readonly string scoresFile;
		readonly object sync = new object();

		public ScoreBook(string accountsFile, string scoresFile)
		{
			this.scoresFile = scoresFile;
			foreach (var parts in ReadLines(accountsFile))
			{
				accounts[parts[0]] = new Account { Password = parts[1], Player = parts[2] };
			}
			// A scores file that does not exist yet is made on the first kept score.
			if (!string.IsNullOrEmpty(scoresFile) && File.Exists(scoresFile))
			{
				foreach (var parts in ReadLines(scoresFile))
				{
					Keep(parts[0], parts[2], int.Parse(parts[1]));
				}
			}
		}

		static IEnumerable<string[]> ReadLines(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				yield break;
			}
			foreach (var line in File.ReadAllLines(file))
			{
				if (line.Trim().Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				var parts = line.Split(',', 3);
				if (parts.Length < 3)
				{
					throw new FormatException(file + ": three comma-separated fields expected: " + line);
				}
				yield return parts;
			}
		}

		/// <summary>
		/// score.ashx: "1" to "3", the player's stars, or "0" for a bad request. The game hashes
		/// the nick as it stands in the link (Uri.EscapeDataString of the typed name), so the
		/// decoded player is escaped the same way before the hash is rebuilt.
		/// </summary>
		public string Submit(Dictionary<string, string> query)
		{
			string level = Get(query, "level");
			string score = Get(query, "score");
			string player = Get(query, "player");
			string hash = CypherUtils.GetHash("mi-" + level + "-" + score + "-" + Uri.EscapeDataString(player) + "-" + Get(query, "salt") + "-ssion");
			int value;
			if (level.Length == 0 || player.Length == 0 || !int.TryParse(score, out value) || Get(query, "hash") != hash)
			{
				return "0";
			}
			lock (sync)
			{
				Keep(level, player, value);
				SaveScores();
				return Stars(level, player).ToString();
			}
		}

		/// <summary>
		/// sync.ashx: "1" + the account's scores wrapped in "mis" and coded with the key that
		/// ScoresManager.SyncPasswordEntered rebuilds from code, salt and password; "0" + a
		/// message for a bad hash or an unknown code. The hash covers the raw code.
		/// </summary>
		public string Sync(Dictionary<string, string> query)
		{
			string code = Get(query, "code");
			string salt = Get(query, "salt");
			if (Get(query, "hash") != CypherUtils.GetHash("mi-" + salt + "-" + code + "-ssion"))
			{
				return "0Invalid request, try it again later";
			}
			Account account;
			if (!accounts.TryGetValue(code, out account))
			{
				return "0Unknown sync code";
			}
			string data;
			lock (sync)
			{
				data = DataEncoder.EncodeData(scores
					.Where(f => f.Value.ContainsKey(account.Player))
					.Select(f => new LevelUserData { LevelUuid = f.Key, Score = f.Value[account.Player], Stars = Stars(f.Key, account.Player) })
					.ToList());
			}
			string key = "mi-" + code + "-" + salt + "-" + CypherUtils.GetHash("pwd-mi5-" + account.Password) + "-ssion";
			return "1" + CypherUtils.CodeStringToBase64("mis" + data + "mis", key);
		}

		static string Get(Dictionary<string, string> query, string name)
		{
			string value;
			return query.TryGetValue(name, out value) ? value : string.Empty;
		}

		void Keep(string level, string player, int score)
		{
			Dictionary<string, int> board;
			if (!scores.TryGetValue(level, out board))
			{
				scores[level] = board = new Dictionary<string, int>();
			}
			int old;
			if (!board.TryGetValue(player, out old) || score > old)
			{
				board[player] = score;
			}
		}

		/// <summary>
		/// The rank is the number of players with a higher best score on the level, so ties share
		/// it; the top third of the level's players get 3 stars, the middle third 2, the rest 1.
		/// </summary>
		short Stars(string level, string player)
		{
			var board = scores[level];
			int best = board[player];
			int rank = board.Values.Count(f => f > best);
			if (3 * rank < board.Count)
			{
				return 3;
			}
			return (short)(3 * rank < 2 * board.Count ? 2 : 1);
		}

		void SaveScores()
		{
			if (string.IsNullOrEmpty(scoresFile))
			{
				return;
			}
			File.WriteAllLines(scoresFile, scores.SelectMany(l => l.Value.Select(p => l.Key + "," + p.Value + "," + p.Key)));
		}
	}
}
