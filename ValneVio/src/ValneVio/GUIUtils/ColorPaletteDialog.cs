/*
 * A small fixed-size popup form that offers 40 preset colors as clickable panels in an 8-by-5
 * grid, plus a button that opens the standard ColorDialog. A choice stores the color for the Color
 * property, sets DialogResult.OK and closes the form. Panel borders are drawn straight onto each
 * panel to show normal, hover and pressed states. Escape is handled by a hidden button set as
 * CancelButton, which closes the form with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ValneVio.GUIUtils
{
    public class ColorPaletteDialog : Form
    {

        #region Private Member Variables
        //member variables
        private const byte mBorderNormalState = 0;
        /// <summary>
        /// These state codes are passed to drawButton; any other value, such as mBorderNormalState,
        /// draws a flat border.
        /// </summary>
        private const byte mBorderMouseUp = 1;
        private const byte mBorderMouseDown = 2;

        private Color mSelectedColor;
        /// <summary>
        /// CreateColorPanels indexes mColorPanel, mColorsArray and mPanelToolTipText up to this
        /// count, and all three arrays hold 40 entries.
        /// </summary>
        private byte mNumberOfColors = 40;
        private Panel[] mColorPanel = new Panel[40];
        /// <summary>
        /// The constructor reads this once for the button text, so setting MoreColorsString
        /// afterwards does not change the button.
        /// </summary>
        private string mMoreColorsButton = "Tap For More Colors...";
        //Colors:
        //WARNING: add a new entry also to tooltiptext when changing
        private Color[] mColorsArray = new Color[40]
        {
            Color.FromArgb(0,0,0), Color.FromArgb(153,51,0),
            Color.FromArgb(51,51,0), Color.FromArgb(0,51,0),
            Color.FromArgb(0,51,102), Color.FromArgb(0,0,128),
            Color.FromArgb(51,51,153), Color.FromArgb(51,51,51),

            Color.FromArgb(128,0,0), Color.FromArgb(255,102,0),
            Color.FromArgb(128,128,0), Color.FromArgb(0,128,0),
            Color.FromArgb(0,128,128), Color.FromArgb(0,0,255),
            Color.FromArgb(102,102,153), Color.FromArgb(128,128,128),

            Color.FromArgb(255,0,0), Color.FromArgb(255,153,0),
            Color.FromArgb(153,204,0), Color.FromArgb(51,153,102),
            Color.FromArgb(51,204,204), Color.FromArgb(51,102,255),
            Color.FromArgb(128,0,128), Color.FromArgb(153,153,153),

            Color.FromArgb(255,0,255), Color.FromArgb(255,204,0),
            Color.FromArgb(255,255,0), Color.FromArgb(0,255,0),
            Color.FromArgb(0,255,255), Color.FromArgb(0,204,255),
            Color.FromArgb(153,51,102), Color.FromArgb(192,192,192),

            Color.FromArgb(255,153,204), Color.FromArgb(255,204,153),
            Color.FromArgb(255,255,153), Color.FromArgb(204,255,204),
            Color.FromArgb(204,255,255), Color.FromArgb(153,204,255),
            Color.FromArgb(204,153,255), Color.FromArgb(255,255,255)
        };
        /// <summary>
        /// These entries line up by index with mColorsArray: entry i is the tooltip for color i.
        /// </summary>
        private string[] mPanelToolTipText = new string[40]{
            "Black","Brown","Olive Green","Dark Green","Dark Teal",
            "Dark blue","Indigo","Grey-80% ",
            "Dark Red","Orange","Dark Yellow","Green","Teal","Blue",
            "Blue-Grey","Grey-50%","Red","Light Orange","Lime","Sea Green",
            "Aqua","Light Blue","Violet","Grey-40","Pink","Gold","Yellow",
            "Bright Green","Turquiose","Sky Blue","Plum","Silver","Rose",
            "Toan","Light Yellow","Light Green","Light Turquoise",
            "Pale Blue","Lavendar","White"
        };

        private Button mAdditionalColorButton = new Button();
        private Button mNothingClickedButton = new Button();

        #endregion

        #region Constrcutors
        public ColorPaletteDialog(int x, int y)
        {
            this.Size = new Size(158, 132);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            // Turning off ControlBox removes the title-bar buttons, so the form can only close
            // through a selection, the More Colors button or Escape.
            this.MaximizeBox = this.ControlBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.CenterToScreen();
            this.Location = new Point(x, y);

            CreateColorPanels();

            //	Additional Colors option
            mAdditionalColorButton.Text = MoreColorsString;
            mAdditionalColorButton.Size = new Size(142, 22);
            // y = 99 places the button just under the fifth row of panels, which ends at y = 93.
            // Its width of 142 from x = 5 ends at x = 147, the same right edge as the last column.
            mAdditionalColorButton.Location = new Point(5, 99);
            mAdditionalColorButton.Click
                        += new EventHandler(mAdditionalColorButton_Click);
            mAdditionalColorButton.FlatStyle = FlatStyle.Popup;
            this.Controls.Add(mAdditionalColorButton);

            /* this button is just to catch 
             * escape key press 
             * and close form 
             * without any other
             * events fired */
            mNothingClickedButton.Size = new Size(5, 5);
            // Placing the button at (-10, -10) hides it off the form, but it can still act as the
            // CancelButton.
            mNothingClickedButton.Location = new Point(-10, -10);
            mNothingClickedButton.Click+=
                new EventHandler(mNothingClickedButton_Click);
            this.Controls.Add(mNothingClickedButton);

            this.mNothingClickedButton.TabIndex = 0;

            // Escape clicks the CancelButton, which closes the form with DialogResult.Cancel and
            // raises no selection.
            this.mNothingClickedButton.DialogResult =
                DialogResult.Cancel;
            this.CancelButton = this.mNothingClickedButton;
        }
        #endregion

        #region Public Properties

        public string MoreColorsString
        {
            get { return mMoreColorsButton; }
            set { mMoreColorsButton = value; }
        }
        public Color Color
        {
            get { return mSelectedColor; }
        }

        #endregion

        #region Methodes

        private void CreateColorPanels()
        {
            int panelSize = 16;
            int colorPanelPadding = 2, margin = 5;

            int SetRight=margin;
            int setTop=margin;
            // One ToolTip instance serves every panel.
            ToolTip toolt = new ToolTip();

            for (int i = 0; i < mNumberOfColors; i++)
            {
                mColorPanel[i] = new Panel();
                mColorPanel[i].Height = panelSize;
                mColorPanel[i].Width = panelSize;
                mColorPanel[i].Location = new System.Drawing.Point(SetRight,setTop);
                toolt.SetToolTip(mColorPanel[i],
                          mPanelToolTipText[i]);
                this.Controls.Add(mColorPanel[i]);

                // With margin 5 and a step of 18, x runs 5, 23, …, 113; 113 < 114 still steps to
                // 131, and at 131 the row wraps. That gives 8 columns at x = 5..131 and rows at y
                // = 5, 23, 41, 59, 77, so 40 panels fill exactly 5 rows.
                if (SetRight < (7*panelSize + colorPanelPadding))
                    SetRight += panelSize + colorPanelPadding;
                else
                {
                    SetRight = margin;
                    setTop += panelSize + colorPanelPadding;
                }
            }
            for (int i = 0; i < mNumberOfColors; i++)
            {
                mColorPanel[i].BackColor = mColorsArray[i];
                mColorPanel[i].MouseEnter +=
                    new EventHandler(colorPanel_MouseEnter);
                mColorPanel[i].MouseLeave +=
                    new EventHandler(colorPanel_MouseLeave);
                mColorPanel[i].MouseDown +=
                    new MouseEventHandler(colorPanel_MouseDown);
                // The selection is made on mouse-up rather than on click, taking the panel's
                // BackColor that was just set from mColorsArray.
                mColorPanel[i].MouseUp +=
                    new MouseEventHandler((a, b) =>
                {
                    Panel panl = (Panel)a;

                    mSelectedColor = panl.BackColor;
                    DialogResult = DialogResult.OK;
                    this.Close();
                });
                mColorPanel[i].Paint +=
                    new PaintEventHandler(colorPanels_Paint);
            }
        }

        #endregion


        #region PanelDrawing

        //redraws the buttons based on what happened to them
        private void drawButton(object sender, byte stateOfButton)
        {
            //Get the Panel
            Panel p1 = (Panel)sender;

            //Create Graphics object to draw on
            Graphics e = p1.CreateGraphics();

            // The borders are drawn through CreateGraphics outside the Paint cycle, so a hover or
            // pressed border lasts only until the panel repaints, when colorPanels_Paint draws the
            // normal border again.
            Pen penLightLight, penDarkDark;

            // The mouse-up state draws light top/left and dark bottom/right edges for a raised
            // look, the pressed state swaps them for a sunken look, and any other state draws all
            // four edges in ControlDark.
            if (stateOfButton == mBorderMouseUp)
            {
                penLightLight = new Pen(SystemColors.ControlLightLight);
                penDarkDark = new Pen(SystemColors.ControlDarkDark);
            }
            else if (stateOfButton == mBorderMouseDown)
            {
                penLightLight = new Pen(SystemColors.ControlDarkDark);
                penDarkDark = new Pen(SystemColors.ControlLightLight);
            }
            else
            {
                penLightLight = new Pen(SystemColors.ControlDark);
                penDarkDark = new Pen(SystemColors.ControlDark);
            }
            Point topLeftP1, topRightP1, bottomLeftP1, bottomRightP1;
            Rectangle r1 = p1.ClientRectangle;

            topLeftP1 = new Point(r1.Left, r1.Top);
            // Right and Bottom are one past the last pixel, so 1 is subtracted to keep the edges
            // inside the panel.
            topRightP1 = new Point(r1.Right - 1, r1.Top);
            bottomLeftP1 = new Point(r1.Left, r1.Bottom - 1);
            bottomRightP1 = new Point(r1.Right - 1, r1.Bottom - 1);

            e.DrawLine(penLightLight, topLeftP1, topRightP1);
            e.DrawLine(penLightLight, topLeftP1, bottomLeftP1);
            e.DrawLine(penDarkDark, topRightP1, bottomRightP1);
            e.DrawLine(penDarkDark, bottomLeftP1, bottomRightP1);

        }
        #endregion

        #region Event handlers
        /**
         * Event handlers  for panels
         **/
        private void colorPanels_Paint(object sender,
            PaintEventArgs e)
        {
            drawButton(sender, mBorderNormalState);
        }

        private void mAdditionalColorButton_Click(object sender,
            EventArgs e)
        {
            ColorDialog colDlg = new ColorDialog();
            colDlg.FullOpen = true;
            // If the ColorDialog is cancelled, mSelectedColor and DialogResult are left unchanged,
            // but the palette still closes below.
            if (colDlg.ShowDialog() == DialogResult.OK)
            {
                mSelectedColor = colDlg.Color;
                DialogResult = DialogResult.OK;
            }
            colDlg.Dispose();
            this.Close();
        }

        void mNothingClickedButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// This shows the sunken border; the mouse-up handler then makes the selection and closes
        /// the form.
        /// </summary>
        void colorPanel_MouseDown(object sender, MouseEventArgs e)
        {
            drawButton(sender, mBorderMouseDown);
        }

        private void colorPanel_MouseLeave(object sender,
            EventArgs e)
        {
            drawButton(sender, mBorderNormalState);
        }

        private void colorPanel_MouseEnter(object sender,
            EventArgs e)
        {
            drawButton(sender, mBorderMouseUp);
        }
        #endregion
    }
}
