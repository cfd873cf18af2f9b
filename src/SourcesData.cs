/*
 * Holds the game's shared resources and its persistence. SourcesData owns fonts, textures, sounds,
 * levels and settings, and reads encrypted data files, each with a key built from its own file
 * name. ScoresManager keeps a record per level and reaches the host platform only through its
 * events, which store strings and game state, open the store, and submit or synchronize scores.
 * Scores, settings and saved state are encrypted with a per-installation password. Submission runs
 * SubmitScore, SubmitStart, SubmitEnd, and synchronization runs Synchronization, SyncStart,
 * SyncDataDownloaded, SyncPasswordEntered, with Submiting and SynchronizationState reporting each
 * step. TextureLoader turns decoded images into premultiplied-alpha textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using MissionLib.Levels;
using MissionLib.Forms.Controls;
using MissionLib.Cypher;

namespace MissionLib
{
	public class ScoresManager
	{
		public delegate void OpenUrlDelegate(string url);
		public delegate void SubmitScoreDelegate(string level, int score);
		public delegate string LoadStringDelegate(string key);
		public delegate void SaveStringDelegate(string key, string data);
		public delegate bool LoadStateDelegate(string file, string password, bool deleteAfter);
		public delegate void SaveStateDelegate(string file, string password);
		public delegate void SycnhronizeScoreDelegate();
		public delegate void ShowInStoreDelegate(bool buy);
		public delegate void ShowLevelScoreTableDelegate(LevelInfo level);

		/// <summary>
		/// Best score and stars per level, keyed by level uuid. It stays null until scores are
		/// loaded or merged, or ChangeScore records the first one.
		/// </summary>
		internal Dictionary<string, LevelUserData> LevelScores;
		internal SourcesData Sources;
		public bool ShowSaveGameText;
		public SubmitState Submiting;
		/// <summary>
		/// Level uuid of the current submission, so that SubmitEnd sets stars on that level.
		/// </summary>
		string submittingLevelUuid;

		string level;
		int score;
		public SyncState SynchronizationState;
		/// <summary>
		/// Code, salt and downloaded data are kept across SyncStart, SyncDataDownloaded and
		/// SyncPasswordEntered, because all three feed the decryption key.
		/// </summary>
		string syncCode;
		string syncSalt;
		string syncData;

		public event SaveStringDelegate OnSaveString;
		public event LoadStringDelegate OnLoadString;
		public event OpenUrlDelegate OnOpenUrl;
		public event SaveStateDelegate OnSaveState;
		public event LoadStateDelegate OnLoadState;
		public event SubmitScoreDelegate OnSubmitScore;
		public event SycnhronizeScoreDelegate OnSycnhronizeScore;
		public event ShowInStoreDelegate OnShowInStore;
		public event ShowLevelScoreTableDelegate OnShowLevelScoreTable;
		
		#region General
		public void OpenUrl(string url)
		{
			if (OnOpenUrl != null)
			{
				OnOpenUrl(url);
			}
		}

		/// <summary>
		/// Key for locally stored data, unique per installation. A GUID stored under "guid" is
		/// created and saved on first use, so later calls return the same value. Both OnLoadString
		/// and OnSaveString must be attached.
		/// </summary>
		private string GetPassword()
		{
			string pass = OnLoadString("guid");
			if (string.IsNullOrEmpty(pass))
			{
				pass = Guid.NewGuid().ToString("N");
				OnSaveString("guid", pass);
			}
			return "mission-" + pass + "-001";
		}

		/// <summary>
		/// Serializes every level record, encrypts it to Base64 and stores it under "score". Does
		/// nothing without a save handler or without any scores.
		/// </summary>
		public void SaveScore()
		{
			if (OnSaveString == null || LevelScores == null)
			{
				return;
			}
			string data = DataEncoder.EncodeData(LevelScores.Values.ToList());
			data = CypherUtils.CodeStringToBase64(data, GetPassword());
			OnSaveString("score", data);
		}

		public void LoadLocalScores()
		{
			// Missing data, a wrong password, bad text or duplicate uuids (ToDictionary throws on
			// them) all end in the empty catch, leaving LevelScores unchanged; an empty list is
			// ignored as well.
			try
			{
				if (OnLoadString == null)
				{
					return;
				}
				string data = OnLoadString("score");
				var list = DataEncoder.DecodeData(CypherUtils.CodeStringFromBase64(data, GetPassword()));
				if (list != null && list.Count > 0)
				{
					LevelScores = list.ToDictionary(f => f.LevelUuid);
					// Keeps CountOfCompletedLevels equal to the number of level records.
					Sources.CountOfCompletedLevels = (short)LevelScores.Count;
				}
			}
			catch { }
		}

		public void SaveSettings(GameSettings settings)
		{
			if (OnSaveString == null)
			{
				return;
			}
			var data = settings.ToString();
			data = CypherUtils.CodeStringToBase64(data, GetPassword());
			OnSaveString("settings", data);
		}

		public void LoadSettings(GameSettings settings)
		{
			// Any exception from loading, decrypting or parsing is swallowed.
			try
			{
				if (OnLoadString == null)
				{
					return;
				}

				string data = OnLoadString("settings");
				data = CypherUtils.CodeStringFromBase64(data, GetPassword());
				settings.LoadFromString(data);
			}
			catch { }
		}

		/// <summary>
		/// userSave selects the "state" slot, otherwise "suspend". Setting GameData.Saved is what
		/// makes FailedTable offer its Load button.
		/// </summary>
		public void SaveGame(bool userSave)
		{
			if (OnSaveState != null)
			{
				Sources.Sounds["menu-click"].Play(1f, 0, false);
				Sources.GameData.Saved = true;
				OnSaveState(userSave ? "state" : "suspend", GetPassword());
				ShowSaveGameText = userSave;
			}
		}

		/// <summary>
		/// The "suspend" slot is deleted after loading, while the user slot is kept. IsUserLoaded
		/// is cleared before the handler runs; afterwards it is true for a user load, otherwise
		/// whatever the handler left in it.
		/// </summary>
		public bool LoadGame(bool userLoad)
		{
			bool result = false;
			if (OnLoadState != null)
			{
				Sources.Sounds["menu-click"].Play(1f, 0, false);
				Sources.IsUserLoaded = false;
				result = OnLoadState(userLoad ? "state" : "suspend", GetPassword(), !userLoad);
				Sources.IsUserLoaded = userLoad || Sources.IsUserLoaded;
			}
			return result;
		}

		/// <summary>
		/// The store handler gets buy = !rate. The first rating also stores "rate" = "1" so it is
		/// remembered.
		/// </summary>
		public void ShowStore(bool rate)
		{
			if (OnShowInStore != null)
			{
				OnShowInStore(!rate);
				if (rate && !Sources.ApplicationRated)
				{
					Sources.ApplicationRated = true;
					OnSaveString("rate", "1");
				}
			}
		}

		public void LoadApplicationRate()
		{
			var res = OnLoadString("rate");
			// Only the exact stored value "1" counts as rated.
			Sources.ApplicationRated = !string.IsNullOrEmpty(res) && res == "1";
		}

		public void ShowLevelScoreTable(LevelInfo level)
		{
			OnShowLevelScoreTable?.Invoke(level);
		}
		#endregion

		#region Submit
		public string SubmitErrorMessage { get; private set; }

		/// <summary>
		/// Level and score are kept for SubmitStart. Without a handler the state stays None; with
		/// one it becomes NickEntering before the handler is called.
		/// </summary>
		public void SubmitScore(string level, int score)
		{
			this.level = level;
			this.score = score;
			SubmitErrorMessage = string.Empty;
			Submiting = SubmitState.None;
			if (OnSubmitScore == null)
			{
				return;
			}
			submittingLevelUuid = level;
			Submiting = SubmitState.NickEntering;
			OnSubmitScore(level, score);
		}

		/// <summary>
		/// An empty nick cancels and returns an empty string. Otherwise the state becomes
		/// SendingData, and the salt plus a hash over level, score, nick and salt are placed in the
		/// returned request address.
		/// </summary>
		public string SubmitStart(string nick)
		{
			if (string.IsNullOrEmpty(nick))
			{
				Submiting = SubmitState.NickCancelled;
				return string.Empty;
			}

			Submiting = SubmitState.SendingData;

			string salt = Guid.NewGuid().ToString("N");
			// A 32-character "N" GUID cut at its middle keeps the last 16 hex digits.
			salt = salt.Substring(salt.Length / 2);

			var hash = CypherUtils.GetHash("mi-" + level + "-" + score + "-" + nick + "-" + salt + "-ssion");

			var str = string.Format(
				"http://score.example/score.ashx?level={0}&score={1}&player={2}&salt={3}&hash={4}",
				level, score, nick, salt, hash);
			return str;
		}

		/// <summary>
		/// An error message moves the state to SendingError. Success stores the returned stars on
		/// the submitted level and saves.
		/// </summary>
		public void SubmitEnd(string errorMessage, short stars)
		{
			if (!string.IsNullOrEmpty(errorMessage))
			{
				SubmitErrorMessage = errorMessage;
				Submiting = SubmitState.SendingError;
				return;
			}

			ChangeStars(submittingLevelUuid, stars);
			Submiting = SubmitState.SendingOk;
		}

		/// <summary>
		/// Unknown uuids, or no scores at all, are ignored.
		/// </summary>
		void ChangeStars(string uuid, short stars)
		{
			if (LevelScores != null && LevelScores.ContainsKey(uuid))
			{
				LevelScores[uuid].Stars = stars;
				this.SaveScore();
			}
		}
		#endregion

		#region Local scores
		/// <summary>
		/// Returns false only when the stored score is higher. An equal or higher score overwrites
		/// it and resets stars to 0. Example: with 500 stored, 400 returns false and saves nothing,
		/// while 500 or 600 replaces it and saves. A new uuid is added with stars 0.
		/// </summary>
		public bool ChangeScore(string uuid, int score)
		{
			bool result = true;
			if (LevelScores != null && LevelScores.ContainsKey(uuid))
			{
				if (LevelScores[uuid].Score > score)
				{
					result = false;
				}
				else
				{
					LevelScores[uuid].Score = score;
					LevelScores[uuid].Stars = 0;
				}
			}

			if (LevelScores == null)
			{
				LevelScores = new Dictionary<string, LevelUserData>();
			}
			// Also reached right after the dictionary is created, so the first score adds the
			// first record.
			if (!LevelScores.ContainsKey(uuid))
			{
				LevelScores.Add(uuid, new LevelUserData() { LevelUuid = uuid, Score = score, Stars = 0 });
				Sources.CountOfCompletedLevels = (short)LevelScores.Count;
			}

			if (result)
			{
				SaveScore();
			}

			return result;
		}
		#endregion

		#region Synchronization
		public string SyncErrorMessage { get; private set; }
		
		public void Synchronization()
		{
			if (OnSycnhronizeScore != null)
			{
				SynchronizationState = SyncState.CodeEntering;
				OnSycnhronizeScore();
			}
		}

		/// <summary>
		/// code goes into the hash and later into the key, while codeForUlr is what appears in the
		/// address. The salt is kept for SyncPasswordEntered.
		/// </summary>
		public string SyncStart(string code, string codeForUlr)
		{
			if (string.IsNullOrEmpty(code))
			{
				SynchronizationState = SyncState.CodeCancelled;
				return string.Empty;
			}

			this.syncCode = code;

			SynchronizationState = SyncState.DownloadingData;

			syncSalt = Guid.NewGuid().ToString("N");
			syncSalt = syncSalt.Substring(syncSalt.Length / 2);

			var hash = CypherUtils.GetHash("mi-" + syncSalt + "-" + code + "-ssion");

			var str = string.Format(
				"http://sync.example/sync.ashx?code={0}&salt={1}&hash={2}",
				codeForUlr, syncSalt, hash);
			return str;
		}

		/// <summary>
		/// On success the encrypted data is kept and the state waits for a password.
		/// </summary>
		public void SyncDataDownloaded(string errorMessage, string data)
		{
			if (!string.IsNullOrEmpty(errorMessage))
			{
				SyncErrorMessage = errorMessage;
				SynchronizationState = SyncState.DownloadingError;
				return;
			}

			syncData = data;
			SynchronizationState = SyncState.PasswordEntering;
		}

		/// <summary>
		/// Returns false only for a wrong password, so the same data can be tried again. Cancel, no
		/// data and success all return true.
		/// </summary>
		public bool SyncPasswordEntered(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				SyncErrorMessage = "Password not entered";
				SynchronizationState = SyncState.PasswordCancelled;
				return true;
			}

			// The entered password is hashed, then combined with code and salt into the decryption
			// key.
			password = CypherUtils.GetHash("pwd-mi5-" + password);
			var result = CypherUtils.CodeStringFromBase64(syncData, "mi-" + syncCode + "-" + syncSalt + "-" + password + "-ssion");
			// Correctly decrypted text is framed by "mis" at both ends; a wrong key yields no such
			// frame.
			if (!result.StartsWith("mis") || !result.EndsWith("mis"))
			{
				SyncErrorMessage = "Invalid password, try it again";
				SynchronizationState = SyncState.PasswordWrong;
				return false;
			}

			// Strips the three-character markers, e.g. "misDATAmis" becomes "DATA".
			result = result.Substring(3, result.Length - 6);
			var list = DataEncoder.DecodeData(result);
			if (list == null || list.Count == 0)
			{
				SyncErrorMessage = "No data to synchronize";
				SynchronizationState = SyncState.NoData;
				return true;
			}

			// Downloaded records are merged into LevelScores, which is passed by ref so the merge
			// can create or replace it. The result is then counted and saved locally.
			DataEncoder.MergeData(ref LevelScores, list);
			Sources.CountOfCompletedLevels = (short)LevelScores.Count;
			this.SaveScore();

			SynchronizationState = SyncState.PasswordOk;
			return true;
		}
		#endregion
	}

	public class SourcesData : IDisposable
	{
		/// <summary>
		/// One random generator shared by the whole game.
		/// </summary>
		public static Random Randomizer = new Random();

		public bool IsTrial = true;
		public Game Game;
		public GraphicsDeviceManager Graphics;
		public SpriteBatch SpriteBatch;
		public int ScreenWidth;
		public int ScreenHeight;

		public GameData GameData;

		public byte Rotation;
		public bool ShowPowerInfo;
		public bool IsUserLoaded;
		/// <summary>
		/// contentFolder roots assets loaded through the content manager; xmlsFolder roots
		/// encrypted data files that are read directly.
		/// </summary>
		string contentFolder = "data";
		string xmlsFolder = "Content\\data";
		public bool IsXamlMode;
		public bool QuickSavePressed;
		public short CountOfCompletedLevels;
		public bool ApplicationRated;
		public GameSettings Settings;
		
		public Dictionary<string, SoundData> Sounds;
		public Dictionary<string, TextureData> ItemsTextures;
		public Dictionary<DataTexture, ControlTexture> DataTextures;
		public Texture2D LevelsPreviews;
		public Dictionary<string, ItemData> Items;

		public Dictionary<FontType, SpriteFont> Fonts;
		public Dictionary<SpecialItem, string> SpecialItems;
		public List<LevelInfo> Levels;

		public Table TableBig;
		public Table TableButton;
		public Table TableBorder;
		public MsgDialog MessageDialog;
		public ScoresManager Scores;

		public SourcesData()
		{
			this.ItemsTextures = new Dictionary<string, TextureData>();
			this.DataTextures = new Dictionary<DataTexture, ControlTexture>();
			this.Sounds = new Dictionary<string, SoundData>();
			this.Items = new Dictionary<string, ItemData>();
			this.Fonts = new Dictionary<FontType, SpriteFont>();
			this.SpecialItems = new Dictionary<SpecialItem, string>();
			this.Scores = new ScoresManager() { Sources = this };
			this.Levels = new List<LevelInfo>();
			this.Settings = new GameSettings();
		}

		public string ContentFolder
		{
			get
			{
				return this.contentFolder;
			}
			set
			{
				this.contentFolder = value;
			}
		}

		public string XmlsFolder
		{
			get
			{
				return this.xmlsFolder;
			}
			set
			{
				this.xmlsFolder = value;
			}
		}

		/// <summary>
		/// Returns the path without ".dat", which LoadXmlDocument(string) appends. With the
		/// defaults, "level1" gives "Content\data\levels\level1".
		/// </summary>
		public string GetLevelFileName(string file)
		{
			return this.XmlsFolder + "\\levels\\" + file;
		}

		/// <summary>
		/// The key comes from the file name without its extension, e.g. "tiles.png" uses "tiles".
		/// </summary>
		public Texture2D LoadTexture(string folder, string file)
		{
			return TextureLoader.LoadTextureFromStream(this.Game.GraphicsDevice,
				this.XmlsFolder + "\\" + folder + "\\" + file,
				GetPass(Path.GetFileNameWithoutExtension(file)));
		}

		/// <summary>
		/// Fonts and sounds go through the content manager and are not decrypted.
		/// </summary>
		public SpriteFont LoadFont(string folder, string file)
		{
			return this.Game.Content.Load<SpriteFont>(this.ContentFolder + "\\" + folder + "\\" + file);
		}

		public SoundEffect LoadSound(string folder, string file)
		{
			return this.Game.Content.Load<SoundEffect>(this.ContentFolder + "\\" + folder + "\\" + file);
		}

		public XmlReader LoadXmlReader(string folder, string file)
		{
			// The source stream closes once it is decrypted into memory. The memory stream stays
			// open because the returned reader reads from it, and its position is reset so reading
			// starts at the beginning.
			using (var source = TitleContainer.OpenStream(this.XmlsFolder + "\\" + folder + "\\" + file + ".dat"))
			{
				var destination = new MemoryStream();
				CypherUtils.CodeStream(source, destination, GetPass(file));
				destination.Position = 0;
				return XmlReader.Create(destination);
			}
		}

		public XDocument LoadXmlDocument(string folder, string file)
		{
			return LoadXmlDocument(this.XmlsFolder + "\\" + folder + "\\" + file);
		}

		/// <summary>
		/// Returns the root element's text with surrounding whitespace trimmed.
		/// </summary>
		public string LoadText(string folder, string file)
		{
			return LoadXmlDocument(folder, file).Root.Value.Trim();
		}

		public XDocument LoadXmlDocument(string file)
		{
			using (var source = TitleContainer.OpenStream(file + ".dat"))
			using (var destination = new MemoryStream())
			{
				// The key uses only the last path segment, so "Content\data\levels\level1" uses
				// "level1".
				CypherUtils.CodeStream(source, destination, GetPass(GetFileNameWithoutExtension(file + ".dat")));
				destination.Position = 0;
				return XDocument.Load(destination);
			}
		}

		/// <summary>
		/// Strips any backslash-separated folder that Path.GetFileNameWithoutExtension leaves in
		/// place on platforms where backslash is not a path separator.
		/// </summary>
		private string GetFileNameWithoutExtension(string path)
		{
			string fileName = Path.GetFileNameWithoutExtension(path);
			int index = fileName.LastIndexOf('\\');
			if (index >= 0)
			{
				fileName = fileName.Substring(index + 1);
			}
			return fileName;
		}

		/// <summary>
		/// Int32.GetHashCode returns the value itself, so the numeric suffix is the same for every
		/// file and the key differs only by the upper-cased name. For example, "tiles" gives
		/// "MissionTILESgame" followed by that number.
		/// </summary>
		private string GetPass(string name)
		{
			int pass = int.MaxValue;
			pass = (pass / 2) - 10;
			pass = pass.GetHashCode();
			return "Mission" + name.ToUpper() + "game" + pass;
		}

		/// <summary>
		/// Data textures are grouped by Texture, so a texture shared by several entries is disposed
		/// once.
		/// </summary>
		public void Dispose()
		{
			foreach (var item in this.ItemsTextures.Values)
			{
				item.Texture.Dispose();
			}
			foreach (var item in this.DataTextures.Values.GroupBy(f => f.Texture))
			{
				item.Key.Dispose();
			}
			foreach (var item in this.Sounds.Values)
			{
				item.Sound.Dispose();
			}
		}
	}

	public static class TextureLoader
	{
		/// <summary>
		/// Both blend states are created on first use and reused by every later call.
		/// </summary>
		static BlendState blendAlpha;

		static BlendState blendColor;

		/// <summary>
		/// Decodes the texture, then redraws it in two passes onto a render
		/// target. The first pass writes only RGB, multiplied by source alpha; the second copies
		/// only alpha. The result is a premultiplied-alpha texture, and that render target is what
		/// the caller gets back.
		/// </summary>
		public static Texture2D LoadTextureFromStream(GraphicsDevice device, string fileName, string pass)
		{
			Texture2D texture = null;
			RenderTarget2D rt = null;

			using (Stream source = TitleContainer.OpenStream(fileName))
			using (var stream = new CypherStream(source, pass, 2048))
			{
				texture = Texture2D.FromStream(device, stream);
			}
			// The render target matches the decoded image's size.
			rt = new RenderTarget2D(device, texture.Width, texture.Height);
			device.SetRenderTarget(rt);
			device.Clear(Color.Black);

			if (blendColor == null)
			{
				blendColor = new BlendState();
				blendColor.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
				// Destination factors of zero make each pass overwrite rather than blend. Here RGB
				// becomes source colour times source alpha, so (255, 0, 0, 128) gives red of about
				// 128.
				blendColor.AlphaDestinationBlend = Blend.Zero;
				blendColor.ColorDestinationBlend = Blend.Zero;
				blendColor.AlphaSourceBlend = Blend.SourceAlpha;
				blendColor.ColorSourceBlend = Blend.SourceAlpha;
			}

			SpriteBatch spriteBatch = new SpriteBatch(device);
			spriteBatch.Begin(SpriteSortMode.Immediate, blendColor);
			spriteBatch.Draw(texture, texture.Bounds, Color.White);
			spriteBatch.End();

			if (blendAlpha == null)
			{
				blendAlpha = new BlendState();
				blendAlpha.ColorWriteChannels = ColorWriteChannels.Alpha;
				blendAlpha.AlphaDestinationBlend = Blend.Zero;
				blendAlpha.ColorDestinationBlend = Blend.Zero;
				// The second pass copies alpha unchanged, so the example pixel ends as about (128,
				// 0, 0, 128).
				blendAlpha.AlphaSourceBlend = Blend.One;
				blendAlpha.ColorSourceBlend = Blend.One;
			}

			spriteBatch.Begin(SpriteSortMode.Immediate, blendAlpha);
			spriteBatch.Draw(texture, texture.Bounds, Color.White);
			spriteBatch.End();
			spriteBatch.Dispose();
			// Only the render target survives; the decoded texture is disposed.
			texture.Dispose();

			// Restores the back buffer so that later drawing no longer goes into the new texture.
			device.SetRenderTarget(null);

			return rt;
		}
	}
}
