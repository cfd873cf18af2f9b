/*
 * Runs a synchronization of game data from a text screen and reports how it ends. A "sync" button
 * command sets the synchronizing flag and starts Sources.Scores.Synchronization(). Each Update
 * then polls SynchronizationState until it reaches an end state. A finished, failed or cancelled
 * run either shows a message dialog or ends quietly. While the run is still going, DrawDialogs
 * shows a prompt that matches the current state.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace MissionLib
{
	/// <summary>
	/// Synchronize game data with web account
	/// </summary>
	public class SyncGame : TextScreen
	{
		/// <summary>
		/// Shared by Update and DrawDialogs: true from the sync command until the state reaches an
		/// end.
		/// </summary>
		private bool synchronizing;
		
		#region Update and Draw

		public override void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
		{
			touchs.Offset.Y = offsetY;

			// While a dialog is open, only the dialog gets input and base.Update is skipped.
			if (Sources.MessageDialog.Showed) // Dialog
			{
				Sources.MessageDialog.Update(gameTime, keyState, touchs);
			}
			else // Not dialog
			{
				if (synchronizing)
				{
					// Cleared first; the default branch sets it again for states still in
					// progress, so polling goes on each frame.
					synchronizing = false;
					switch (Sources.Scores.SynchronizationState)
					{
						case SyncState.DownloadingError:
							Sources.MessageDialog.Show("Data downloading failed", Sources.Scores.SyncErrorMessage);
							break;

						case SyncState.PasswordCancelled:
							Sources.MessageDialog.Show("Process was cancelled", "No valid password was entered");
							break;

						case SyncState.NoData:
							Sources.MessageDialog.Show("No data", "No data for synchronization was found");
							break;

						case SyncState.PasswordOk:
							Sources.MessageDialog.Show("Synchronization completed", "Synchronization was completed successfully");
							break;

						case SyncState.None:
						case SyncState.CodeCancelled:
							break;

						default: // Work in progress...
							synchronizing = true; // Wait another cycle
							break;
					}
					// Remove buttons if it was pressed
					keyState.Enter = false;
					keyState.Space = false;
					keyState.Exit = false;
				}

				// Enter, Space and Exit were cleared above on each polling frame, so base.Update
				// never acts on them during a sync.
				base.Update(gameTime, keyState, touchs);
			}
		}

		protected override void DrawDialogs(GameTime gameTime)
		{
			base.DrawDialogs(gameTime);

			if (Sources.MessageDialog.Showed)
			{
				Sources.MessageDialog.Draw(gameTime, new RectangleF(ViewRect), 1f);
			}
			else if (synchronizing)
			{
				// Only the four in-progress states set a prompt; any other state leaves it empty,
				// so nothing is drawn.
				string message = string.Empty;
				switch (Sources.Scores.SynchronizationState)
				{
					case SyncState.CodeEntering:
						message = "Enter your synchronization code...";
						break;
					case SyncState.DownloadingData:
						message = "Downloading synchronization data...";
						break;
					case SyncState.PasswordEntering:
						message = "Enter password from your web account...";
						break;
					case SyncState.PasswordWrong:
						message = "Invalid password, please try it again...";
						break;
				}

				if (!string.IsNullOrEmpty(message))
					Sources.TableBig.DrawString(message, Sources.SpriteBatch, Sources.Fonts[FontType.Pause], new RectangleF(ViewRect));
			}
		}

		#endregion

		#region Handle any commands
		
		protected override void DoButtonCommand(string command)
		{
			base.DoButtonCommand(command);

			if (command == "sync")
			{
				synchronizing = true;
				Sources.Scores.Synchronization();
			}
		}

		#endregion
	}
}
