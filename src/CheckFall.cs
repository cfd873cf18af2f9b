using System;
using System.Linq;

namespace MissionLib
{
	public static class CheckFall
	{
		/// <summary>
		/// Try to fall
		/// </summary>
		/// <param name="elapsedTimeSeconds">Time, passed from last move, in seconds</param>
		/// <returns>True if fall is successfully</returns>
		public static bool TryFall(Sprite item, bool impact, float elapsedTimeSeconds)
		{
			// Only idle, living sprites with the Falls property may start a new fall.
			if (!item.Move.Move && !item.IsDeath)
			{
				if (item.Item.Properties.Falls)
				{
					// Vector of gravity for this item
					Position gForItem = item.Item.Properties.Fall_Antigravity ?
						item.Game.Level.GravityForItemsInvert :
						item.Game.Level.GravityForItems;

					// Fall in gravity direction
					Position nextPos = item.Pos + gForItem;

					MapCell cell = item.Game.Map.Cell(nextPos);
					// Every occupant of the cell below must let the item pass, otherwise it stops.
					// Kills and destructions shrink the list, which is why the index is stepped
					// back after them.
					for (int i = 0; i < cell.References.Count; i++)
					{
						Sprite ref_i = cell.References[i];

						// How mutch it leaves to this pos or enters in this pos
						float howLeft = ref_i.HowMutchIsHere(nextPos);

						if (ref_i is SpritePlayer)
						{
							// A player counts as "here" when walking in or still more than 45% in
							// the cell.
							bool comming = ref_i.Comming(nextPos) || howLeft > 0.45;
							// Killing
							if (impact && item.Item.Properties.Falls_Kills && comming)
							{
								// Player is coming to my cell - do delayed killction
								if (ref_i.Comming(nextPos) && howLeft < 0.5f)
								{
									// An immortal player walking underneath stops the fall without
									// any countdown.
									if (ref_i.Game.Property.Immortality)
										return false;

									// Example: 0.5 s per cell, howLeft 0.3, Fall_Speed 1 gives
									// 0.5*0.7*0.45/1 = 0.1575 s.
									float avg = (1f + item.Item.Properties.Fall_Speed) / 2f;
									ref_i.SetExplodeCountDown(
										item.Game.SpeedSecondsPerCell * (1 - howLeft) * 0.45f / avg);
								}
								// Kill player
								else if (((SpritePlayer)ref_i).Kill())
								{
									// Kill one player
									--i;
									// It may be killed by pacman mines
									if (item.IsDeath) return false;
								}
								else return false;
							}
							else if (!impact || comming || !ref_i.Leaving(nextPos))
							{
								return false;
							}
						}
						else // Not player
						{

							// Killing
							if (impact && item.Item.Properties.Falls_Kills && ref_i.Item.Properties.Murder)
							{
								// A killing item landing on a deadly object explodes it, but only
								// when the player kill took effect.
								if (item.Game.Player.Kill())
								{
									ref_i.Explode();
									--i;
								}

								// May be by pacman mines
								if (item.IsDeath) return false;
								if (ref_i.IsDeath) continue;
							}

							// Kill Dracon
							if (ref_i.Item.Properties.Brute)
							{
								// Dracon is coming to my cell or me comming to him (opposit direction) (or close)
								bool comming = ref_i.Comming(nextPos) ||
									(gForItem != ref_i.Move.Direction && howLeft > 0.2f) ||
									howLeft > 0.5f;

								// Hit my killable positions
								if (impact && item.Item.Properties.Falls_Kills && comming)
								{
									// Dracon is coming to my cell - do delayed killction
									if (ref_i.Comming(nextPos) && howLeft < 0.5f && ref_i.Item.Properties.Explosive)
									{
										float avg = (
											ref_i.Item.Properties.Brute_Speed +
											item.Item.Properties.Fall_Speed) / 2f;
										ref_i.SetExplodeCountDown(
											item.Game.SpeedSecondsPerCell * (1 - howLeft) * 0.45f / avg);
									}
									// Dracon running anywhere
									else if (((SpriteItemBrute)ref_i).Kill())
									{
										--i;
										if (item.IsDeath) return false;
									}
									else return false;
								}
								else if (!impact || comming || !ref_i.Leaving(nextPos))
									return false;
							}
							else //not dracon
							{
								// Detonation
								if (impact && item.Item.Properties.Falls_Detonate && ref_i.Item.Properties.Explosive && ref_i.Item.Properties.Explosive_Fallout)
								{
									// Explosives detonate when idle, arriving, or still more than
									// 20% in the cell.
									if (!ref_i.Moving || ref_i.Comming(nextPos) || howLeft > 0.2f)
									{
										ref_i.Explode();
										--i;
										// May be by pac-mines
										if (item.IsDeath) return false;
										continue;
									}
								}

								// Hard push
								if (!ref_i.Moving)
								{
									if (item.Item.Properties.Fall_Fail && ref_i.Item.Properties.Hard_Push.AllowFromDirection(gForItem))
									{
										// falls on firbiden boom
										if (ref_i.Item.Properties.Hard_Push_Enter_Impact && impact || // With impact right hand
											(ref_i.Item.Properties.Hard_Push_Enter_Himself && // At time falling
											((SpriteItemFall)item).CanFail((SpriteItem)ref_i, elapsedTimeSeconds)))
										{
											// Destroying me (2 typs: immediately and with destroy action)
											if (ref_i.Item.Properties.Hard_Push_DestroyThis)
											{
												ref_i.Destroy();
												--i;
												continue;
											}
											else
											{
												// Correct layer to on top of
												item.Zindex = cell.References[i].Zindex + (cell.References[i].Item.Properties.Hard_Push_OnTop ? -1 : 1) * 1e-5f;

												// Destroying him
												if (ref_i.Item.Properties.Hard_Push_DestroyHim && ((ref_i is SpriteItem)))
												{
													ref_i.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, ref_i.Pos);
													// Destroying me
													if (ref_i.Item.Properties.Hard_Push_DestroyHim_Immediately)
													{
														// The item is removed at once, so the fall is not
														// started.
														item.Destroy();
														return false;
													}
													
													// Destroying after me move
													((SpriteItem)item).DestroyAfterMove = true;
													continue;
												}
												// Shift
												else if (ref_i.Item.Properties.Hard_Push_Shift ||
													ref_i.Item.Properties.Hard_Push_Transport)
												{
													if (ref_i.Item.Properties.Hard_Push_FreeRequired)
													{
														Position target = nextPos + gForItem;
														if (item.Item.Properties.Hard_Enter_Transport)
														{
															SpriteItem sitem = ((SpriteItem)item).GetImmediateBrother();
															if (sitem != null)
																target = sitem.Pos + gForItem;
														}
														// With FreeRequired, transport happens only when the
														// cell past the pusher is empty.
														if (item.Game.Map.Cell(target).References.Count == 0)
														{
															item.Transporter = ref_i as SpriteItem;
															ref_i.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, ref_i.Pos);
														}
														else return false;
													}
													else
													{
														item.Transporter = ref_i as SpriteItem;
														ref_i.Item.Sounds.PlaySound(SoundAction.Action, item.Game.Player.Pos, ref_i.Pos);
													}
													continue;
												}
											}
										} // can fail
									} // fall fail

									// Slide or another pop - up
									if (item.Item.Properties.Slides.AllowToDirection(gForItem) &&
										ref_i.Item.Properties.Slides.AllowFromDirection(gForItem))
										if (ref_i.Item.Properties.Slides_Clockwise &&
											StartSlide(item, gForItem, true)) return true;
										else if (ref_i.Item.Properties.Slides_UnClockwise &&
											StartSlide(item, gForItem, false)) return true;
								} //not moving

								// Any other occupant stops the fall.
								return false;
							} //not dracon
						} //not player
					} // foreach reference

					// Nothing can stop this item - do to fall
					StartFall(item, nextPos, gForItem);
					return true;
				}
			}

			return false;
		}

		private static bool StartSlide(Sprite item, Position direction, bool clockwise)
		{
			// The slide needs both the side cell and the diagonal cell to be empty. Both are
			// reserved before the move starts, so other sprites see them as taken.
			Position middle = item.Pos + direction.RotateAround(clockwise, 0);
			if (item.Game.Map.Cell(middle).References.Count > 0) return false;

			Position slide = direction.RotateAround(clockwise, 1);
			Position newtarget = item.Pos + slide;
			if (item.Game.Map.Cell(newtarget).References.Count == 0)
			{
				item.AddReference(middle);
				item.AddReference(newtarget);
				item.Move.SlideMiddlePos = middle;
				item.Move.StartMoveAnimation(slide, clockwise);
				item.Move.StartMove(slide, MoveType.Slide, clockwise);

				return true;
			}
			return false;
		}

		private static void StartFall(Sprite item, Position newPos, Position direction)
		{
			// The target cell is reserved before the move starts, so other checks in the same
			// frame see it as taken.
			item.AddReference(newPos);
			item.Move.StartMoveAnimation(direction);
			item.Move.StartMove(direction, MoveType.Fall);
		}
	}
}
