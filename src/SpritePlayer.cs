/*
 * Drives the player sprite. Update takes the frame's KeysState, rewrites its arrow when the Arrows
 * or Bike effects are active, and CheckKeys turns it into a gravity fall, a step, or a bomb or
 * stone drop. A step goes through StartMoveTo and CanMoveTo, which walk the sprites in the target
 * cell to handle exits, killers, specials, pickups, shifts and transport. When a move ends,
 * MoveFinished either carries the player on with a transporter or checks the keys again, so
 * walking continues without waiting for the next Update.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace MissionLib
  {
  public class SpritePlayer : Sprite
    {
    /// <summary>
    /// Keeps the KeysState passed to the last Update, so MoveFinished can act on it between
    /// Updates. Because KeysState is a class, the arrow rewrites below change the caller's object
    /// too.
    /// </summary>
    private KeysState keysState;
    
    /// <summary>
    /// Set once in the constructor from the level's player gravity.
    /// </summary>
    private bool isGravity;
    
    /// <summary>
    /// The arrow of the last step attempt that failed. While that same arrow stays held, another
    /// attempt is made only if CheckCollisions allows it. The field is reset after a successful
    /// step, when no arrow is held, or while a move is in progress.
    /// </summary>
    private MoveKey lastMoveKey;
    
    /// <summary>
    /// Direction the bike keeps driving when no arrow is held; None until the bike first picks one.
    /// </summary>
    private MoveKey bikeKey;

    public SpritePlayer(GameData gameData, ItemData item, Position position) : base (gameData, item, position)
      {
      Zindex = 0.5f;
      this.isGravity = gameData.Level.GravityForPlayer!= Position.Zero;
      this.lastMoveKey = MoveKey.None;
      }

    public bool Kill()
      {
      return Kill(false);
      }

    /// <summary>
    /// An already dead player counts as killed. Immortality blocks the kill unless force is set. An
    /// explosive player explodes instead of being destroyed.
    /// </summary>
    public bool Kill(bool force)
      {
      if (IsDeath) return true;
      if (Game.Property.Immortality && !force) return false;
      if (Item.Properties.Explosive) Explode();
      else Destroy();
      Item.Sounds.PlaySound(SoundAction.Destroy);
      return true;
      }

    public override void Destroy()
      {
      base.Destroy();
      }

    /// <summary>
    /// The arrow reversal runs before the bike handling, so the bike remembers the reversed
    /// direction. Once Game.Finish is set, keys are ignored, but the base update still runs.
    /// </summary>
    public virtual void Update(GameTime gameTime, KeysState keysState)
			{
			if (this.IsDeath)
				{
				return;
				}
			
			this.keysState= keysState;
			if (Game.Property.Arrows)
			  DoArrowsKeysManipulation();
			if (Game.Property.Bike)
			  DoBikeKeysManipulation();
			if (!Game.Finish)
				{
				CheckKeys(false);
				}
			base.Update(gameTime);
			}
    
    /// <summary>
    /// Swaps the held arrow with its opposite: Up and Down, Left and Right.
    /// </summary>
    private void DoArrowsKeysManipulation()
      {
		  if (keysState.Arrow != MoveKey.None)
			  {
				if (keysState.Arrow == MoveKey.Up)
				    keysState.Arrow= MoveKey.Down;
				else if (keysState.Arrow == MoveKey.Down)
				    keysState.Arrow= MoveKey.Up;
				else if (keysState.Arrow == MoveKey.Left)
				    keysState.Arrow= MoveKey.Right;
				else if (keysState.Arrow == MoveKey.Right)
				    keysState.Arrow= MoveKey.Left;
				}
      }

    /// <summary>
    /// The bike replays its stored direction while no arrow is held, and any new arrow replaces it.
    /// On the first call with no arrow held, the current move direction is used. For example,
    /// pressing Right once and releasing it leaves Right in the arrow on every later frame.
    /// </summary>
    private void DoBikeKeysManipulation()
      {
			if (this.bikeKey == MoveKey.None)
			  {
				this.bikeKey= keysState.Arrow;
				if (this.bikeKey == MoveKey.None) this.bikeKey= this.Move.Direction.ToMoveKey();
				}
      if (this.keysState.Arrow == MoveKey.None)
        this.keysState.Arrow= this.bikeKey;
      else
        this.bikeKey= this.keysState.Arrow;
      }

    /// <summary>
    /// Acts only when the player is not already moving. A gravity fall is tried first, and if it
    /// starts a move the arrow is ignored this time. The move animation starts toward the arrow
    /// even when the step itself fails.
    /// </summary>
    private void CheckKeys(bool moveFinished)
			{
			if (!this.IsDeath)
				{
				if (!this.Move.Move)
					{
					if (this.isGravity)
					  DoGravityFall(moveFinished);
					
					if (!this.Move.Move)
						{
						if (this.keysState.Arrow != MoveKey.None)
							{
							Position direction= Position.FromMoveKey(this.keysState.Arrow);
							
							this.Move.StartMoveAnimation(direction);
							
							// A new arrow always gets a step attempt. After a failure, holding the
							// same arrow retries only when CanPlayerMoveTo, called with its last
							// argument true, agrees.
							if (this.lastMoveKey != this.keysState.Arrow || CheckCollisions.CanPlayerMoveTo(this, direction, true))
							  {
									if (StartMoveTo(direction, this.keysState.Shift))
										{
										this.Move.StartMove(direction, MoveType.Move);
										// Only successful steps are counted; falls and transport
										// are not.
										this.Game.Moves++;
										this.lastMoveKey= MoveKey.None;
										}
									else
									  this.lastMoveKey= this.keysState.Arrow;
  								}
							}
						else
						  {
							this.Move.StopMove();
							this.lastMoveKey= MoveKey.None;
						  }
						}
					}
				else
				  this.lastMoveKey= MoveKey.None;
				
  				// Drops are tried on every call while the key is held, whether or not the player
  				// is moving.
  				if (this.keysState.Bomb) TryPutBomb();
  				if (this.keysState.Stone) TryPutStone();
				}
			}

		/// <summary>
		/// Needs at least one bomb. If the player is leaving its cell and less than half of it
		/// remains there, the bomb goes into the next cell along the move direction. That cell must
		/// be empty or hold only this player. The bomb starts its action and a countdown of its
		/// Explosive_Epicenter_Delay, and null means nothing was placed.
		/// </summary>
		private SpriteItem TryPutBomb()
		  {
		  if (this.Game.Property.Bomb <= 0)
		    {
		    return null;
		    }

		  Position position= this.Pos;

		  if (this.Moving && Leaving(position) && HowMutchIsHere(position) < 0.5)
		    {
		    position= position + this.Move.Direction;
		    }

      MapCell cell= this.Game.Map.Cell(position);
      if (cell.References.Count == 0 || (cell.References.Count == 1 && ReferenceEquals(cell.References[0], this)))
        {
        SpriteItem bomb= (SpriteItem) this.Game.CreateSprite(this.Game.Sources.SpecialItems[SpecialItem.Bomb], position);
        bomb.Move.StartAction();
        bomb.SetExplodeCountDown(bomb.Item.Properties.Explosive_Epicenter_Delay);
        this.Game.Property.Bomb--;
        return bomb;
        }

      return null;
      }

		/// <summary>
		/// Follows the same placement rules as TryPutBomb, but the stone gets no countdown or
		/// action.
		/// </summary>
		private SpriteItem TryPutStone()
			{
			if (this.Game.Property.Stone <= 0)
				{
				return null;
				}

			Position position= this.Pos;

			if (this.Moving && Leaving(position) && HowMutchIsHere(position) < 0.5)
				{
				position= position + this.Move.Direction;
				}

			MapCell cell= this.Game.Map.Cell(position);
			if (cell.References.Count == 0 || (cell.References.Count == 1 && ReferenceEquals(cell.References[0], this)))
				{
        SpriteItem stone= (SpriteItem)this.Game.CreateSprite(this.Game.Sources.SpecialItems[SpecialItem.Stone], position);
        this.Game.Property.Stone--;
        return stone;
				}

			return null;
			}

    /// <summary>
    /// Riding a transporter, the player keeps moving in the same direction. With a
    /// Hard_Enter_Transport item that has a brother sprite, the player is first moved to the
    /// brother's cell, and its map reference is moved along with it. If the onward move cannot
    /// start, the player is killed with force, so immortality does not help. Without a transporter,
    /// the keys are checked again, with moveFinished true only after a walking move and not after a
    /// fall.
    /// </summary>
    protected override void MoveFinished(Position startPos)
			{
			base.MoveFinished(startPos);

			if (this.Transporter != null)
				{
				// Игрок в транспорте:
				if (this.Transporter.Item.Properties.Hard_Enter_Transport)
				  {
				  SpriteItem brother= this.Transporter.GetImmediateBrother();
				  if (brother != null)
				    {
				    // The 0.00001 offset places the brother just above or just below the player,
				    // depending on Hard_Enter_OnTop.
				    brother.Zindex= this.Zindex + ((brother.Item.Properties.Hard_Enter_OnTop) ? 1 : -1) * 0.00001f;
				    RemoveReference(this.Pos);
				    this.Move.StartPos= brother.Pos;
				    AddReference(this.Pos);
				    }
				  }
				
  			this.Transporter= null;
  			if (StartMoveTo(this.Move.Direction, false))
  				{
  				this.Move.StartMove(this.Move.Direction, MoveType.Move);
  				}
  			else 
  				{
          Kill(true);
  				}
				}
			else
				{
				CheckKeys(this.Move.MoveType == MoveType.Move);
				}
			}
    
    /// <summary>
    /// Refuses while a move is running. With shift the player acts on the neighbouring cell through
    /// CanMoveTo but never steps, so the result is false. The target must also fall inside
    /// IsInRect(1, 1, Width - 2, Height - 2). On success the target cell is reserved with
    /// AddReference before the caller starts the move.
    /// </summary>
    private bool StartMoveTo(Position direction, bool shift)
			{
			if (this.Move.Move)
				{
				return false;
				}

			Position start= this.Pos;
			Position target= start + direction;

			if (!CanMoveTo(target, direction, shift))
				{
				return false;
				}

			if (shift)
				{
				return false;
				}

			if (!target.IsInRect(1, 1, this.Game.Level.Width - 2, this.Game.Level.Height - 2))
				{
				return false;
				}
		
			AddReference(target);

			return true;
			}

    /// <summary>
    /// The detonator and the gravity inverter are checked independently, so one item can trigger
    /// both. Each fires only when entered through an allowed side and its StartAction succeeds. The
    /// inverter also flips the level's item gravity.
    /// </summary>
    public void CheckSpecials(SpriteItem item, Position direction)
      {
      if (item.Item.Properties.Special)
        {
        if (item.Item.Properties.Special_Detonator.AllowFromDirection(direction))
          {
          if (item.StartAction(false, false))
            {
            this.Game.Detonate();
            item.Item.Sounds.PlaySound(SoundAction.Action);
            }
          }
        if (item.Item.Properties.Special_GravityInvertor.AllowFromDirection(direction))
          {
          if (item.StartAction(true, false))
            {
            this.Game.SwitchGravity(item);
            item.Game.Level.GravityForItems= item.Game.Level.GravityForItems.Invert();
            item.Item.Sounds.PlaySound(SoundAction.Action);
            }
          }
        }
      }

    /// <summary>
    /// An empty cell passes at once, and a plain step must first pass the collision check. Each
    /// live, non-player sprite in the cell is then handled in turn. An exit, once enough diamonds
    /// are held, finishes the game and blocks the step. With shift, a killing sprite kills the
    /// player unless it is an explosion past 80% of its animation. A sprite that is still, or at
    /// least 30% inside the target, applies its pickup effect.
    /// </summary>
    private bool CanMoveTo(Position target, Position direction, bool shift)
			{
			MapCell cell= this.Game.Map.Cell(target);
			List<Sprite> references= cell.References;

			if (references.Count == 0)
			  return true;

      if (!shift && !CheckCollisions.CanPlayerMoveTo(this, cell, direction, false))
			  return false;
			
			for (int i= 0; i < references.Count; i++)
				{
				Sprite reference= references[i];

				if (reference.IsDeath)
					{
					continue;
					}

				if (reference is SpritePlayer)
				  continue;

        if (reference.Item.Properties.Exit && this.Game.Property.Diamond >= this.Game.Level.Diamonds)
					{
					this.Game.Finish= true;
					reference.Item.Sounds.PlaySound(SoundAction.Enter);
					return false;
					}

				if (shift)
				  {
				  if (reference.Item.Properties.Kills.AllowFromDirection(direction))
				    {
				    if (reference is SpriteExplosion && reference.Move.FrameAnimationStatus > 0.8f)
				      continue;
				    if (Kill())
				      return false;
				    }

				  CheckSpecials(reference as SpriteItem, direction);
				  }

				if (!this.ExplosiveCountdown && (!reference.Moving || reference.HowMutchIsHere(target) >= 0.3) && (!shift || CheckCollisions.CanPlayerMoveTo(this, cell, direction, true)))
					{
					bool changed= this.Game.Property.ChangeByItem(reference.Item.Properties);
					CheckDiamondsLimit();

					// The enter sound is skipped when a property-changing item altered nothing,
					// for example a set-mode item that gives the same counts.
					if (!reference.Item.Properties.Hard_Enter_ChangeProperty || changed)
					  {
					  reference.Item.Sounds.PlaySound(SoundAction.Enter);
					  }

					if (reference.Item.Properties.Hard_Enter_Drop)
					  {
					  reference.Destroy();
					  // Destroy is expected to remove the sprite from this references list, so
					  // stepping back revisits the index now holding the next sprite.
					  i--;
					  continue;
					  }
					else if (reference.Item.Properties.Hard_Enter_Transformation)
					  {
					  reference.Destroy();
					  Sprite newReference= this.Game.CreateSprite(reference.Item.Properties.Hard_Enter_Transformation_To, reference.Pos);
					  newReference.Move.Update(0);
					  i--;
					  continue;
					  }
					}

				// A still sprite that cannot be pushed, but is marked as shiftable or as a
				// transport, becomes the player's transporter and is layered just above or below
				// the player.
				if (!reference.Moving && !((SpriteItem) reference).StartShift(direction, false))
					{
					if (reference.Item.Properties.Hard_Enter_Shift || reference.Item.Properties.Hard_Enter_Transport)
						{
						reference.Zindex = this.Zindex + ((reference.Item.Properties.Hard_Enter_OnTop) ? 1 : -1) * 0.00001f;
						this.Transporter = (SpriteItem) reference;
						}
					}
				}

			return true;
			}

		/// <summary>
		/// Acts only when the diamond goal state differs from ExitOpen, so it runs once each time
		/// the goal is crossed in either direction. Every exit gets StartAction with the old
		/// ExitOpen value, the nearest exit plays Open or Close (the first one found wins a tie),
		/// and then ExitOpen is updated. With 10 diamonds needed, going from 9 to 10 opens the
		/// exits.
		/// </summary>
		private void CheckDiamondsLimit()
			{
			bool reach= (this.Game.Property.Diamond >= this.Game.Level.Diamonds);
      if ((!this.Game.Property.ExitOpen && reach) || (this.Game.Property.ExitOpen && !reach))
				{
				SpriteItem nearestExit= null;
				foreach (SpriteItem exit in this.Game.Sprites)
				  if (exit.Item.Properties.Exit)
				    {
				    exit.StartAction(this.Game.Property.ExitOpen, true);
					  if (nearestExit != null && this.Pos.Distance(exit.Pos) >= this.Pos.Distance(nearestExit.Pos))
					    continue;
					  nearestExit= exit;
				    }
         if (nearestExit != null)
           nearestExit.Item.Sounds.PlaySound((reach) ? SoundAction.Open : SoundAction.Close);
         this.Game.Property.ExitOpen= reach;
				}
			}

		/// <summary>
		/// An arrow along the direction of gravity returns without falling, and the normal step
		/// handles it. An arrow toward an anti-gravity neighbour that the player may enter stops
		/// the fall, so the player hangs on it. Shift acts on that neighbour and then lets the fall
		/// go ahead. The fall happens only if the cell in the gravity direction is empty.
		/// </summary>
		private void DoGravityFall(bool moveFinished)
		  {
		  bool fall= true;

		  if (this.keysState.Arrow != MoveKey.None)
		    {
		    Position checkDir= Position.FromMoveKey(this.keysState.Arrow);
		    if (checkDir == this.Game.Level.GravityForPlayer)
		      return;
        Position checkPos= this.Pos + checkDir;
        MapCell checkCell= this.Game.Map.Cell(checkPos);
        if (checkCell.References.Count > 0 && HasAntiGravity(checkCell.References, checkDir) && CheckCollisions.CanPlayerMoveTo(this, checkCell, checkDir, true))
          fall= false;

        if (this.keysState.Shift)
          {
          CanMoveTo(checkPos, checkDir, true);
          fall= true;
          }
		    }

      // проверка свободного места под игроком
      Position bottom= this.Pos + this.Game.Level.GravityForPlayer;
      MapCell bottomCell= this.Game.Map.Cell(bottom);

      if (fall && !this.IsDeath && bottomCell.References.Count == 0)
        {
        this.Move.StopMove();
        if (StartMoveTo(this.Game.Level.GravityForPlayer, false))
          this.Move.StartMove(this.Game.Level.GravityForPlayer, MoveType.Fall);
		    }
      }

		/// <summary>
		/// True for any sprite that is alive, not moving, marked anti-gravity, and whose Hard_Enter
		/// sides allow entry from the given direction.
		/// </summary>
		private bool HasAntiGravity(IEnumerable<Sprite> references, Position direction)
			{
			foreach (Sprite reference in references)
				{
        if (!reference.IsDeath && !reference.Moving && reference.Item.Properties.Hard_Enter_AntiGravity && reference.Item.Properties.Hard_Enter.AllowFromDirection(direction))
				  return true;
				}
			
			return false;
			}

    /// <summary>
    /// IsDeath and bikeKey follow the base state in this order, which LoadState reads back. bikeKey
    /// is written as the enum name and parsed case-insensitively.
    /// </summary>
    public override void SaveState(StreamWriter stream)
      {
      base.SaveState(stream);
      stream.WriteLine(this.IsDeath);
      stream.WriteLine(this.bikeKey);
      }

    public override void LoadState(StreamReader stream)
      {
      base.LoadState(stream);
      this.IsDeath= Convert.ToBoolean(stream.ReadLine());
      this.bikeKey= (MoveKey) Enum.Parse(typeof(MoveKey), stream.ReadLine(), true);
      }
  }
}
