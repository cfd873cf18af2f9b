/*
 * Tests the Form control without the game fixture: it checks how arrows move focus over a grid of
 * controls, how Enter and Esc click buttons for one update, how a trackbar and a checkbox write
 * into an edited object, and how the focus round-trips through SaveState and LoadState. Each test
 * builds its form with NewForm and drives it through Update calls from the Press helper.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using MissionLib;
using MissionLib.Forms;
using MissionLib.Forms.Controls;
using Xunit;

namespace Mission.Tests
{
    public class FormTests
    {
        /// <summary>
        /// A click plays "menu-click"; with sound off Play returns before it needs a SoundEffect.
        /// </summary>
        private static Form NewForm()
        {
            SourcesData sources = new SourcesData();
            sources.Sounds["menu-click"] = new SoundData { Settings = new GameSettings { Sound = false } };
            // The Form gets null for its first argument, so nothing here needs the GraphicsDevice
            // that the "game" collection provides.
            return new Form(null, sources);
        }

        /// <summary>
        /// One update with the keys down; an arrow is let go in a second update, so the next
        /// press of it counts again.
        /// </summary>
        private static void Press(Form form, MoveKey arrow = MoveKey.None, bool enter = false, bool exit = false)
        {
            form.Update(new GameTime(), new KeysState { Arrow = arrow, Enter = enter, Exit = exit }, new TouchData());
            // Only an arrow gets a release update. After an Enter or Exit press, the next Press
            // call is the update that clears Clicked.
            if (arrow != MoveKey.None)
                form.Update(new GameTime(), new KeysState(), new TouchData());
        }

        [Fact]
        public void ArrowsMoveTheFocusEnterClicksItEscClicksTheEscButtonForOneUpdate()
        {
            Form form = NewForm();
            Button play = new Button(null, "Play");
            Button settings = new Button(null, "Settings");
            Button exit = new Button(null, "Exit") { EscClicked = true };
            form.AddControl(play);
            form.AddControl(settings);
            form.AddControl(exit);
            form.ColumnsMin = 2;
            // The focus starts on Play, so each move below starts from a known control.
            form.CurrentContorl = play;

            // Rows [Play, Settings], [Exit]: down from either column reaches Exit.
            Press(form, MoveKey.Down);
            Assert.Same(exit, form.CurrentContorl);
            Press(form, MoveKey.Up);
            Assert.Same(play, form.CurrentContorl);
            Press(form, MoveKey.Right);
            // Up from Exit landed on Play, the first column, so Right is needed to reach Settings.
            Assert.Same(settings, form.CurrentContorl);
            Press(form, MoveKey.Down);
            Assert.Same(exit, form.CurrentContorl);
            // A second Down on the bottom row leaves the focus on Exit, because the move does not
            // wrap to the top row.
            Press(form, MoveKey.Down);
            Assert.Same(exit, form.CurrentContorl);
            // A held arrow is one step: from Exit to Settings, not on to Play.
            for (int i = 0; i < 20; i++)
                form.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1)), new KeysState { Arrow = MoveKey.Left }, new TouchData());
            // Twenty updates of 0.1 s are two seconds of Left held without a release update, yet
            // the focus moved only once.
            Assert.Same(settings, form.CurrentContorl);

            form.CurrentContorl = settings;
            Press(form, enter: true);
            Assert.True(settings.Clicked);
            // Enter clicks only the focused button.
            Assert.False(play.Clicked || exit.Clicked);
            Press(form);
            // A Press with no keys is the next update, and it clears the click, so a click lasts
            // exactly one update.
            Assert.False(settings.Clicked);

            Press(form, exit: true);
            // Esc clicks the EscClicked button even though the focus is on Settings, and the Enter
            // click from before is gone.
            Assert.True(exit.Clicked);
            Assert.False(settings.Clicked);
        }

        [Fact]
        public void CheckboxAndTrackbarWriteSettingsAndShowedReadsThemBack()
        {
            Form form = NewForm();
            GameSettings settings = new GameSettings();
            form.EditedObject = settings;
            ControlTexture texture = new ControlTexture { Rect = new Rectangle(0, 0, 84, 152) };
            Trackbar speed = new Trackbar("Speed", "Speed", texture, 0.2f, 3, 140);
            Checkbox sound = new Checkbox("Sound", "Sound", texture);
            Button ok = new Button(null, "OK") { EnterClicked = true };
            form.AddControl(speed);
            form.AddControl(sound);
            form.AddControl(ok);
            form.CurrentContorl = speed;
            // Showed is called after the controls and focus are set, so the trackbar and checkbox
            // start from the edited object's values.
            form.Showed();

            // Speed 1 is step 40 of 140 over 0.2..3.
            Press(form, MoveKey.Right);
            // One step is (3 - 0.2) / 140 = 0.02, so Right gives 1.02, and two Lefts then give
            // 0.98.
            Assert.Equal(1.02f, settings.Speed, 4);
            Press(form, MoveKey.Left);
            Press(form, MoveKey.Left);
            Assert.Equal(0.98f, settings.Speed, 4);
            // Left and Right change the trackbar's value and do not move the focus.
            Assert.Same(speed, form.CurrentContorl);

            Press(form, MoveKey.Down);
            Press(form, MoveKey.Right);
            Assert.Same(sound, form.CurrentContorl);
            // The second Right flips the checkbox, and its value is written into Sound at once.
            Assert.False(settings.Sound);

            // Enter on a control that is no button clicks the EnterClicked one.
            Press(form, enter: true);
            Assert.True(ok.Clicked);

            // Values changed under the form are read again; the trackbar stops at its maximum.
            settings.CopyFrom(new GameSettings { Speed = 2.96f, Sound = true });
            form.Showed();
            Press(form, MoveKey.Left);
            Assert.False(settings.Sound);
            form.CurrentContorl = speed;
            Press(form, MoveKey.Right);
            // 2.96 is two steps below 3, so the third Right is held at the maximum, and the
            // equality check is exact.
            Press(form, MoveKey.Right);
            Press(form, MoveKey.Right);
            Assert.Equal(3f, settings.Speed);
        }

        [Fact]
        public void LoadStateReadsBackTheFocusSaveStateWrote()
        {
            Form saved = NewForm();
            Form loaded = NewForm();
            foreach (Form form in new[] { saved, loaded })
            {
                form.AddControl(new Button(null, "Play"));
                form.AddControl(new EmptyControl());
                // The EmptyControl in the middle makes the saved focus index 2 differ from a count
                // of buttons.
                form.AddControl(new Button(null, "Exit"));
                form.CurrentContorl = form.Controls[0];
            }
            saved.CurrentContorl = saved.Controls[2];

            MemoryStream memory = new MemoryStream();
            StreamWriter writer = new StreamWriter(memory);
            saved.SaveState(writer);
            // A line written after the state shows that LoadState reads only what SaveState wrote.
            writer.WriteLine("next");
            // StreamWriter buffers, so without Flush the memory stream would be empty. The
            // position is then rewound so reading starts at the state.
            writer.Flush();
            memory.Position = 0;
            StreamReader reader = new StreamReader(memory);
            loaded.LoadState(reader);

            Assert.Same(loaded.Controls[2], loaded.CurrentContorl);
            Assert.Equal("next", reader.ReadLine());
        }
    }
}
