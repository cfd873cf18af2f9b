using System;

namespace MissionLib
{
	public static class CheckShift
	{
		/// <summary>
		/// Try to start shift to this direction if allowed
		/// and if there is no more than one item in newPos
		/// </summary>
		/// <param name="direction">Direction to shift</param>
		/// <param name="onlyTest">Not change and destroy anything</param>
		/// <returns>True if started</returns>
		public static bool StartShift(SpriteItem item, Position direction, bool onlyTest, bool fakeShift)
		{
			Position newPos = item.Pos + direction;
			return StartShift(item, newPos, direction, onlyTest, fakeShift);
		}
		
		/// <summary>
		/// Try to start shift to this direction if allowed
		/// and if there is no more than one item in newPos
		/// </summary>
		/// <param name="newPos">Target point</param>
		/// <param name="direction">Direction for shifting</param>
		/// <param name="onlyTest">Not change and destroy anything</param>
		/// <param name="fakeShift">No shift, only more reference and move actions</param>
		/// <returns>True if started</returns>
		private static bool StartShift(SpriteItem item, Position newPos, Position direction, bool onlyTest, bool fakeShift)
		{
			// If not on move
			if (!item.Move.Move)
				// If thing allow shift
				if (fakeShift || item.Item.Properties.Shift.AllowFromDirection(direction))
				{
					MapCell newCell = item.Game.Map.Cell(newPos);

					if (newCell.References.Count == 0)
					{
						if (!onlyTest)
							DoShift(item, newPos, direction, fakeShift);
						return true;
					}
					else
					{
						// First pass only checks, so a refusal returns before any occupant is
						// changed; the second pass then applies the effects.
						foreach (Sprite opponent in newCell.References)
						{
							// Sprites that are leaving and less than 30% still in the cell do not
							// count.
							if (opponent.Moving &&
								opponent.Leaving(newPos) &&
								opponent.HowMutchIsHere(newPos) < 0.3f)
								continue;

							if (opponent is SpritePlayer)
								return false;

							// Kill it (player or monster)
							if (item.Item.Properties.Murder &&
								(	opponent.Item.Properties.Kills.AllowFromDirection(direction) ||
									(opponent.Item.Properties.Brute && opponent.Item.Properties.Brute_Killer)))
							{
								// Kill operation is done in real remove time
								if (onlyTest && !item.Game.Property.Immortality)
									continue;

								if (item.Game.Player.Kill())
								{
									item.Explode();
									return false;
								}
							}

							// Transparent hard crate think: if go to TNT (shift penetration) than continue shift, else do not
							if (!item.Item.Properties.Shift_Penetration.AllowToDirection(direction) ||
								!opponent.Item.Properties.Hard_Pierce.AllowFromDirection(direction))
							{
								if (item.Item.Properties.Shift_Push &&
									opponent.Item.Properties.Hard_Push.AllowFromDirection(direction))
								{
									if (opponent.Item.Properties.Hard_Push_DestroyHim ||
										opponent.Item.Properties.Hard_Push_DestroyThis)
										continue;

									if (opponent.Item.Properties.Hard_Push_Shift ||
										opponent.Item.Properties.Hard_Push_Transport)
									{
										if (opponent.Item.Properties.Hard_Push_FreeRequired)
										{
											// Checks that the shifted item could carry on one more
											// step past the pusher cell, as a test only.
											Position target = newPos + direction;
											if (item.Item.Properties.Hard_Enter_Transport)
											{
												SpriteItem sitem = item.GetImmediateBrother();
												if (sitem != null)
													target = sitem.Pos + direction;
											}
											if (StartShift(item, target, direction, true, false))
											{
												if (!onlyTest) opponent.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, opponent.Pos);
												continue;
											}
											else return false;
										}
										else
										{
											if (!onlyTest) opponent.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, opponent.Pos);
											continue;
										}
									}
								}
								
								// In case of unsuccessful attempt to push out an object
								return false;
							}
						}

						// A test never reaches the second pass, so nothing is destroyed or moved.
						if (onlyTest) return true; // function was called to check shifting

						// Real shift operation (only exist shifting items here)
						for (int i = 0; i < newCell.References.Count; i++)
						{
							Sprite opponent = newCell.References[i];
							// Remove opponent if coming: killing or transporting
							if (opponent.Moving &&
								opponent.Leaving(newPos) &&
								opponent.HowMutchIsHere(newPos) < 0.3f)
								continue;

							// Only things can be pushed
							if (opponent is SpritePlayer)
								continue;

							// Transparent hard crate think: if go to TNT (shift penetration) than continue shift, else do not
							if (item.Item.Properties.Shift_Penetration.AllowToDirection(direction) &&
								opponent.Item.Properties.Hard_Pierce.AllowFromDirection(direction))
							{
								// Kill it
								if (opponent.Item.Properties.Murder && item.Game.Player.Kill())
								{
									opponent.Explode();
									--i;
									if (item.IsDeath) return false;
								}
								else // Auto kill by penetratoin
								{
									item.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, opponent.Pos);
									// The occupant is removed from the list, so the index steps
									// back.
									newCell.References[i--].Destroy();
								}
							}
							else if (item.Item.Properties.Shift_Push &&
								opponent.Item.Properties.Hard_Push.AllowFromDirection(direction))
							{
								// Destroy it!
								if (opponent.Item.Properties.Hard_Push_DestroyHim)
								{
									opponent.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, opponent.Pos);
									// Destroying me
									if (opponent.Item.Properties.Hard_Push_DestroyHim_Immediately)
									{
										// A murderous item also takes the player with it when
										// destroyed at once.
										if (item.Item.Properties.Murder) item.Game.Player.Kill();
										item.Destroy();
										return false;
										
									}

									// Destroying after me move
									item.DestroyAfterMove = true;
								}

								// Destroy it
								if (opponent.Item.Properties.Hard_Push_DestroyThis)
									newCell.References[i--].Destroy();

								// Transport it
								else
								{
									if (opponent.Item.Properties.Hard_Push_Shift ||
										opponent.Item.Properties.Hard_Push_Transport)
										item.Transporter = opponent as SpriteItem;

									// Correct layer to on top of
									item.Zindex = opponent.Zindex + (opponent.Item.Properties.Hard_Push_OnTop ? -1 : 1) * 1e-5f;
								}
							}
						}

						// Do it!
						DoShift(item, newPos, direction, fakeShift);
						return true;
					}
				}
			return false;
		}

		private static void DoShift(SpriteItem item, Position newPos, Position direction, bool fakeShift)
		{
			// Reserves the target cell before the animation starts.
			item.AddReference(newPos);
			item.Move.StartMoveAnimation(direction);
			item.Move.StartMove(direction, MoveType.Shift);
			if (!fakeShift)
				item.Item.Sounds.PlaySound(SoundAction.Shift);
		}
	}
}
