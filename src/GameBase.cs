/*
 * Abstract base for one game mode: derived classes supply initialization, content loading and
 * unloading, drawing, and saving and loading state, while the base keeps the content and XML
 * folder paths and measures frames per second inside Update. The public switch fields hold a
 * request to move to another GameType along with its parameters. Rotation and ShowPowerInfo are
 * static, so every instance shares them.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace MissionLib
{
    public abstract class GameBase
    {
        public SourcesData Sources;

        public bool SwitchGame;
        public GameType SwitchGameTo;
        public object ExitParams;

        public static byte Rotation;

        public static bool ShowPowerInfo = false;
        private float elapseTime = 0;
        private int frameCounter = 0;

        public abstract void Initialize();
        public abstract void LoadContent();
        public abstract void UnloadContent();

        public abstract void Draw(GameTime gameTime);

        public abstract void SaveState(StreamWriter stream);
        public abstract void LoadState(StreamReader stream);

        public virtual void RestartGame(object parameters)
        { }

        /// <summary>
        /// Called when app exits
        /// </summary>
        public virtual void ExitGame()
        {
        }

        private string contentFolder = "data";
        /// <summary>
        /// Folder with content
        /// </summary>
        public string ContentFolder
        {
            get
            {
                return contentFolder;
            }
            set
            {
                contentFolder = value;
            }
        }

        private string xmlsFolder = @"Content\data";
        /// <summary>
        /// Folder with xmls
        /// </summary>
        public string XmlsFolder
        {
            get
            {
                return xmlsFolder;
            }
            set
            {
                xmlsFolder = value;
            }
        }

        /// <summary>
        /// How many frames per second is running
        /// </summary>
        public virtual int FPS
        {
            get;
            // Only this class and derived classes can set FPS; the base Update writes it once per
            // measured second.
            protected set;
        }

        public virtual void ResolutionChanged()
        { }

        /// <summary>
        /// Overrides must call base.Update, or FPS stops changing. Seconds pile up in elapseTime
        /// and each call counts one frame. Once more than one second has built up, the count
        /// becomes FPS and both counters go back to zero, dropping any leftover time. For example,
        /// 60 calls of 1/60 s bring elapseTime to about 1.0, and because the test is a strict
        /// "greater than", FPS ends up as 60 or 61 depending on float rounding.
        /// </summary>
        public virtual void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            elapseTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            ++frameCounter;
            if (elapseTime > 1)
            {
                FPS = frameCounter;
                frameCounter = 0;
                elapseTime = 0;
            }
        }

        public virtual void Active()
        { }

        public virtual void Deactive()
        { }
    }
}
