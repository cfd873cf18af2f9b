/*
 * Holds the running state of a level: the player, the sprites, the level, the growth counters and
 * the shown texts. It creates sprites from item ids by choosing a subclass from the item's
 * properties, fires group actions such as detonation and gravity switching, flushes queued sounds,
 * and chooses which level text to show each frame. SaveState and LoadState use a line-per-value
 * text stream and must write and read the same fields in the same order. LoadState rebuilds the
 * player and sends every saved sprite through CreateSprite, then links sprites to their
 * transporters.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MissionLib.Forms.Controls;
using MissionLib.Forms;
using System.Xml.Linq;
using System.IO;

namespace MissionLib
{
	/// <summary>
	/// A counter and a growth flag shared by all sprites of one growing item id. CreateSprite
	/// creates it, and once set, CanGrowth stays true until Reset.
	/// </summary>
	public class GrowthData
	{
        public ushort Count;
        public bool CanGrowth;

        public void IncreaseCount()
        {
            Count++;
        }

        public void WeCanGrowth()
        {
            if (!CanGrowth)
                CanGrowth = true;
        }

        public void Reset()
        {
            Count = 0;
            CanGrowth = false;
        }
	}

    public class GameData
    {
        public int FPS;        
        public SourcesData Sources;
        /// <summary>
        /// Saved and restored with the state. Nothing in this class increments it.
        /// </summary>
        public uint UuidGenerator = 0;
        public int Moves = 0;
        public TimeSpan Time = TimeSpan.Zero;
        public bool Finish = false;
        public bool Saved = false;
        public XElement ItemsXmlData;
        public ItemsMenu ItemsMenu;
        public MapData Map;
        public LevelData Level;
        public SpritePlayer Player;
        public PlayerProperty Property;
        public List<SpriteItem> Sprites;
        public Dictionary<string, GrowthData> GrowthItems;
        public Dictionary<string, Position> StaySoundPlayers;
        public float ChancePause = 100;

        //Seconds per level cell movement
        public float SpeedSecondsPerCell
        {
            // Higher speed settings shorten the time per cell. For example, a level value of 0.5
            // with Speed 2 gives 0.25 seconds.
            get { return Level.SpeedSecondsPerCell / Sources.Settings.Speed; }
        }

        //forms
        public FormsData Forms;

        /// <summary>
        /// Sprites and GrowthItems are not created here, so they must be assigned before
        /// CreateSprite or LoadState runs.
        /// </summary>
        public GameData()
        {
            Level = new LevelData();
            StaySoundPlayers = new Dictionary<string, Position>();
            Forms = new FormsData(this);
        }

        //Creates a new item on a given position
        public Sprite CreateSprite(string itemId, Position position)
        {            
            //Invalid or missing item
            if (String.IsNullOrEmpty(itemId) || itemId.ToUpper() == "NULL")
                return null;

            // Subclass priority is Falls, then Brute, then any growth property, then the explosion
            // special item, and otherwise a plain SpriteItem.
            ItemData data = this.Sources.Items[itemId];
            SpriteItem result;

            //Create a new sprite by it's type            
            if (data.Properties.Falls)
                result = new SpriteItemFall(this, data, position);
            else if (data.Properties.Brute)
                result = new SpriteItemBrute(this, data, position);
            else if (!data.Properties.Growth.AllFalse)
            {
                // Only transforming items that also grow or close get one shared GrowthData per
                // item id. Later sprites of the same id reuse it.
                if (data.Properties.Growth_Transformation)
                    if (data.Properties.Growth_Transformation_Grows || data.Properties.Growth_Transformation_Closed)
                        if (!GrowthItems.ContainsKey(data.Id))
                            GrowthItems.Add(data.Id, new GrowthData());
                result = new SpriteItemGrowth(this, data, position);
            }
            else if (data.Id == Sources.SpecialItems[SpecialItem.Explosion])
                result = new SpriteExplosion(this, data, position);

            //Common item
            else
                result = new SpriteItem(this, data, position);

            //Add randomii
            if (result.Item.Graphic.Randoms != null)
            {
                // Next(4) gives 0 to 3, so the angle is a multiple of π/2.
                if (result.Item.Graphic.Randoms.RandomAngle)
                    result.Move.RandomAngle = SourcesData.Randomizer.Next(4) * MathHelper.PiOver2;
                // Next(n + 1) makes n itself possible. For example, 2 gives 0, 1 or 2.
                if (result.Item.Graphic.Randoms.RandomIndexPlus > 0)
                    result.Move.RandomIndexPlus = (short)SourcesData.Randomizer.Next(result.Item.Graphic.Randoms.RandomIndexPlus + 1);
            }

            // A sprite is added to Sprites only here, so every sprite made through this method is
            // tracked.
            Sprites.Add(result);
            return result;
        }

        /// <summary>
        /// Detonate all explosive items
        /// </summary>
        public void Detonate()
        {
            // Iterates a copied list, so changes to Sprites made while exploding do not disturb
            // the loop.
            foreach (var sprite in new List<SpriteItem>(from f in Sprites
                where f.Item.Properties.Explosive && f.Item.Properties.Explosive_Detonation
                select f))
                sprite.Explode(true);
        }

        /// <summary>
        /// Switches the gravity.
        /// </summary>
        /// <param name="touchedSwitcher">Switcher that touched</param>
        public void SwitchGravity(SpriteItem touchedSwitcher)
        {
            // The switcher that was touched is excluded, and every other gravity invertor starts
            // its action.
            foreach (var sprite in new List<SpriteItem>(from f in Sprites
                    where f.Item.Properties.Special_GravityInvertor.AnyTrue
                    select f))
                if (sprite != touchedSwitcher)
                    sprite.StartAction(true, false);
        }

        public void ResetStartSignsOfAllSounds()
        {
            foreach (var data in this.Sources.Sounds.Values)
                data.ResetDelayedSounds();
        }
        /// <summary>
        /// Each queued sound is played before it is reset, so it plays once per flush.
        /// </summary>
        public void PlayAndResetAllDelayedSounds()
        {
            foreach (var data in this.Sources.Sounds.Values)
            {
                data.PlayDelayedSounds();
                data.ResetDelayedSounds();
            }
        }

        public LevelText CurrentText;
        private float currentTextShowedTime;
        private Position playerLastPos;
        private bool anyKeyAtLast, anyTouchAtLast;
        /// <summary>
        /// Runs each frame in two phases. First it ends the current text by delay, by player
        /// movement (Click), by leaving its positions (Out), or by a newly pressed key or touch
        /// (Key). Then it searches for a new text to show. playerLastPos is updated at the end, so
        /// "moved" always means moved since the previous call.
        /// </summary>
        public void CheckTexts(GameTime time, KeysState keyState, TouchData touchs, bool isStart, bool isFirstStart)
        {
            if (this.Level.Texts == null)
                return;

            //Check end of current
            if (CurrentText != null)
            {
                //Check exit by delay
                if (CurrentText.EndDelay > 0)
                {
                    // The time counts from when this text became current, not from the start of
                    // the level.
                    currentTextShowedTime += (float)time.ElapsedGameTime.TotalSeconds;
                    if (CurrentText.EndDelay < currentTextShowedTime)
                        CurrentText = null;
                }

                if (CurrentText != null)
                {
                    //Check exit click
                    if (CurrentText.End == TextEnd.Click)
                    {
                        if (playerLastPos != Player.Pos)
                            CurrentText = null;
                    }

                    //Check exit out of positions
                    else if (CurrentText.End == TextEnd.Out)
                    {
                        if (CurrentText.Positions != null)
                        {
                            if (!CurrentText.Positions.Contains(Player.Pos))
                                CurrentText = null;
                        }
                    }

                    //Check exit by key
                    else if (CurrentText.End == TextEnd.Key)
                    {
                        // Only a key or touch that starts after the text appeared ends it. One
                        // already held when the text was shown must be released and pressed again.
                        if ((!anyKeyAtLast && keyState.AnyKeyPressed()) || (!anyTouchAtLast && touchs.MultiTouchs.Count > 0))
                            CurrentText = null;

                        anyKeyAtLast = keyState.AnyKeyPressed();
                        anyTouchAtLast = touchs.MultiTouchs.Count > 0;
                    }
                }
            }

            //Find a new current showed
            if (isStart || playerLastPos != Player.Pos || Level.HasAnyTimedText)
            {
                // The timed flag is cleared before the search and set again below if a timed text
                // is still pending, so the search repeats each frame only while needed.
                if (Level.HasAnyTimedText)
                    Level.HasAnyTimedText = false;
                foreach (var data in Level.Texts)
                    if (data != CurrentText)
                        if (!data.Showed || data.Repeat)
                        {
                            // A text without positions shows at the start (on the first start, or
                            // on any start if it repeats, while the level time is under its
                            // EndDelay or EndDelay is not positive), or once the level time passes
                            // a positive Start. A text with positions shows when the player has
                            // just moved onto one of them. Example: with Start 5, each frame
                            // before 5 seconds sets the timed flag, and the first frame after 5
                            // seconds makes the text current.
                            if ((data.Positions == null &&
                                ((isStart && ((isFirstStart || data.Repeat) && (data.EndDelay <= 0 || Time.TotalSeconds < data.EndDelay))) ||
                                (data.Start > 0 && Time.TotalSeconds > data.Start))) ||
                                (data.Positions != null &&
                                (playerLastPos != Player.Pos && data.Positions.Contains(Player.Pos))))
                            {
                                // The first matching text wins. Later texts wait for the next
                                // search.
                                CurrentText = data;
                                CurrentText.Showed = true;
                                currentTextShowedTime = 0;
                                // Recording the key and touch state here keeps a press already
                                // held from ending a Key text at once.
                                anyKeyAtLast = keyState.AnyKeyPressed();
                                anyTouchAtLast = touchs.MultiTouchs.Count > 0;

                                Level.HasAnyTimedText = true;
                                break;
                            }
                            else if (data.Start > 0 && !data.Showed)
                                Level.HasAnyTimedText = true;
                        }
            }

            // Runs even when no search happened, so Click and position checks compare against the
            // previous frame.
            playerLastPos = Player.Pos;
        }

        /// <summary>
        /// Writes one value per line, then only living sprites as id, position and state. For each
        /// level text it writes a line such as "+True", where "+" marks the current text. The
        /// current text's elapsed time and playerLastPos follow only when a text is current.
        /// </summary>
        public void SaveState(StreamWriter stream)
        {
            stream.WriteLine(UuidGenerator);
            stream.WriteLine(Moves);
            stream.WriteLine(Time);
            stream.WriteLine(Finish);
            stream.WriteLine(Saved);
            stream.WriteLine(ChancePause);
            stream.WriteLine(Level.GravityForItems);
            Property.SaveState(stream);            
            stream.WriteLine(Player.Pos);
            Player.SaveState(stream);
            // The count written here covers only living sprites, matching the entries written
            // below it.
            stream.WriteLine(Sprites.Count(f => !f.IsDeath));
            foreach (var f in Sprites)
                if (!f.IsDeath)
                {
                    stream.WriteLine(f.Item.Id);
                    stream.WriteLine(f.Pos);
                    f.SaveState(stream);
                }

            // LoadState reads this section under the same condition and in the same order, so the
            // level's texts must match the ones present when the state was saved.
            if (this.Level.Texts != null && this.Level.Texts.Count > 0)
            {
                foreach (var text in this.Level.Texts)
                {
                    stream.Write(text == CurrentText ? "+" : "-");
                    stream.WriteLine(text.Showed);
                }

                if (this.CurrentText != null)
                {
                    stream.WriteLine(currentTextShowedTime);
                    stream.WriteLine(playerLastPos);
                }
            }
        }
        public void LoadState(StreamReader stream)
        {
            UuidGenerator = Convert.ToUInt32(stream.ReadLine());
            Moves = Convert.ToInt32(stream.ReadLine());
            Time = TimeSpan.Parse(stream.ReadLine());
            Finish = Convert.ToBoolean(stream.ReadLine());
            Saved = Convert.ToBoolean(stream.ReadLine());
            ChancePause = (float)Convert.ToDouble(stream.ReadLine());
            Level.GravityForItems = Position.FromString(stream.ReadLine());
            // Property is read before the player position, following the order used by SaveState.
            Property.LoadState(stream);
            Position pos = Position.FromString(stream.ReadLine());
            // The player is rebuilt from the special player item rather than through CreateSprite.
            Player = new SpritePlayer(this, Sources.Items[Sources.SpecialItems[SpecialItem.Player]], pos);
            Player.LoadState(stream);
            
            // Transporter links are resolved only after all sprites exist, because a sprite may
            // refer to a transporter that is written later in the stream. A uuid of 0 means no
            // transporter.
            var appends = new List<Sprite>();
            if (Player.TransporterUuid > 0)
                appends.Add(Player);

            int count = Convert.ToInt32(stream.ReadLine());
            for (int i = 0; i < count; i++)
            {
                string id = stream.ReadLine();
                Position position = Position.FromString(stream.ReadLine());
                // CreateSprite appends each restored sprite to Sprites.
                var sprite = CreateSprite(id, position);
                sprite.LoadState(stream);
                sprite.Move.Update(0);
                if (sprite.TransporterUuid > 0)
                    appends.Add(sprite);   
            }
            if (appends.Count > 0)
                foreach (var sprite in appends)
                {
                    // Only Sprites is searched. When no uuid matches, the link is left unset.
                    var transporter = Sprites.FirstOrDefault(f => f.Uuid == sprite.TransporterUuid);
                    if (transporter != null)
                        sprite.Transporter = transporter;
                }

            if (this.Level.Texts != null && this.Level.Texts.Count > 0)
            {
                this.CurrentText = null;
                foreach (var text in this.Level.Texts)
                {
                    var line = stream.ReadLine();
                    if (line.StartsWith("+"))
                        this.CurrentText = text;
                    // Drops the leading "+" or "-", leaving the text "True" or "False".
                    text.Showed = Convert.ToBoolean(line.Substring(1));
                }

                if (this.CurrentText != null)
                {
                    currentTextShowedTime = (float)Convert.ToDouble(stream.ReadLine());
                    playerLastPos = Position.FromString(stream.ReadLine());
                }
            }
        }
    }
}
