using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MissionLib.Forms.Controls;

namespace MissionLib.Forms
{
    /// <summary>
    /// A grid of controls with one focused control. Arrows move the focus, Enter, Esc/Back and
    /// taps click buttons, and checkboxes and trackbars edit EditedObject by property name.
    /// </summary>
    public class Form
    {
        private Table border;
        private SourcesData sources;
        private SpriteBatch spriteBatch;

        public List<Control> Controls { get; private set; }
        public Control CurrentContorl { get; set; }

        /// <summary>
        /// Draws the border table around the controls; a form built with a null border has none.
        /// </summary>
        public bool ShowBorder;
        public bool AlignLeft;

        /// <summary>
        /// Added to every layer depth. The form draws from 0.95 + Zplus to below 0.96 + Zplus, so
        /// -0.01 keeps it under the dialogs drawn at 0.95.
        /// </summary>
        public float Zplus;

        public SpriteFont Font;
        public float TextScale { get; private set; }

        /// <summary>
        /// Draw uses the column count in this range that needs the least shrinking, the most
        /// columns on a tie.
        /// </summary>
        public byte ColumnsMin = 1;
        public byte ColumnsMax = 1;

        /// <summary>
        /// Gaps between columns and between rows, in screen pixels.
        /// </summary>
        public float ColumnSpace = 10;
        public float Space = 10;

        public IUpdatableObject EditedObject;

        /// <summary>
        /// The area the last Draw took, border included; Empty until the first Draw.
        /// </summary>
        public RectangleF LastFormRect { get; private set; }

        /// <summary>
        /// The column count of the last Draw, so the arrows follow the grid on screen.
        /// </summary>
        private int columns;
        private MoveKey lastArrow = MoveKey.None;

        public Form(Table border, SourcesData sources)
        {
            this.border = border;
            this.sources = sources;
            Controls = new List<Control>();
            TextScale = 0.5f;
            LastFormRect = RectangleF.Empty;
        }

        public void AddControl(Control control)
        {
            Controls.Add(control);
        }

