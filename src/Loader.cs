/*
 * Reads XML descriptions of item textures, UI textures, fonts, sounds, items and levels, and
 * stores the results in the dictionaries of SourcesData and GameData. Registrations under an
 * existing key replace the old entry, and items given again are merged into the existing
 * definition. The texture and sound loaders must run before items are loaded, because LoadItem
 * looks textures up in ItemsTextures and skips sound ids missing from Sounds. LoadLevel parses a
 * level, merges its own item overrides into the shared items, fills the map from a comma-separated
 * cell list and surrounds it with a ring of armor sprites.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MissionLib
{
    /// <summary>
    /// Provides object that load content from memory.
    /// </summary>
    /// <remarks>Loader can be load one level on each call. Levels must be save on XML format.
    /// Hint: Uses <see cref="SourcesData"/> and <see cref="GameData"/> classes.</remarks>
    /// <seealso cref="SourcesData"/>
    /// <seealso cref="GameData"/>
    public static class Loader
    {
        /// <summary>
        /// Streams the XML and registers one TextureData per "texture" element. The image comes
        /// from "file" and the key from "id". "cellSize" is parsed with XmlConvert.ToByte, so it
        /// must be present and within 0..255. An optional "data" list gives named frame start
        /// indices.
        /// </summary>
        public static void LoadItemsTextures(SourcesData source, string folder, string xmlFile)
        {
            using (XmlReader fileReader = source.LoadXmlReader(folder, xmlFile))
            {
                while (fileReader.Read())
                {
                    // Element position and nesting are ignored, so texture elements are found at
                    // any depth and everything else is skipped.
                    if (fileReader.NodeType != XmlNodeType.Element || fileReader.Name != "texture") continue;

                    Texture2D textureData = source.LoadTexture(folder, fileReader.GetAttribute("file"));
                    string textureId = fileReader.GetAttribute("id");
                    TextureData texture = new TextureData(textureId, textureData, XmlConvert.ToByte(fileReader.GetAttribute("cellSize")));
                    // The XmlReader overload of AttVal treats an empty attribute like a missing
                    // one, so padding="" gives 0.
                    texture.Padding = Convert.ToByte(AttVal(fileReader, "padding", "0"));

                    string data = AttVal(fileReader, "data", string.Empty);
                    if (!string.IsNullOrEmpty(data))
                    {
                        texture.Starts = LoadSpritesStartIndexInTexture(data);
                    }

                    if (source.ItemsTextures.ContainsKey(textureId))
                    {
                        source.ItemsTextures[textureId] = texture;
                    }
                    else
                    {
                        source.ItemsTextures.Add(textureId, texture);
                    }
                }
            }
        }
        /// <summary>
        /// Turns a "data" list into a name-to-first-frame map. Entries are separated by ';'. A bare
        /// name takes one cell and "name,count" takes count cells, with the running index advancing
        /// past them. Example: "a;b,3;c" gives a=0, b=1, "b,3"=1, c=4. A repeated key makes
        /// Dictionary.Add throw, and a non-numeric count makes Convert.ToUInt16 throw.
        /// </summary>
        private static Dictionary<string, ushort> LoadSpritesStartIndexInTexture(string data)
        {
            Dictionary<string, ushort> starts = new Dictionary<string, ushort>();

            string[] vars = data.Split(';');
            ushort index = 0;
            foreach (string name in vars)
            {
                ushort count = 1;
                if (name.Contains(","))
                {
                    string[] dat = name.Split(',');
                    count = Convert.ToUInt16(dat[1]);
                    // For a "name,count" entry the bare name is added here, and the full entry
                    // text is then added again by the following line, so both keys map to the same
                    // index.
                    starts.Add(dat[0], index);
                }
                starts.Add(name, index);
                index += count;
            }

            return starts;
        }

        /// <summary>
        /// Loads fixed UI texture regions. Each "file" element names an image, and its text holds
        /// one region per line in the form "Name x y w h". The first token is parsed
        /// case-insensitively as a DataTexture value and the last four tokens as the rectangle.
        /// </summary>
        public static void LoadDataTextures(SourcesData source, string folder, string xmlFile)
        {
            XDocument doc = source.LoadXmlDocument(folder, xmlFile);
            foreach (var eFile in doc.Root.Elements("file"))
            {
                Texture2D texture = source.LoadTexture(folder, eFile.Attribute("name").Value);
                // Lines are split on '\n' and each line is trimmed, so a trailing '\r' from CRLF
                // files is removed before the tokens are parsed.
                string[] lines = (eFile.Value).Trim().Split('\n');
                foreach (string line in lines)
                {
                    string[] items = line.Trim().Split(' ');

                    ControlTexture control = new ControlTexture();
                    control.Texture = texture;
                    // The rectangle is read from the end of the token list, so any tokens between
                    // the name and the four numbers are ignored. Example: "Button 0 0 32 16" gives
                    // Rectangle(0, 0, 32, 16).
                    control.Rect = new Rectangle(Convert.ToInt32(items[items.Length - 4]), Convert.ToInt32(items[items.Length - 3])
                                                    , Convert.ToInt32(items[items.Length - 2]), Convert.ToInt32(items[items.Length - 1]));

                    DataTexture dataTexture = (DataTexture)Enum.Parse(typeof(DataTexture), items[0], true);
                    if (source.DataTextures.ContainsKey(dataTexture))
                    {
                        source.DataTextures[dataTexture] = control;
                    }
                    else
                    {
                        source.DataTextures.Add(dataTexture, control);
                    }
                }
            }
        }

        /// <summary>
        /// Works in two stages. Each "file" element loads a SpriteFont into a local dictionary
        /// under its "id". Each "font" element then maps a FontType name to one of those local ids.
        /// The local dictionary is dropped when the method returns.
        /// </summary>
        public static void LoadAllFonts(SourcesData source, string folder, string xmlFile)
        {
            Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();

            using (XmlReader fileReader = source.LoadXmlReader(folder, xmlFile))
            {
                while (fileReader.Read())
                {
                    // The reader moves forward only, so a "font" element must come after the
                    // "file" element it refers to, otherwise the fonts lookup below throws
                    // KeyNotFoundException.
                    if (fileReader.NodeType != XmlNodeType.Element) continue;

                    if (fileReader.Name == "file")
                    {
                        SpriteFont fontData = source.LoadFont(folder, fileReader.GetAttribute("file"));
                        string fontId = fileReader.GetAttribute("id");

                        if (fonts.ContainsKey(fontId))
                        {
                            fonts[fontId] = fontData;
                        }
                        else
                        {
                            fonts.Add(fontId, fontData);
                        }
                    }
                    else
                        if (fileReader.Name == "font")
                        {
                            string gameFontId = fileReader.GetAttribute("id");
                            string fontIdInFontFile = fileReader.GetAttribute("font");

                            // The enum name is matched case-insensitively, and a name that is not
                            // a FontType value makes Enum.Parse throw.
                            FontType gameFontType = (FontType)Enum.Parse(typeof(FontType), gameFontId, true);
                            if (source.Fonts.ContainsKey(gameFontType))
                            {
                                source.Fonts[gameFontType] = fonts[fontIdInFontFile];
                            }
                            else
                            {
                                source.Fonts.Add(gameFontType, fonts[fontIdInFontFile]);
                            }
                        }

                }
            }
        }

        /// <summary>
        /// Registers one SoundData per "sound" element, keyed by its "id". Pitch, volume and radius
        /// are optional, and a missing or empty attribute falls back to the value the new SoundData
        /// already holds.
        /// </summary>
        public static void LoadSounds(SourcesData source, string folder, string xmlFile)
        {
            using (XmlReader fileReader = source.LoadXmlReader(folder, xmlFile))
            {
                while (fileReader.Read())
                {
                    if (fileReader.NodeType != XmlNodeType.Element || fileReader.Name != "sound") continue;

                    SoundData sound = new SoundData();
                    sound.Sound = source.LoadSound(folder, fileReader.GetAttribute("file"));

                    sound.Id = fileReader.GetAttribute("id");
                    sound.Pitch = (float)Convert.ToDouble(AttVal(fileReader, "pitch", sound.Pitch.ToString()), CultureInfo.InvariantCulture);
                    sound.Volume = (float)Convert.ToDouble(AttVal(fileReader, "volume", sound.Volume.ToString()), CultureInfo.InvariantCulture);
                    sound.Radius = (float)Convert.ToDouble(AttVal(fileReader, "radius", sound.Radius.ToString()), CultureInfo.InvariantCulture);

                    if (source.Sounds.ContainsKey(sound.Id))
                    {
                        source.Sounds[sound.Id] = sound;
                    }
                    else
                    {
                        source.Sounds.Add(sound.Id, sound);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the parsed root on GameData.ItemsXmlData, so the overload below can rebuild the
        /// item definitions later from that root without reading the file again.
        /// </summary>
        public static void LoadItems(GameData gameData, string folder, string xmlFile)
        {
            XDocument doc = gameData.Sources.LoadXmlDocument(folder, xmlFile);
            gameData.ItemsXmlData = doc.Root;
            LoadItems(gameData);
        }

        /// <summary>
        /// Applies every child element of the items root through LoadItem, then reads the
        /// special-item mapping from the root's own attributes.
        /// </summary>
        public static void LoadItems(GameData gameData)
        {
            foreach (XElement eItem in gameData.ItemsXmlData.Elements())
            {
                LoadItem(gameData.Sources, eItem);
            }

            LoadSpecialItems(gameData, gameData.ItemsXmlData);
        }

        /// <summary>
        /// Walks the SpecialItem values from Armor through Background by incrementing the enum, so
        /// it covers every value whose number lies between those two. The attribute name is the
        /// lower-cased enum name (SpecialItem.Armor reads "armor"), and its value is an item id.
        /// </summary>
        private static void LoadSpecialItems(GameData gameData, XElement element)
        {
            for (SpecialItem i = SpecialItem.Armor; i <= SpecialItem.Background; i++)
            {
                string name = i.ToString().ToLower();
                if (element.Attribute(name) != null)
                {
                    string id = element.Attribute(i.ToString().ToLower()).Value;
                    if (gameData.Sources.SpecialItems.ContainsKey(i))
                    {
                        gameData.Sources.SpecialItems[i] = id;
                    }
                    else
                    {
                        gameData.Sources.SpecialItems.Add(i, id);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the item on first sight, or merges into the existing one. Name, description and
        /// visibility are read only when the item is created. Graphic, sounds and properties are
        /// applied on every call, which lets a level file override parts of a shared item
        /// definition.
        /// </summary>
        private static void LoadItem(SourcesData source, XElement eItem)
        {
            string itemId = eItem.Attribute("id").Value;

            ItemData item;

            if (source.Items.ContainsKey(itemId))
            {
                item = source.Items[itemId];
            }
            else
            {
                item = new ItemData(itemId);
                source.Items.Add(itemId, item);
                item.Name = eItem.Attribute("name").Value;

                if (eItem.Attribute("desc") != null)
                {
                    item.Description = eItem.Attribute("desc").Value;
                }

                // An item is visible when "visible" is absent or exactly "1". Any other value,
                // including "true", hides it.
                item.Visible =  eItem.Attribute("visible") == null || eItem.Attribute("visible").Value == "1";
            }

            if (item.Graphic == null)
            {
                item.Graphic = new ItemGraphic();
            }

            if (eItem.Element("graphic") != null)
            {
                XElement eGraph = eItem.Element("graphic");
                if (eGraph.Attribute("texture") != null)
                {
                    // The texture id must already be registered by LoadItemsTextures, otherwise
                    // the indexer throws KeyNotFoundException. When the attribute is absent, the
                    // texture from an earlier definition is used, and the code below reads it.
                    item.Graphic.Texture = source.ItemsTextures[eGraph.Attribute("texture").Value];
                }

                string background = AttVal(eGraph, "background", "");
                if (!string.IsNullOrEmpty(background))
                {
                    // The background names a frame start from the texture's "data" list and is
                    // stored as that frame index.
                    item.Graphic.Background = (short)item.Graphic.Texture.Starts[background];

                    string bgColor = AttVal(eGraph, "backgroundColor", "");
                    if (!string.IsNullOrEmpty(bgColor))
                    {
                        item.Graphic.BackgroundColor = GetColorFromHexa(bgColor);
                    }

                    string bgBind = AttVal(eGraph, "backgroundBind", "");
                    if (!string.IsNullOrEmpty(bgBind))
                    {
                        // backgroundBindCount defaults to 1 and is passed to BindData.Parse.
                        item.Graphic.BackgroundBind = BindData.Parse(bgBind, Convert.ToByte(AttVal(eGraph, "backgroundBindCount", "1")));
                    }
                }

                // The base frame for all animations of this graphic. "index" names a start from
                // the texture's data list, optionally followed by "+n". Example: if Starts["rock"]
                // = 4, then "rock+2" gives offset 6. Without "index", or when the texture has no
                // data list, the offset is 0, even when an earlier definition used one.
                ushort offset = 0;
                if (eGraph.Attribute("index") != null && item.Graphic.Texture.Starts != null)
                {
                    string index = eGraph.Attribute("index").Value;
                    if (index.Contains("+"))
                    {
                        string[] data = index.Split('+');
                        offset = (ushort)(item.Graphic.Texture.Starts[data[0]] + Convert.ToUInt16(data[1]));
                    }
                    else {
                        offset = item.Graphic.Texture.Starts[index];
                    }
                }

                if (eGraph.Attribute("random") == null)
                {
                    // A graphic element without "random" clears any randoms set by an earlier
                    // definition of the same item.
                    item.Graphic.Randoms = null;
                }
                else
                {
                    string random = eGraph.Attribute("random").Value;
                    item.Graphic.Randoms = new ItemGraphicRandoms();
                    item.Graphic.Randoms.RandomAngle = random.Contains("angle");
                    if (random.Contains("index+"))
                    {
                        // Everything after "index+" is parsed as the number. "angle,index+3"
                        // yields 3, but "index+3,angle" leaves "3,angle" and Convert.ToInt16
                        // throws FormatException.
                        item.Graphic.Randoms.RandomIndexPlus = Convert.ToInt16(random.Substring(random.IndexOf("index+") + 6));
                    }
                }

                // An absent direction element returns the previous animation unchanged, which may
                // be null. A present one updates the previous object in place, or a new one.
                item.Graphic.Stay = LoadTextureAnimationData(eGraph.Element("stay"), item.Graphic.Texture.CellSize, item.Graphic.Stay, offset);
                item.Graphic.Up = LoadTextureAnimationData(eGraph.Element("up"), item.Graphic.Texture.CellSize, item.Graphic.Up, offset);
                item.Graphic.Right = LoadTextureAnimationData(eGraph.Element("right"), item.Graphic.Texture.CellSize, item.Graphic.Right, offset);
                item.Graphic.Down = LoadTextureAnimationData(eGraph.Element("down"), item.Graphic.Texture.CellSize, item.Graphic.Down, offset);
                item.Graphic.Left = LoadTextureAnimationData(eGraph.Element("left"), item.Graphic.Texture.CellSize, item.Graphic.Left, offset);
                item.Graphic.Action = LoadTextureAnimationData(eGraph.Element("action"), item.Graphic.Texture.CellSize, item.Graphic.Action, offset);
                item.Graphic.AfterAction = LoadTextureAnimationData(eGraph.Element("afterAction"), item.Graphic.Texture.CellSize, item.Graphic.AfterAction, offset);
            }

            if (item.Sounds == null)
            {
                item.Sounds = new ItemSounds();
            }

            if (eItem.Element("sounds") != null)
            {
                // Each child's element name is a SoundAction value, matched case-insensitively,
                // and its "sound" attribute is a sound id.
                foreach (XElement eSound in eItem.Element("sounds").Elements())
                {
                    string sndId = eSound.Attribute("sound").Value;
                    // Sound ids not present in Sounds are skipped silently. An element name that
                    // is not a SoundAction makes Enum.Parse throw, but only for known sound ids,
                    // because the check comes first.
                    if (source.Sounds.ContainsKey(sndId))
                    {
                        SoundAction kind = (SoundAction)Enum.Parse(typeof(SoundAction), eSound.Name.ToString(), true);
                        if (item.Sounds.Sounds.ContainsKey(kind))
                        {
                            item.Sounds.Sounds[kind] = source.Sounds[sndId];
                        }
                        else
                        {
                            item.Sounds.Sounds.Add(kind, source.Sounds[sndId]);
                        }
                    }
                }
            }

            if (item.Properties == null)
            {
                item.Properties = new ItemProperites();
            }

            if (eItem.Element("properties") != null)
            {
                foreach (XElement eProp in eItem.Element("properties").Elements())
                {
                    // Each property element must carry both "id" and "value", otherwise the .Value
                    // access throws NullReferenceException.
                    item.Properties.SetProperty(eProp.Attribute("id").Value, eProp.Attribute("value").Value);
                }
            }
        }

        /// <summary>
        /// Fills one frame animation from an element such as "stay" or "up". A null element keeps
        /// defData as is. Otherwise defData is updated in place, or a new object is created.
        /// Attributes are looked up on the element first and then on its parent graphic element, so
        /// shared values can sit on "graphic". Most missing values keep the previous setting.
        /// </summary>
        private static TextureAnimationData LoadTextureAnimationData(XElement eAnim, byte cellSize, TextureAnimationData defData, ushort offset)
        {
            if (eAnim == null) return defData;

            TextureAnimationData data;
            if (defData == null)
            {
                data = new TextureAnimationData();
            }
            else
            {
                data = defData;
            }

            // Unlike the other fields, IndexFrom always defaults to 0 rather than its previous
            // value, and the offset is added. Example: indexFrom="2" with offset 6 gives 8.
            data.IndexFrom = (ushort)(Convert.ToUInt16(AttOrParentVal(eAnim, "indexFrom", "0")) + offset);
            data.Count = Convert.ToByte(AttOrParentVal(eAnim, "count", data.Count.ToString()));
            data.Duration = (float)Convert.ToDouble(AttOrParentVal(eAnim, "duration", data.Duration.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            data.Reverse = AttOrParentVal(eAnim, "reverse", data.Reverse ? "1" : "0") == "1";
            // The previous effect is turned back into "Horizontally", "Vertically" or "None" to
            // serve as the default. Only the first letter decides: "h..." flips horizontally,
            // "v..." flips vertically, and anything else means no flip.
            string eff = AttOrParentVal(eAnim, "effect", data.Effect.ToString().Replace("Flip", "")).ToUpper();
            data.Effect = eff.StartsWith("H") ? SpriteEffects.FlipHorizontally : eff.StartsWith("V") ? SpriteEffects.FlipVertically : SpriteEffects.None;
            // The XML holds degrees and the field holds radians, so the previous value is turned
            // back into degrees for use as the default.
            data.Angle = MathHelper.ToRadians((float)Convert.ToDouble(AttOrParentVal(eAnim, "angle", MathHelper.ToDegrees(data.Angle).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
            data.Scale = (float)Convert.ToDouble(AttOrParentVal(eAnim, "scale", data.Scale.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

            // The origin is set for a new animation, or when "origin" is given on the element or
            // its parent; otherwise a merged animation keeps its origin. A leading "r" scales both
            // parts by the cell size: "r0.5,0.5" with cellSize 32 gives (16, 16), while "8,4" is
            // taken as pixels. The default is the cell centre.
            if (defData == null || eAnim.Attribute("origin") != null || eAnim.Parent.Attribute("origin") != null)
            {
                string[] origin = AttOrParentVal(eAnim, "origin", "r0.5,0.5").Split(',');

                bool isRel = origin[0].ToLower().StartsWith("r");
                if (isRel) origin[0] = origin[0].Substring(1);

                data.Origin = new Vector2((float)Convert.ToDouble(origin[0], CultureInfo.InvariantCulture) * (!isRel ? 1 : cellSize), (float)Convert.ToDouble(origin[1], CultureInfo.InvariantCulture) * (!isRel ? 1 : cellSize));
            }

            // The color is changed only when given, so a merged animation keeps its color and a
            // new one keeps the TextureAnimationData default.
            if (eAnim.Attribute("color") != null || eAnim.Parent.Attribute("color") != null)
            {
                data.Color = GetColorFromHexa(AttOrParentVal(eAnim, "color", "FFFFFFFF"));
            }

            // These child elements use the three-level lookup in LoadAnimationData, so their
            // attributes can also come from this animation element or from the graphic element.
            data.Rotation = LoadAnimationData(eAnim.Element("rotation"), data.Rotation);
            data.Scaling = LoadAnimationData(eAnim.Element("scaling"), data.Scaling);
            data.Croping = LoadAnimationData(eAnim.Element("croping"), data.Croping);

            string bind = AttOrParentVal(eAnim, "bind", "");
            if (!string.IsNullOrEmpty(bind))
            {
                // The bind uses the frame count read above, so it must come after Count is set.
                data.Bind = BindData.Parse(bind, data.Count);
            }

            return data;
        }

        /// <summary>
        /// Same merge rule as LoadTextureAnimationData, but each attribute is looked up on the
        /// element, then its parent animation element, then the graphic element. A "duration" on
        /// the animation element therefore also applies to a sub-animation that has none.
        /// </summary>
        private static AnimationData LoadAnimationData(XElement eAnim, AnimationData defData)
        {
            if (eAnim == null) return defData;

            AnimationData data;
            if (defData == null)
            {
                data = new AnimationData();
            }
            else
            {
                data = defData;
            }

            data.From = (float)Convert.ToDouble(AttOrParentVal(eAnim, "from", data.From.ToString(CultureInfo.InvariantCulture), true), CultureInfo.InvariantCulture);
            data.To = (float)Convert.ToDouble(AttOrParentVal(eAnim, "to", data.To.ToString(CultureInfo.InvariantCulture), true), CultureInfo.InvariantCulture);
            data.Duration = (float)Convert.ToDouble(AttOrParentVal(eAnim, "duration", data.Duration.ToString(CultureInfo.InvariantCulture), true), CultureInfo.InvariantCulture);
            data.Reverse = AttOrParentVal(eAnim, "reverse", data.Reverse ? "1" : "0", true) == "1";
            data.Ease = AttOrParentVal(eAnim, "ease", data.Ease ? "1" : "0", true) == "1";

            return data;
        }

        /// <summary>Returns color from Hexa string (AARRGGBB).</summary>
        /// <param name="hexaColor">Hexadecimal color (RRGGBB, AARRGGBB).</param>
        /// <returns>The color.</returns>
        /// <remarks>Examples: 000000 (black), FFFFFF (white), AAFFFFFF (white with AA transparency).</remarks>
        public static Color GetColorFromHexa(string hexaColor)
        {
            // An optional leading '#' is dropped. Eight digits carry alpha first. Any other length
            // keeps alpha 255 and reads the first six digits. Example: "80FF0000" gives alpha 128
            // with red 255. Fewer than six digits makes Substring throw.
            if (string.IsNullOrEmpty(hexaColor) || hexaColor.ToLower() == "transparent") return Color.Transparent;
            if (hexaColor[0] == '#') hexaColor = hexaColor.Substring(1);
            byte a = Convert.ToByte("FF", 16); //alpha
            if (hexaColor.Length == 8)
            {
                a = Convert.ToByte(hexaColor.Substring(0, 2), 16);
                hexaColor = hexaColor.Substring(2);
            }
            // FromNonPremultiplied multiplies the colour channels by alpha, so the result suits
            // premultiplied-alpha drawing.
            return Color.FromNonPremultiplied(Convert.ToByte(hexaColor.Substring(0, 2), 16) //red
                , Convert.ToByte(hexaColor.Substring(2, 2), 16) //green
                , Convert.ToByte(hexaColor.Substring(4, 2), 16) //blue
                , a);
        }

        /// <summary>
        /// The xmlFile argument is either raw XML text, recognised by a leading '&lt;' after
        /// whitespace, or a name handed to SourcesData.LoadXmlDocument. isLoadState skips building
        /// sprites from the "data" element. In both cases Width and Height end up grown by 2 to
        /// include the border.
        /// </summary>
        public static void LoadLevel(GameData gameData, string xmlFile, bool isLoadState)
        {
            gameData.Player = null;

            XDocument doc;
            if (xmlFile.TrimStart().StartsWith("<"))
            {
                doc = XDocument.Parse(xmlFile);
            }
            else
            {
                doc = gameData.Sources.LoadXmlDocument(xmlFile);
            }

            // A new LevelData is created on each call, so the fallbacks below that read
            // gameData.Level come from a fresh LevelData, not from the previous level.
            gameData.Level = new LevelData();
            gameData.Level.Uuid = doc.Root.Attribute("id").Value;

            gameData.Level.Width = Convert.ToByte(doc.Root.Attribute("width").Value);
            gameData.Level.Height = Convert.ToByte(doc.Root.Attribute("height").Value);

            gameData.Level.Diamonds = Convert.ToUInt16(AttVal(doc.Root, "diamonds", gameData.Level.Diamonds.ToString()));
            gameData.Level.MoveLimit = Convert.ToInt32(AttVal(doc.Root, "moves", gameData.Level.Diamonds.ToString()));
            gameData.Level.TimeLimit = TimeSpan.FromSeconds(Convert.ToInt32(AttVal(doc.Root, "time", gameData.Level.Diamonds.ToString())));
            gameData.Level.TimeIsLimited = AttVal(doc.Root, "limitTime", "0") == "1";
            gameData.Level.SpeedSecondsPerCell = (float)Convert.ToDouble(AttVal(doc.Root, "speed", gameData.Level.SpeedSecondsPerCell.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // Directions are given by enum name, matched case-insensitively, and the current
            // gravity is turned back into a name as the default.
            gameData.Level.GravityForItems = Position.FromDirection((Direction)Enum.Parse(typeof(Direction), AttVal(doc.Root, "gravity", gameData.Level.GravityForItems.ToDirection().ToString()),true));
            gameData.Level.GravityForPlayer = Position.FromMoveKey((MoveKey)Enum.Parse(typeof(MoveKey), AttVal(doc.Root, "playerGravity", gameData.Level.GravityForPlayer.ToMoveKey().ToString()),true));
            gameData.Level.BackgroundColor = GetColorFromHexa(AttVal(doc.Root, "color", "000000"));

            gameData.Level.HasAnyTimedText = false;
            if (doc.Root.Element("texts") != null)
            {
                gameData.Level.Texts = new List<LevelText>();
                foreach (XElement eText in doc.Root.Element("texts").Elements("text"))
                {
                    LevelText text = new LevelText();
                    text.LoadPositions(AttVal(eText, "pos", string.Empty));
                    text.Pause = AttVal(eText, "pause", "0") == "1";
                    text.Repeat = AttVal(eText, "repeat", "0") == "1";
                    // The default end is "out" when positions were loaded and "key" otherwise.
                    text.End = (TextEnd)Enum.Parse(typeof(TextEnd), AttVal(eText, "end", (text.Positions != null) ? "out" : "key"), true);
                    text.EndDelay = (float)Convert.ToDouble(AttVal(eText, "delay", "0"), CultureInfo.InvariantCulture);
                    text.Start = (float)Convert.ToDouble(AttVal(eText, "start", "0"), CultureInfo.InvariantCulture);
                    // Only the first letter of "tp" matters, and the default is "d" (Down). An
                    // unmatched letter leaves TextPosition unchanged. An empty value makes the [0]
                    // index throw IndexOutOfRangeException.
                    switch (AttVal(eText, "tp", "d").ToLower()[0])
                    {
                        case 'i':
                            text.TextPosition = TextPos.ItemsMenu;
                            break;
                        case 'c':
                            text.TextPosition = TextPos.Center;
                            break;
                        case 'd':
                            text.TextPosition = TextPos.Down;
                            break;
                        case 'b':
                            text.TextPosition = TextPos.Bottom;
                            break;
                        case 'u':
                            text.TextPosition = TextPos.Up;
                            break;
                        case 't':
                            text.TextPosition = TextPos.Top;
                            break;
                    }
                    text.Text = eText.Value;

                    text.Showed = false;
                    gameData.Level.Texts.Add(text);
                    // HasAnyTimedText is set when at least one text has a start time above 0.
                    if (text.Start > 0)
                    {
                        gameData.Level.HasAnyTimedText = true;
                    }
                }
            }

            // Textures whose cell size differs from the level's get a scale factor, computed in
            // floating point. Example: level 32, texture 64 gives 0.5. Textures that match keep
            // whatever factor they already hold.
            foreach (TextureData t in gameData.Sources.ItemsTextures.Values)
            {
                if (t.CellSize != gameData.Level.CellSize)
                {
                    t.ScaleForTextureToCellSize = (float)gameData.Level.CellSize / t.CellSize;
                }
            }

            // Level-specific items are merged into the shared definitions, so changes made here
            // stay in Sources.Items after this level.
            if (doc.Root.Element("items") != null)
            {
                foreach (XElement eItem in doc.Root.Element("items").Elements())
                {
                    LoadItem(gameData.Sources, eItem);
                }

                LoadSpecialItems(gameData, doc.Root);
            }

            gameData.GrowthItems = new Dictionary<string, GrowthData>();

            gameData.Sprites = new List<SpriteItem>();

            // The map is 2 larger in each direction to hold the border ring, so level cells run
            // from 1 to Width and from 1 to Height.
            gameData.Map = new MapData((byte)(gameData.Level.Width + 2), (byte)(gameData.Level.Height + 2));

            if (!isLoadState)
            {
                //Generate sprite from xml string
                bool isVertical = ((doc.Root.Element("data")).Attribute("vertical") != null && ((doc.Root.Element("data")).Attribute("vertical").Value == "1"));
                // Cells are comma-separated item ids, and "n*id" repeats an id n times. An empty
                // entry leaves the cell empty but still advances the cursor. Example, horizontal
                // with width 4: "3*w,,p" places w at (1,1), (2,1) and (3,1), leaves (4,1) empty
                // and puts p at (1,2).
                string[] allSprites = ((doc.Root.Element("data")).Value).Trim().Split(',');
                byte x = 1, y = 1;
                int repeatForItem;

                bool hasBrutes = false;
                // The Player special item must be mapped, otherwise this lookup throws
                // KeyNotFoundException.
                string playerId = gameData.Sources.SpecialItems[SpecialItem.Player];

                for (int i = 0; i < allSprites.Length; i++)
                {
                    if (allSprites[i].Contains("*"))
                    {
                        string[] info = allSprites[i].Split('*');
                        repeatForItem = Convert.ToInt32(info[0]);
                        allSprites[i] = info[1];
                    }
                    else
                    {
                        repeatForItem = 1;
                    }

                    for (int itemLoop = 0; itemLoop < repeatForItem; itemLoop++)
                    {

                        if (!string.IsNullOrEmpty(allSprites[i]))
                        {
                            Position pos = new Position(x, y);
                            // A cell holding the player id creates the player instead of a normal
                            // sprite. If the id appears more than once, the last one wins.
                            if (allSprites[i] == playerId)
                            {
                                gameData.Player = new SpritePlayer(gameData, gameData.Sources.Items[allSprites[i]], pos);
                            }
                            else
                            {
                                var s = gameData.CreateSprite(allSprites[i], pos);
                                if (s is SpriteItemBrute) hasBrutes = true;
                            }
                        }

                        // Vertical data fills column by column, wrapping to the next column after
                        // Height cells. Horizontal data fills row by row, wrapping after Width
                        // cells.
                        if (isVertical)
                        {
                            y += 1;
                            if (y > gameData.Level.Height)
                            {
                                y = 1;
                                x += 1;
                            }
                        }
                        else
                        {
                            x += 1;
                            if (x > gameData.Level.Width)
                            {
                                x = 1;
                                y += 1;
                            }
                        }
                    }

                }

                // From here on, Width and Height include the border.
                gameData.Level.Width += 2;
                gameData.Level.Height += 2;

                // Top and bottom rows: the step of Height-1 visits only y = 0 and y = Height-1,
                // for example rows 0 and 11 when Height is 12.
                ItemData armor = gameData.Sources.Items[gameData.Sources.SpecialItems[SpecialItem.Armor]];

                for (int yy = 0; yy < gameData.Level.Height; yy += (gameData.Level.Height - 1))
                {
                    for (int xx = 0; xx < gameData.Level.Width; xx += 1)
                    {
                        SpriteItem sprite = new SpriteItem(gameData, armor, new Position(xx, yy));
                        gameData.Sprites.Add(sprite);
                    }
                }

                // Left and right columns use the same step trick on x. They cover only rows 1 to
                // Height-2, so the corners placed above are not added twice.
                for (int xx = 0; xx < gameData.Level.Width; xx += (gameData.Level.Width - 1))
                {
                    for (int yy = 1; yy < gameData.Level.Height - 1; yy += 1)
                    {
                        SpriteItem sprite = new SpriteItem(gameData, armor, new Position(xx, yy));
                        gameData.Sprites.Add(sprite);
                    }
                }

                // Runs after the border is built, because border-following brutes test their
                // neighbouring cells to pick a start direction.
                if (hasBrutes) RotateBrutes(gameData);
            }
            else
            {
                gameData.Level.Width += 2;
                gameData.Level.Height += 2;
            }
        }

        /// <summary>
        /// Sets the start direction of every brute sprite. A brute that does not follow borders
        /// gets a random direction. A border follower tries up to four directions, starting at Up
        /// and turning each next one with Rotate(true). It takes the first direction whose side,
        /// found by rotating it against its own follow sense, is blocked. It falls back to a random
        /// direction when no side is blocked.
        /// </summary>
        private static void RotateBrutes(GameData game)
        {
            foreach (var item in game.Sprites)
            {
                if (item is SpriteItemBrute)
                {
                    SpriteItemBrute brute = item as SpriteItemBrute;
                    if (!brute.Item.Properties.Brute_MoveBorder)
                    {
                        brute.SetStartDirection(Position.RandomDirection(SourcesData.Randomizer.NextDouble()));
                    }
                    else
                    {
                        bool found = false;
                        Position d = Position.Up;
                        for (int i = 0; i <= 3; i++)
                        {
                            if (!brute.CanMoveTo((d.Rotate(!brute.Item.Properties.Brute_MoveBorder_Clockwise))))
                            {
                                brute.SetStartDirection(d);
                                found = true;
                                break;
                            }
                            d = d.Rotate(true);
                        }
                        if (!found)
                        {
                            brute.SetStartDirection(Position.RandomDirection(SourcesData.Randomizer.NextDouble()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the attribute value even when it is empty. This differs from the XmlReader
        /// overload, which treats an empty value as missing.
        /// </summary>
        public static string AttVal(XElement element, string attName, string defVal)
        {
            if (element.Attribute(attName) == null)
            {
                return defVal;
            }
            else
            { 
                return element.Attribute(attName).Value; 
            }   
        }

        /// <summary>
        /// Returns defVal both when the attribute is absent and when its value is empty.
        /// </summary>
        public static string AttVal(XmlReader reader, string attName, string defVal)
        {
            string val = reader.GetAttribute(attName);

            if (string.IsNullOrEmpty(val))
            {
                return defVal;
            }
            else
            {
                return val;
            }
        }

        private static string AttOrParentVal(XElement element, string attName, string defVal)
        {
            return AttOrParentVal(element, attName, defVal, false);
        }

        /// <summary>
        /// Returns the first attribute found on the element, then its parent, then (only when
        /// checkPreParent is set) its grandparent. An empty value found first still wins. The
        /// element must have a parent, and with checkPreParent a grandparent too, otherwise a
        /// NullReferenceException occurs.
        /// </summary>
        private static string AttOrParentVal(XElement element, string attName, string defVal, bool checkPreParent)
        {
            if (element.Attribute(attName) == null)
            {
                if (element.Parent.Attribute(attName) == null)
                {
                    if (checkPreParent)
                    {
                        if (element.Parent.Parent.Attribute(attName) == null)
                        {
                            return defVal;
                        }
                        else
                        {
                            return element.Parent.Parent.Attribute(attName).Value;
                        }
                    }
                    else
                    {
                        return defVal;
                    }
                }
                else
                {
                    return element.Parent.Attribute(attName).Value;
                }
            }
            else
            {
                return element.Attribute(attName).Value;
            }
        }
    }

}
