/*
 * Runs an item that spreads copies of itself into adjacent cells. Each update while the game runs
 * finds the open sides. With open sides it counts down the growth delay and then grows. With none,
 * it re-arms the growth delay and, if closed-local transformation is on, counts a decline delay
 * and may turn into another item. A live item also reports to the GrowthData shared by its id.
 * Growing clears the target cell by killing the player, exploding or destroying its occupants, or
 * gives up on that cell.
 */
using System;
using System.Linq;

namespace MissionLib
{
    public class SpriteItemGrowth : SpriteItem
    {
        /// <summary>
        /// Shared per item id; null when Game.GrowthItems has no entry for the id, in which case
        /// reporting is skipped.
        /// </summary>
        private GrowthData growthData;
        private float delayGrowth;
        private float delayDecline;

        public SpriteItemGrowth(GameData gameData, ItemData item, Position position) : base(gameData, item, position)
        {
            Game.GrowthItems.TryGetValue(Item.Id, out growthData);
            delayGrowth = GetDelay(item.Properties.Growth_Delay);
            delayDecline = GetDelay(Item.Properties.Growth_Transformation_ClosedLocal_Delay);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (!Game.Finish)
            {
                UpdateGrowth(gameTime);
            }
            base.Update(gameTime);
        }
        private void UpdateGrowth(Microsoft.Xna.Framework.GameTime gameTime)
        {
            BoolSides sides = CanGrow4();
            if (sides.AnyTrue)
            {
                // While growth is possible, the decline delay keeps being re-armed, so only
                // uninterrupted closed time counts toward the transformation.
                if (Item.Properties.Growth_Transformation && Item.Properties.Growth_Transformation_ClosedLocal)
                {
                    delayDecline = GetDelay(Item.Properties.Growth_Transformation_ClosedLocal_Delay);
                }
                if (delayGrowth <= 0)
                {
                    if (Game.ChancePause <= 0)
                    {
                        DoGrowth(sides);
                    }
                }
                else
                {
                    delayGrowth -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
            }
            else
            {
                delayGrowth = GetDelay(Item.Properties.Growth_Delay);
                if (Item.Properties.Growth_Transformation && Item.Properties.Growth_Transformation_ClosedLocal)
                {
                    if (delayDecline <= 0)
                    {
                        if (Game.ChancePause <= 0 && (Item.Properties.Growth_Transformation_ClosedLocal_Chance >= 1 || SourcesData.Randomizer.NextDouble() <= Item.Properties.Growth_Transformation_ClosedLocal_Chance))
                        {
                            // The item is destroyed before Growth_Transformation_ClosedLocal_To is
                            // created on its cell.
                            Destroy();
                            Game.CreateSprite(Item.Properties.Growth_Transformation_ClosedLocal_To, Pos);
                            return;
                        }
                    }
                    else
                    {
                        delayDecline -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }
                }
            }

            // Nothing is reported once the item has been destroyed, whether by transformation or
            // during growth.
            if (!IsDeath)
            {
                if (Item.Properties.Growth_Transformation_Closed && growthData != null && sides.AnyTrue)
                {
                    growthData.WeCanGrowth();
                }
            }

            if (!IsDeath)
            {
                if (Item.Properties.Growth_Transformation && growthData != null)
                {
                    growthData.IncreaseCount();
                }
            }
        }
        private BoolSides CanGrow4()
        {
            // Collects the growable sides clockwise from Up.
            BoolSides success = new BoolSides(false);
            Position direction = Position.Up;
            for (int i = 0; i < 4; i++)
            {
                if (CanGrow1(direction))
                {
                    success.SetValue(direction, true);
                }
                direction = direction.Rotate(true);
            }
            return success;
        }
        /// <summary>
        /// A side is open only when its direction is allowed, the cell lies inside the outer ring,
        /// and the cell is either empty with Growth_OverNull or holds only acceptable occupants.
        /// Occupants that block: moving items arriving or more than 20% inside, the same id, and
        /// anything not in Growth_OverWhat. Under Immortality the player and Murder items block
        /// too. Hard_Growth items are skipped when Growth_OverGrowthItems is set.
        /// </summary>
        private bool CanGrow1(Position direction)
        {
            if (!Item.Properties.Growth.AllowToDirection(direction))
                return false;
            Position pos = Pos + direction;
            if (!pos.IsInRect(1, 1, Game.Level.Width - 2, Game.Level.Height - 2))
                return false;

            System.Collections.Generic.List<Sprite> items = Game.Map.Cell(pos).References;
            if (items.Count == 0 && !Item.Properties.Growth_OverNull)
                return false;
            foreach (Sprite item in items)
            {
                if (IsDeath) break;

                if (item.Moving)
                {
                    if (item.Comming(pos) || item.HowMutchIsHere(pos) > 0.2)
                        return false;
                }

                if (item.Item.Id == Item.Id)
                    return false;
                if (Item.Properties.Growth_OverGrowthItems && item.Item.Properties.Hard_Growth) continue;
                if (Item.Properties.Growth_OverWhat == null || !Item.Properties.Growth_OverWhat.Contains(item.Item.Id) || (Game.Property.Immortality && (item is SpritePlayer || item.Item.Properties.Murder)))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Each open side rolls Growth_Chance, and a failed roll ends growth for the whole frame.
        /// Example: with chance 0.5, a roll of 0.7 on Up means Right, Down and Left are not tried
        /// this frame.
        /// </summary>
        private void DoGrowth(BoolSides sides)
        {
            if (sides.AllFalse) return;
            Position direction = Position.Up;
            for (int i = 0; i < 4; i++)
            {
                if (sides.AllowToDirection(direction))
                {
                    Position pos = Pos + direction;
                    System.Collections.Generic.List<Sprite> items = Game.Map.Cell(pos).References;
                    if (Item.Properties.Growth_Chance < 1 && SourcesData.Randomizer.NextDouble() > Item.Properties.Growth_Chance)
                    {
                        return;
                    }

                    bool continueGrowth = false;
                    for (int j = 0; j < items.Count; j++)
                    {
                        if (IsDeath) return;
                        if (items[j].Moving)
                        {
                            // Items still moving in are left in place.
                            if (items[j].Comming(pos) || items[j].HowMutchIsHere(pos) > 0.2)
                            {
                                continue;
                            }
                        }

                        if (items[j] is SpritePlayer)
                        {
                            if (((SpritePlayer)items[j]).Kill())
                            {
                                // The killed player leaves the list, so the same index is checked
                                // again.
                                j--;
                                continue;
                            }
                            // The player survived, so growth into this cell is given up.
                            continueGrowth = true;
                            continue;
                        }

                        // A Murder occupant makes growth kill the player and explode that
                        // occupant; if the player survives, the cell is given up.
                        if (items[j].Item.Properties.Murder)
                        {
                            if (Game.Player.Kill())
                            {
                                items[j].Explode();
                                j--;
                            }
                            else
                            {
                                continueGrowth = true;
                            }
                            continue;
                        }

                        if (items[j].Item.Properties.Explosive && Item.Properties.Growth_Detonate)
                        {
                            items[j].Explode();
                            j--;
                            continue;
                        }

                        items[j].Destroy();
                    }
                    if (IsDeath) return;
                    if (continueGrowth)
                    {
                        // This branch rotates by itself and skips the rotation at the end of the
                        // loop, so each side is still visited once.
                        direction = direction.Rotate(true);
                        continue;
                    }

                    // The new copy's animation state is applied at once, and the growth sound
                    // plays at the new cell.
                    Game.CreateSprite(Item.Id, pos).Move.Update(0);
                    Item.Sounds.PlaySound(SoundAction.Growth, Game.Player.Pos, pos);
                }
                direction = direction.Rotate(true); 
            }
        }
    }
}
