using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


namespace MissionLib
{
	public static class CheckCollisions
	{
		/// <summary>
		/// Check a cell for possibility to move to them
		/// </summary>
		/// <param name="direction">Direction for reactions</param>
		/// <returns>True if move</returns>
		public static bool CanPlayerMoveTo(SpritePlayer player, Position direction, bool onlyTest)
		{
			// Shortcut that looks up the cell one step from the player in the given direction.
			return CanPlayerMoveTo(player, player.Game.Map.Cell(player.Pos + direction), direction, onlyTest);
		}

		/// <summary>
		/// Check a cell for possibility to move to them
		/// </summary>
		/// <param name="onlyTest">Not change game data</param>
		/// <param name="target">Cell to enter</param>
		/// <param name="direction">Direction for reactions</param>
		/// <returns>True if move</returns>
		public static bool CanPlayerMoveTo(SpritePlayer player, MapCell target, Position direction, bool onlyTest)
		{
			// Empty cell
			if (target.References.Count == 0) return true;
			// Every live occupant must agree to the move; the first refusal stops the loop, so
			// earlier occupants may already have reacted (sounds, kills) when onlyTest is false.
			for (int i = 0; i < target.References.Count; i++)
			{
				// Dead sprites and the player are skipped; every other occupant is cast to
				// SpriteItem, so only items may share a cell here.
				if (target.References[i].IsDeath ||								// Dead objects
					(target.References[i] is SpritePlayer))					// Player himself			
					continue;

				if (!CanMoveTo(player, (SpriteItem)target.References[i], target.Pos, direction, onlyTest))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Check possibility to move to this cell
		/// </summary>
		/// <param name="target">Target cell</param>
		/// <param name="direction">Direction for reactions</param>
		/// <param name="onlyTest">True for onlyTest without make changes with items (sounds and events)</param>
		/// <returns>True if move</returns>
		public static bool CanMoveTo(SpritePlayer player, SpriteItem item, Position target, Position direction, bool onlyTest)
		{
			// An item can be entered only if its Hard_Enter allows this direction and the player
			// can pay its price.
			bool enter = item.Item.Properties.Hard_Enter.AllowFromDirection(direction) && player.Game.Property.HasMoney(item.Item.Properties);

			if (!item.Moving) // Static objects
			{
				// Check killing
				if (item.Item.Properties.Kills.AllowFromDirection(direction) && !onlyTest)
				{
					// An explosion more than 80% through its animation no longer kills, and the
					// player may walk in.
					if ((item is SpriteExplosion) && item.Move.FrameAnimationStatus > 0.8f)
					{
						// Пропустить игрока
						return true;
					}
					else if (player.Kill())
						return false;
				}

				// Check exit
				if (item.Item.Properties.Exit && (player.Game.Property.Diamond >= player.Game.Level.Diamonds))
				{
					// The exit lets the player in only once the collected diamonds reach the
					// level's requirement.
					return true;
				}

				// Check special
				if (!onlyTest)
					player.CheckSpecials(item, direction);

				// Check and Move this item
				if (!enter
					&& !item.StartShift(direction, true))
				{
					// Player Here
					if (!onlyTest)
						item.Item.Sounds.PlaySound(SoundAction.Touch);
					// The item is neither enterable nor pushable, so the player stays and only a
					// touch sound plays.
					return false;
				}

				if (enter) // no shift
				{
					// Hard enter shift
					if (item.Item.Properties.Hard_Enter_Shift ||
						item.Item.Properties.Hard_Enter_Transport)
					{
						// The cell the player lands in after passing through: one step beyond the
						// item, or, for a transport item, one step beyond its linked item.
						Position target1 = target + direction;
						if (item.Item.Properties.Hard_Enter_Transport)
						{
							SpriteItem sitem = item.GetImmediateBrother();
							if (sitem != null)
								target1 = sitem.Pos + direction;
						}
						List<Sprite> r = player.Game.Map.Cell(target1).References;
						if (item.Item.Properties.Hard_Enter_FreeRequired)
						{
							// Free cell required
							if (r.Count > 0 && !(r.Count == 1 && r[0].Moving && r[0].Leaving(target1) && r[0].HowMutchIsHere(target1) < 0.5))
							{
								if (!onlyTest)
									item.Item.Sounds.PlaySound(SoundAction.Touch);
								return false;
							}
						}
						else if (!CheckCollisions.CanPlayerMoveTo(player, item.Game.Map.Cell(target1), direction, true))
						{
							if (!onlyTest)
								item.Item.Sounds.PlaySound(SoundAction.Touch);
							return false;
						}
					}
				}
			} // !Moving

			// Do not leave test for moved items
			if (item.Moving)
			{
				// howLeft is the share of the moving sprite still in the target cell; 0.3 is the
				// usual threshold for "mostly gone".
				float howLeft = item.HowMutchIsHere(target);
				bool comming = item.Comming(target);

				if (item.Move.MoveType == MoveType.Slide)
				{
					// Скользящий падающий предмет убивает при сходе со своей позиции
					if (!onlyTest &&
						item.Item.Properties.Falls && item.Item.Properties.Falls_Kills &&
						item.Pos + item.Move.Direction == target && comming && (target - item.Move.SlideMiddlePos == direction.Invert()))
						if (player.Kill())
							return false;

					if (comming || howLeft > 0.3)
						return false;
				}
				else if (item.Move.MoveType == MoveType.Fall)
				{
					// No player in cell - falling things kill him
					if (comming && item.Item.Properties.Falls && item.Item.Properties.Falls_Kills)
					{
						// A falling item kills when the player steps against the fall direction,
						// or when the item is already more than 60% into the cell.
						if (item.Move.Direction.Invert() == direction || howLeft < 0.4)
						{
							// Player not leaving test
							if (onlyTest)
								return true;

							// Partial delayed explosion test for player
							if (!player.Game.Property.Immortality && comming && howLeft < 0.5f)
							{
								// Delay until the explosion scales with the remaining distance and
								// the mean of player speed 1 and fall speed. Example: 0.5 s per
								// cell, howLeft 0.2, Fall_Speed 2 gives 0.5*0.8*0.45/1.5 = 0.12 s.
								float avg = (1f + item.Item.Properties.Fall_Speed) / 2f;
								player.SetExplodeCountDown(
									item.Game.SpeedSecondsPerCell * (1 - howLeft) * 0.45f / avg);
								return true;
							}

							// GameOver explosion test and execute
							else if (player.Kill())
								return false;
						}
					}
					if (comming || howLeft > 0.3) return false;
				}
				else if (item.Move.MoveType == MoveType.Move)
				{
					if (comming || howLeft > 0.3)
					{
						// A killer brute in the way kills the player and then dies itself, only if
						// the kill took effect.
						if (item.Item.Properties.Brute && item.Item.Properties.Brute_Killer)
							if (!onlyTest)
								if (player.Kill())
									((SpriteItemBrute)item).Kill();
						return false;
					}
				}

				// An enterable moving item is not a blocker; it only blocks when it is not
				// enterable and is arriving or mostly still there.
				if (!enter)
				{
					if (comming || howLeft > 0.3)
					{
						// No touch sound when the item is being shifted in the same direction the
						// player walks.
						if (!onlyTest)
							if (item.Move.MoveType != MoveType.Shift ||
								item.Move.Direction != direction)
								item.Item.Sounds.PlaySound(SoundAction.Touch);
						return false;
					}
						
				}
			}

			return true;
		}

		/// <summary>
		/// Check possibility for brute to move to this cell
		/// </summary>
		/// <param name="target">Target cell</param>
		/// <param name="direction">Direction for reactions</param>
		/// <param name="onlyTest">True for onlyTest without make changes with items (sounds and events)</param>
		/// <returns>True if move</returns>
		public static bool CanMoveTo(SpriteItemBrute brute, Sprite item, Position target, Position direction, bool onlyTest)
		{
			if (brute.IsDeath) return false;

			// With player
			if (item is SpritePlayer)
			{
				// The player is leaving this cell and is at most half still there, so the brute
				// may follow.
				if (item.Moving && !item.Comming(target) && item.HowMutchIsHere(target) <= 0.5)
					return true;

				// Check killing
				if (brute.Item.Properties.Brute_Killer)
				{
					if (!onlyTest)
					{
						if (((SpritePlayer)item).Kill())
							brute.Kill();
					}
					else if (!item.Game.Property.Immortality)
						return true;
				}
				return false;
			}

			// Check killing
			if (brute.Item.Properties.Brute_Killer && item.Item.Properties.Murder)
			{
				if (!onlyTest)
				{
					if (item.Game.Player.Kill())
						item.Explode();
				}
				else if (!item.Game.Property.Immortality)
					return true;

				// Killing the player may also have destroyed the brute.
				if (brute.IsDeath) return false;
			}

			// A brute may enter an item whose EffectOnBrute_Enter allows this direction, or one
			// whose id is in its own move-on list.
			bool enter = item.Item.Properties.EffectOnBrute_Enter.AllowFromDirection(direction) ||
				(brute.Item.Properties.Brute_MoveOnOthers &&
				brute.Item.Properties.Brute_MoveOnOthers_Items.Contains(item.Item.Id));

			if (!item.Moving) // Static objects
			{
				// Check killing
				if (item.Item.Properties.EffectOnBrute_Kill.AllowFromDirection(direction))
				{
					if (onlyTest)
						return true;

					if (brute.Kill())
						return false;
				}

				if (!enter) return false;

				// Hard enter
				if (item.Item.Properties.EffectOnBrute_Enter_Shift ||
					item.Item.Properties.EffectOnBrute_Enter_Transport)
				{
					Position target1 = target + direction;
					if (item.Item.Properties.EffectOnBrute_Enter_Transport)
					{
						SpriteItem sitem = ((SpriteItem)item).GetImmediateBrother();
						if (sitem != null)
							target1 = sitem.Pos + direction;
					}
					List<Sprite> r = brute.Game.Map.Cell(target1).References;
					if (item.Item.Properties.EffectOnBrute_Enter_FreeRequired)
					{
						// Free cell required
						if (!brute.Item.Properties.Brute_MoveOnOthers && r.Count > 0)
							return false;
						// A brute that moves on others needs a landing cell with no more than one
						// sprite that it may move on; an empty cell counts only when its list
						// holds "NULL".
						if (	brute.Item.Properties.Brute_MoveOnOthers && (
								r.Count > 1 ||
								(r.Count == 0 && !brute.Item.Properties.Brute_MoveOnOthers_Items.Contains("NULL")) ||
								(r.Count == 1 && !brute.Item.Properties.Brute_MoveOnOthers_Items.Contains(r[0].Item.Id))))
							return false;
					}
					else return true;
				}
			}

			// Do not leave test for moved items
			if (item.Moving)
			{
				float howLeft = item.HowMutchIsHere(target);
				bool comming = item.Comming(target);

				if (item.Move.MoveType == MoveType.Slide)
				{
					// Скользящий падающий предмет убивает при сходе со своей позиции
					if (item.Item.Properties.Falls && item.Item.Properties.Falls_Kills &&
						item.Pos + item.Move.Direction == target && comming && (target - item.Move.SlideMiddlePos == direction.Invert()))
						if (brute.Kill())
							return false;

					if (comming || howLeft > 0.3)
						return false;
				}
				else if (item.Move.MoveType == MoveType.Fall)
				{
					// No brute in cell - falling things kill him
					if (comming && item.Item.Properties.Falls && item.Item.Properties.Falls_Kills)
					{
						if (item.Move.Direction.Invert() == direction || howLeft < 0.4)
						{
							// Brute not leaving test
							if (onlyTest)
								return true;

							// Partial delayed explosion test for brute
							if (comming && howLeft < 0.5f && brute.Item.Properties.Explosive)
							{
								// Same delay formula as for the player, but the brute's own speed
								// replaces the player's speed of 1.
								float avg = (
									brute.Item.Properties.Brute_Speed +
									item.Item.Properties.Fall_Speed) / 2f;
								brute.SetExplodeCountDown(
									item.Game.SpeedSecondsPerCell * (1 - howLeft) * 0.45f / avg);
								return true;
							}

							// Kill explosion test and execute
							else if (brute.Kill())
								return false;
						}
					}
					if (comming || howLeft > 0.3) return false;
				}
				else if (item.Move.MoveType == MoveType.Move)
				{
					if ((comming || howLeft > 0.3) && item.Item.Properties.Brute)
						return false;
				}

				// Non-enterable moving items block while arriving or still more than 30% in the
				// cell.
				if (!enter && (comming || howLeft > 0.3)) return false;
			}

			return true;
		}
	}
}
