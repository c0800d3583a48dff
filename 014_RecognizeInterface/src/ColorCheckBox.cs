/*
 * Draws a check box whose three-valued state replaces the standard Checked flag. Each left mouse
 * press moves the state to its next value and repaints. The paint routine draws a standard box,
 * then the letters of "XPS" in red, blue and green, in black, or not at all, depending on that
 * state. Every real change of the state raises StateDTNChangedEvent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RecognizeInterface
{
    /// <summary>Контрол CheckBox с расширенными возможностями.</summary>
    public class ColorCheckBox : CheckBox
    {
        /// <summary>Cостояния DTN.</summary>
        protected StateDTN m_state = StateDTN.CheckedColor;
        /// <summary>Cостояние DTN.</summary>
        public StateDTN state
        {
            get
            {
                return m_state;
            }

            set
            {
                // Repaint and notification happen only on a real change; assigning the current
                // value again does nothing.
                if (m_state != value)
                {
                    m_state = value;
                    Invalidate();

                    if (StateDTNChangedEvent != null)
                    {
                        StateDTNChangedEvent(this, new EventArgs());
                    }
                }
            }
        }

        public event EventHandler StateDTNChangedEvent;
        
        public ColorCheckBox()
        {
            // With AutoCheck off the base class no longer toggles Checked on click, so OnMouseDown
            // drives the state instead. UserPaint with AllPaintingInWmPaint hands all drawing to
            // OnPaint.
            AutoCheck = false;

            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            AutoSize = false;
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left)
            {
                // Cycles the integer value 0→1→2→0, so the enum is treated as having exactly three
                // values in that order. The property setter then repaints and raises the event.
                state = (StateDTN)(((int)state + 1) % 3);
            }

            base.OnMouseDown(mevent);
        }

        /// <summary>Расчет местоположения выводимой строки текста.</summary>
        /// <param name="_pevent">Объект, содержащий данные события Paint.</param>
        /// <param name="_baseRectangle">Базовый прямоугольник.</param>
        /// <param name="_text">Выводимый текст.</param>
        /// <param name="_font">Шрифт, используемый для перерисовки.</param>
        /// <returns>Прямоугольник.</returns>
        protected Rectangle evalRectangle(PaintEventArgs _pevent, Rectangle _baseRectangle, string _text, Font _font)
        {
            SizeF sz = _pevent.Graphics.MeasureString(_text, _font);
            // The rectangle starts at the base rectangle's right edge, one pixel from the top, as
            // wide as the measured text, leaving a pixel above and below. Text 40.6 wide in a
            // 20-high control gives (right, 1, 40, 18).
            return new Rectangle(_baseRectangle.Right, 1, (int)sz.Width, ClientRectangle.Height - 2);
        }
        
        protected override void OnPaint(PaintEventArgs pevent)
        {
            using (SolidBrush bk = new SolidBrush(BackColor))
            {
                pevent.Graphics.FillRectangle(bk, ClientRectangle);
            }
            
            Rectangle rcCheck = new Rectangle(1, 1, 16, 16);
            Rectangle rcXPSLetters;

            // Any state other than NoCheck shows the box ticked; the colored and monochrome states
            // differ only in how the letters are drawn.
            ControlPaint.DrawCheckBox(pevent.Graphics, rcCheck, state == StateDTN.NoCheck ? ButtonState.Normal : ButtonState.Checked);

            Font bb = new Font(Font.Name, Font.Size, Font.Style | FontStyle.Bold);
            // Letters start right after the 16-pixel box, at x 17 and y 1.
            rcXPSLetters = new Rectangle(rcCheck.Right, rcCheck.Left, rcCheck.Width, rcCheck.Height);

            string stXPS = "XPS";
            if (state != StateDTN.NoCheck)
            {
                SizeF textSize; textSize = new SizeF();
                textSize = pevent.Graphics.MeasureString(stXPS, bb);
                // Each letter advances by an equal third of the whole word's measured width; a
                // 30-pixel word gives a 10-pixel step.
                int letterInterval = (int)(textSize.Width / stXPS.Length);
                Color[] clColors = new Color[] { Color.Red, Color.Blue, Color.Green };

                for (short i = 0; i < stXPS.Length; i++)
                {
                    pevent.Graphics.DrawString(stXPS.Substring(i, 1), bb, new SolidBrush(state == StateDTN.CheckedColor ? clColors[i] : Color.Black), rcXPSLetters);
                    rcXPSLetters.X += letterInterval;
                }
            }
        }
    }
}