        public void LoadContent(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        /// <summary>
        /// Called when the form is shown or its object changed under it: the controls take their
        /// values from EditedObject again.
        /// </summary>
        public void Showed()
        {
            if (EditedObject == null)
                return;
            foreach (Control control in Controls)
                control.ReadValue(EditedObject);
        }

        /// <summary>
        /// Enter and Exit come as one-update presses (GameManager makes them so); arrows come as
        /// held keys, so they act once, when pressed.
        /// </summary>
        public void Update(GameTime gameTime, KeysState keyState, TouchData touchs)
        {
            foreach (Control control in Controls)
            {
                Button button = control as Button;
                if (button != null)
                    button.Clicked = false;
            }

            if (ArrowPressed(keyState.Arrow))
            {
                bool sideways = keyState.Arrow == MoveKey.Left || keyState.Arrow == MoveKey.Right;
                int direction = keyState.Arrow == MoveKey.Left || keyState.Arrow == MoveKey.Up ? -1 : 1;
                // Left and right edit a focused checkbox or trackbar; on other controls they move the
                // focus.
                if (!sideways || !HasFocus || !CurrentContorl.ChangeValue(this, direction))
                    MoveFocus(keyState.Arrow);
            }

            if (keyState.Enter)
            {
                Button button = HasFocus ? CurrentContorl as Button : null;
                if (button == null)
                    button = Controls.Find(f => f is Button && ((Button)f).EnterClicked) as Button;
                if (button != null)
                    Click(button);
            }

            if (keyState.Exit || touchs.BackButton)
            {
                Button button = Controls.Find(f => f is Button && ((Button)f).EscClicked) as Button;
                if (button != null)
                    Click(button);
            }

            foreach (OneTouch touch in touchs.Touchs)
            {
                if (touch.Gesture != GestType.Tap)
                    continue;
                Vector2 point = touchs.Map(touch.Position);
                Control control = Controls.Find(f => f.Focusable && f.LastArea != RectangleF.Empty && f.LastArea.Contains(point.X, point.Y));
                if (control != null)
                {
                    CurrentContorl = control;
                    control.Tap(this, point);
                }
            }
        }

        internal void Click(Button button)
        {
            button.Clicked = true;
            if (button.PlaySound)
                sources.Sounds["menu-click"].Play(1, 0, false);
        }

        private bool HasFocus
        {
            get { return CurrentContorl != null && Controls.Contains(CurrentContorl); }
        }

        /// <summary>
        /// True in the update an arrow goes down: a held arrow is one step, as in the level list.
        /// </summary>
        private bool ArrowPressed(MoveKey arrow)
        {
            bool pressed = arrow != lastArrow && arrow != MoveKey.None;
            lastArrow = arrow;
            return pressed;
        }

        /// <summary>
        /// Left and right go to the previous or next control in order, up and down to the row
        /// above or below, where a shorter row gives its nearest column; rows with nothing to
        /// focus are passed over.
        /// </summary>
        private void MoveFocus(MoveKey arrow)
        {
            if (!HasFocus)
            {
                CurrentContorl = Controls.Find(f => f.Focusable);
                return;
            }
            if (arrow == MoveKey.Left || arrow == MoveKey.Right)
            {
                int step = arrow == MoveKey.Left ? -1 : 1;
                for (int i = Controls.IndexOf(CurrentContorl) + step; i >= 0 && i < Controls.Count; i += step)
                {
                    if (Controls[i].Focusable)
                    {
                        CurrentContorl = Controls[i];
                        return;
                    }
                }
                return;
            }

            List<List<Control>> rows = GetRows(Columns);
            int row = rows.FindIndex(f => f.Contains(CurrentContorl));
            int column = rows[row].IndexOf(CurrentContorl);
            int rowStep = arrow == MoveKey.Up ? -1 : 1;
            for (int r = row + rowStep; r >= 0 && r < rows.Count; r += rowStep)
            {
                int nearest = -1;
                for (int c = 0; c < rows[r].Count; c++)
                {
                    if (rows[r][c].Focusable && (nearest < 0 || Math.Abs(c - column) < Math.Abs(nearest - column)))
                        nearest = c;
                }
                if (nearest >= 0)
                {
                    CurrentContorl = rows[r][nearest];
                    return;
                }
            }
        }

        /// <summary>
        /// The last Draw's column count, kept inside ColumnsMin..ColumnsMax, which callers change
        /// between draws; ColumnsMin before the first Draw.
        /// </summary>
        private int Columns
        {
            get
            {
                return Math.Max(1, Math.Min(Math.Max(columns, ColumnsMin), Math.Max(ColumnsMin, ColumnsMax)));
            }
        }

        /// <summary>
        /// The controls in rows of at most count; an EmptyControl closes its row.
        /// </summary>
        private List<List<Control>> GetRows(int count)
        {
            List<List<Control>> rows = new List<List<Control>>();
            List<Control> row = null;
            foreach (Control control in Controls)
            {
                if (row == null || row.Count >= count)
                {
                    row = new List<Control>();
                    rows.Add(row);
                }
                row.Add(control);
                if (control is EmptyControl)
                    row = null;
            }
            return rows;
        }

        /// <summary>
        /// Lays the controls out in view, shrunk when they do not fit (never enlarged), and draws
        /// them in the caller's SpriteBatch Begin/End.
        /// </summary>
        public void Draw(GameTime gameTime, RectangleF view)
        {
            // In the game the view is zoomed by Settings.Scale, which the tables divide their
            // borders by; the text and gaps are divided too, so the form keeps its screen size.
            GameSettings settings = (border ?? sources.TableButton).Settings;
            float zoom = settings != null ? settings.Scale : 1;

            Vector2[] sizes = new Vector2[Controls.Count];
            float cellWidth = 0;
            for (int i = 0; i < Controls.Count; i++)
            {
                sizes[i] = Controls[i].Measure(this, zoom);
                cellWidth = Math.Max(cellWidth, sizes[i].X);
            }
            float columnSpace = ColumnSpace / zoom;
            float space = Space / zoom;
            float borderSize = 0;
            float frame = 0;
            if (ShowBorder && border != null)
            {
                borderSize = (border.Texture.Rect.Height - 2) / zoom;
                frame = borderSize + space;
            }

            // The column count that needs the least shrinking wins; on a tie, the more columns.
            List<List<Control>> rows = null;
            float scale = -1;
            float width = 0;
            float height = 0;
            for (int count = Math.Max(1, (int)ColumnsMin); count <= Math.Max(ColumnsMin, ColumnsMax); count++)
            {
                List<List<Control>> countRows = GetRows(count);
                float countWidth = count * cellWidth + (count - 1) * columnSpace;
                float countHeight = Math.Max(0, (countRows.Count - 1) * space);
                foreach (List<Control> row in countRows)
                    countHeight += RowHeight(row, sizes);
                float countScale = Math.Min(1, Math.Min(Fit(view.Width - 2 * frame, countWidth), Fit(view.Height - 2 * frame, countHeight)));
                if (countScale >= scale)
                {
                    scale = countScale;
                    rows = countRows;
                    columns = count;
                    width = countWidth;
                    height = countHeight;
                }
            }
            scale = Math.Max(scale, 0);

            float left = AlignLeft ? view.X + frame : view.X + (view.Width - width * scale) / 2;
            float y = view.Y + (view.Height - height * scale) / 2;
            float layerDepth = 0.95f + Zplus;
            if (frame > 0)
            {
                float innerWidth = width * scale + 2 * space;
                float innerHeight = height * scale + 2 * space;
                // The table centres its frame in the view it gets; this view is wider than the
                // frame so the table never shrinks it.
                border.Draw(spriteBatch, new RectangleF(left - space - 2 * borderSize, y - space - 2 * borderSize, innerWidth + 4 * borderSize, innerHeight + 4 * borderSize),
                    innerWidth, innerHeight, layerDepth);
            }
            LastFormRect = new RectangleF(left - frame, y - frame, width * scale + 2 * frame, height * scale + 2 * frame);

            foreach (List<Control> row in rows)
            {
                float rowHeight = RowHeight(row, sizes) * scale;
                float x = left;
                if (!AlignLeft)
                    x += (columns - row.Count) * (cellWidth + columnSpace) * scale / 2;
                foreach (Control control in row)
                {
                    control.Draw(this, spriteBatch, new RectangleF(x, y, cellWidth * scale, rowHeight), scale, zoom, control == CurrentContorl, layerDepth + 0.002f);
                    x += (cellWidth + columnSpace) * scale;
                }
                y += rowHeight + space * scale;
            }
        }

        private float RowHeight(List<Control> row, Vector2[] sizes)
        {
            float height = 0;
            foreach (Control control in row)
                height = Math.Max(height, sizes[Controls.IndexOf(control)].Y);
            return height;
        }

        private static float Fit(float available, float needed)
        {
            return needed > 0 ? available / needed : 1;
        }

        /// <summary>
        /// One line: the focused control's index in Controls, -1 for none.
        /// </summary>
        public void SaveState(StreamWriter stream)
        {
            stream.WriteLine(Controls.IndexOf(CurrentContorl));
        }

        public void LoadState(StreamReader stream)
        {
            int index = Convert.ToInt32(stream.ReadLine());
            // An index the form does not have (none was focused) leaves the focus as it is.
            if (index >= 0 && index < Controls.Count)
                CurrentContorl = Controls[index];
        }
    }
}
