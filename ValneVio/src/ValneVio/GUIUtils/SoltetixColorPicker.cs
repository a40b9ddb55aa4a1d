/*
 * Shows a palette of color swatches in a fixed tool window and lets the user pick, edit, add and
 * delete entries, reporting each choice through ColorChanged. The list colors and the panel list
 * colorPanels share selectedIndex as their index, and each change to the list is followed by
 * CreateColorPanels and then UpdateLayout so the swatches and the window size keep up. The palette
 * and the slider flag are read from a per-group key under HKEY_CURRENT_USER when the form is built
 * or ColorGroup is set, with a built-in 40-color palette used when the key is missing. They are
 * written back each time the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using ValneVio.SystemUtils;
using System.Diagnostics;

namespace ValneVio.GUIUtils
{
    /// <summary>
    /// Small tool window listing a palette of 20 by 20 swatches, six per row, with optional RGB
    /// sliders; the palette and slider visibility persist per ColorGroup under the current user's
    /// registry.
    /// </summary>
    public class SoltetixColorPicker : Form
    {
        /// <summary>
        /// Raised with a SoltetixColorButton.EAColorChanged argument that carries selectedColor, so
        /// a handler reads the color from that argument rather than from the sender.
        /// </summary>
        public event EventHandler ColorChanged;
        /// <summary>
        /// Same text as the starting value of colorGroup, so a default-constructed picker reads and
        /// writes this group.
        /// </summary>
        public const string DefaultGroup = "Default";
        
        /// <summary>
        /// Index into both colors and colorPanels, which are kept the same length; -1 means nothing
        /// is selected.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Palette in display order; position i is saved as value "Color" + (i + 1), so reordering
        /// the list renumbers the stored entries.
        /// </summary>
        private List<Color> colors = new List<Color>();
        private List<Panel> colorPanels = new List<Panel>();
        /// <summary>
        /// Round-trips through the "BowColor" registry value; UpdateLayout reads it to choose the
        /// client width and the toggle arrow.
        /// </summary>
        private bool slidersVisible;
        private IContainer components;
        private Button toggleButton;
        private ValueScrollbar redScrollbar;
        private ValueScrollbar greenScrollbar;
        private ValueScrollbar blueScrollbar;
        private Button addButton;
        private Button okButton;
        /// <summary>
        /// Color reported by ColorChanged; it stays black until a swatch is clicked, a slider moves
        /// or the property is set.
        /// </summary>
        private Color selectedColor = Color.Black;
        private string colorGroup = "Default";

        /// <summary>
        /// Loads the default group before InitializeComponent; falls back to the built-in palette
        /// only when the group's key does not exist.
        /// </summary>
        public SoltetixColorPicker():base()
        {
            // Runs before InitializeComponent because it touches only colors and slidersVisible,
            // not controls; a key that exists but holds no valid ColorN entries leaves the palette
            // empty instead of falling back.
            if (!LoadColors())
            {
                AddDefaultColors();
            }
            InitializeComponent();
        }
        /// <summary>
        /// Chaining to the parameterless constructor loads the palette and creates the controls
        /// before the window is positioned.
        /// </summary>
        public SoltetixColorPicker(int x, int y):this()
        {
            // Location is set after CenterToScreen so the explicit position wins.
            CenterToScreen();
            this.Location = new Point(x, y);
        }

        /// <summary>
        /// The setter does not move the sliders or frame a swatch; HandleLoad copies the value into
        /// the sliders, so it takes effect only when set before the form loads.
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return selectedColor;
            }

            set
            {
                selectedColor = value;
            }
        }

        /// <summary>
        /// Switching groups does not save the previous group's palette, because saving happens only
        /// at close; the panels are rebuilt from the new list only in HandleLoad or after an add or
        /// delete.
        /// </summary>
        public string ColorGroup
        {
            get
            {
                return colorGroup;
            }

            set
            {
                colorGroup = value;
                // LoadColors clears the list only when the key exists, so a missing key clears it
                // here before the defaults are added.
                if(!LoadColors())
                {
                    colors.Clear();
                    AddDefaultColors();
                }
            }
        }

        /// <summary>
        /// Panels are built here, not in the constructor, because CreateColorPanels also moves
        /// addButton, which exists only after InitializeComponent.
        /// </summary>
        private void HandleLoad(object sender, EventArgs e)
        {
            CreateColorPanels();
            UpdateLayout();
            // Setting the sliders only moves them; ValueScrollbar raises ValueChanged for the
            // user's own moves alone.
            redScrollbar.Value = selectedColor.R;
            greenScrollbar.Value = selectedColor.G;
            blueScrollbar.Value = selectedColor.B;
        }

        private void HandleFormClosed(object sender, FormClosedEventArgs e)
        {
            // Saves on every close, including cancel, so palette edits and slider visibility
            // persist either way.
            SaveColors();
        }

        /// <summary>
        /// The bounds test compares the mouse point with Location, so e must give screen
        /// coordinates, the same space as the form's position.
        /// </summary>
        private void HandleOutsideMouseClick(object sender, MouseEventArgs e)
        {
            Trace.WriteLine(e.X.ToString() + " " + e.Y.ToString());
            // Clicks within 20 pixels of the form are ignored; farther clicks cancel and close it.
            if (Location.X - 20 <= e.X && e.X <= Location.X + Width + 20 &&
                    Location.Y - 20 <= e.Y && e.Y <= Location.Y + Height + 20)
            {
                //don't do anything
            }
            else
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void HandleToggleClick(object sender, EventArgs e)
        {
            // Only the flag and layout change; the sliders keep their values while hidden.
            slidersVisible = !slidersVisible;
            UpdateLayout();
        }

        /// <summary>
        /// Fires for any of the three sliders; the byte casts hold because InitializeComponent
        /// limits each slider to 0 through 255. Example: sliders at 255, 128 and 0 with swatch 3
        /// selected turn colors[3] and its panel orange, and that is saved at close.
        /// </summary>
        private void HandleScrollbarValueChanged(object sender, EventArgs e)
        {
            // Moving a slider also rewrites the selected swatch, so the palette entry is edited in
            // place.
            selectedColor = Color.FromArgb((byte)redScrollbar.Value, (byte)greenScrollbar.Value, (byte)blueScrollbar.Value);
            if (IsSelectionValid())
            {
                colors[selectedIndex] = selectedColor;
                colorPanels[selectedIndex].BackColor = selectedColor;
            }
            // Raised even with no swatch selected, so listeners follow the sliders alone.
            RaiseColorChanged();           
        }
        /// <summary>
        /// The base handler is still called after Delete or Escape, so those keys also get normal
        /// processing.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // 0x100 and 0x104 are WM_KEYDOWN and WM_SYSKEYDOWN; other messages pass straight to
            // the base.
            if (msg.Msg == 0x100 || msg.Msg == 0x104)
            {
                if (keyData == Keys.Delete)
                {
                    if (IsSelectionValid())
                    {
                        // Removing shifts later entries down, so panels are rebuilt and the
                        // selection cleared to keep indices aligned.
                        colors.RemoveAt(selectedIndex);
                        CreateColorPanels();
                        UpdateLayout();
                        // The rebuilt panels paint later from the message loop, so they already
                        // see -1 and no frame is drawn.
                        selectedIndex = -1;
                    }
                }
                if (keyData == Keys.Escape)
                {
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        /// <summary>
        /// Rebuilds all swatch panels from colors; the add button is placed in the next free grid
        /// cell after the last swatch.
        /// </summary>
        private void CreateColorPanels()
        {
            // Old panels are taken off the form before the list is cleared, otherwise they would
            // stay visible under the new ones.
            foreach (Panel item in colorPanels)
            {
                Controls.Remove(item);
            }
            colorPanels.Clear();
            // One-pixel margin from the form's top-left corner for the swatch grid.
            byte border = 1;
            for (int i = 0; i < colors.Count; i++)
            {
                // Grid cell of 22 pixels: 20 for the swatch plus a 2 pixel gap; swatch 7 sits at
                // column 1, row 1, at (23,23).
                int col = i % 6;
                int row = i / 6;
                Panel panel = new Panel();
                panel.BackColor = colors[i];
                panel.Width = 20;
                panel.Height = 20;
                panel.Location = new Point(border + col * 22, border + row * 22);
                // Every swatch gets the same name, so panels are found by reference, not by name.
                panel.Name = "custom";
                panel.Paint += HandlePanelPaint;
                panel.Click += HandlePanelClick;
                // Double-click selects the swatch and accepts the dialog at once.
                panel.DoubleClick += (a, b) =>
                {
                    for (int j = 0; j < colorPanels.Count; j++)
                    {
                        if (colorPanels[j] == a)
                        {
                            selectedIndex = j;
                            break;
                        }
                    }
                    // selectedColor is not updated here; the reported color is the one set by the
                    // preceding single click.
                    RaiseColorChanged();
                    DialogResult = DialogResult.OK;
                    Close();
                };
                colorPanels.Add(panel);
                Controls.Add(panel);
            }
            addButton.Size = new Size(20, 20);
            // The button takes the cell after the last swatch; with 40 colors that is column 40 %
            // 6 = 4, row 40 / 6 = 6, giving (1 + 88, 132) = (89, 132).
            addButton.Location = new Point(border + colors.Count % 6 * 22, colors.Count / 6 * 22);
        }
        /// <summary>
        /// Called for every swatch on each repaint; with no valid selection nothing is drawn.
        /// </summary>
        private void HandlePanelPaint(object sender, PaintEventArgs e)
        {
            if (!IsSelectionValid())
            {
                return;
            }
            // Only the selected swatch gets a 2 pixel dark gray frame.
            if (colorPanels[selectedIndex] == sender)
            {
                Color color = Color.DarkGray;
                // A 2-pixel pen on an 18 by 18 rectangle at (1,1) keeps the frame inside the 20 by
                // 20 panel.
                e.Graphics.DrawRectangle(new Pen(color, 2), 1, 1, 18, 18);
            }
        }
        /// <summary>
        /// If the sender is not found, selectedIndex keeps its earlier value.
        /// </summary>
        private void HandlePanelClick(object sender, EventArgs e)
        {
            for (int i = 0; i < colorPanels.Count; i++)
            {
                if (colorPanels[i] == sender)
                {
                    selectedIndex = i;
                    break;
                }
            }
            // invalidate, so the previously selected panel is redrawn
            for (int i = 0; i < colorPanels.Count; i++)
            {
                colorPanels[i].Invalidate();
            }
            if (!Arrays.IsInArrayRange(selectedIndex, colorPanels))
            {
                return;
            }
            // Setting the sliders raises no ValueChanged, so the swatch keeps its color while all
            // three are set.
            redScrollbar.Value = colors[selectedIndex].R;
            greenScrollbar.Value = colors[selectedIndex].G;
            blueScrollbar.Value = colors[selectedIndex].B;
            selectedColor = colors[selectedIndex];
            RaiseColorChanged();
        }

        /// <summary>
        /// The window height is the larger of the grid height and the OK button's bottom plus 1;
        /// with 5 colors the grid needs ceil(6/6) = 1 row, 22 pixels, so the designer button at y
        /// 90 and height 23 sets it to 114.
        /// </summary>
        private void UpdateLayout()
        {
            // Rows needed for the swatches plus the add button: 40 colors and the button take
            // ceil(41/6)=7 rows, 154 pixels.
            int height = (int)(Math.Ceiling((colors.Count + 1) / 6f) * 22) + 0;
            if (okButton.Location.Y + okButton.Height + 1 > height)
            {
                height = okButton.Location.Y + okButton.Height + 1;
            }
            // 134 is the width of six 22 pixel cells plus a small margin; the slider column is
            // added only when sliders are shown.
            int width = 134 + toggleButton.Width;
            if (slidersVisible)
            {
                toggleButton.Text = "<";
                width += 2 + redScrollbar.Width + 2;
            }
            else
            {
                toggleButton.Text = ">";
            }
            // The toggle button is anchored top and bottom, so this resize stretches it to the new
            // height.
            ClientSize = new Size(width, height);

            toggleButton.Location = new Point(134, toggleButton.Location.Y);
            redScrollbar.Location = new Point(toggleButton.Location.X + toggleButton.Width + 2, redScrollbar.Location.Y);
            greenScrollbar.Location = new Point(toggleButton.Location.X + toggleButton.Width + 2, greenScrollbar.Location.Y);
            blueScrollbar.Location = new Point(toggleButton.Location.X + toggleButton.Width + 2, blueScrollbar.Location.Y);
            okButton.Location = new Point(toggleButton.Location.X + toggleButton.Width + 2 + blueScrollbar.Width - okButton.Width, okButton.Location.Y);

            // Called last so the on-screen check sees the final size.
            FormUtils.AssureFormIsWholeOnScreen(this);
        }
        private void RaiseColorChanged()
        {
            if (ColorChanged == null)
            {
                return;
            }
            ColorChanged(this, new SoltetixColorButton.EAColorChanged(selectedColor));
        }
        /// <summary>
        /// Returns true whenever the key exists, even if it holds no colors. Example: "255 128 0"
        /// adds orange, while "255,128,0" splits into one part and is skipped, and reading goes on
        /// with the next number.
        /// </summary>
        private bool LoadColors()
        {
            // Each color is stored as "Color1", "Color2", … holding "R G B" as decimal bytes.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\SampleVendor\Software\SoltetixHooks\ColorDropDown\" + colorGroup);
            if (key == null)
            {
                return false;
            }
            colors.Clear();
            {
                int i = 0;
                while (true)
                {
                    string valueName = "Color" + (i + 1).ToString();
                    object value = key.GetValue(valueName);
                    // Stops at the first missing or non-string value, so a gap in numbering ends
                    // the palette; malformed strings are skipped but counting continues.
                    if (value == null || !(value is string))
                    {
                        break;
                    }
                    string[] spl = ((string)value).Split(' ');
                    byte r, g, b;
                    if (spl.Length == 3 && byte.TryParse(spl[0], out r) && byte.TryParse(spl[1], out g) && byte.TryParse(spl[2], out b))
                    {
                        colors.Add(Color.FromArgb(r, g, b));
                    }
                    i++;
                }
            }
            // Stores whether the sliders are shown.
            object obj = key.GetValue("BowColor");
            // If BowColor is absent or not a string, slidersVisible keeps its current value.
            if (obj != null && obj is string)
            {
                if (!bool.TryParse((string)obj, out slidersVisible))
                {
                    slidersVisible = false;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs from HandleFormClosed; the key is opened writable only to clear it, then reopened
        /// with CreateSubKey, which also creates the path on first save.
        /// </summary>
        private void SaveColors()
        {
            RegistryKey rootKey = Registry.CurrentUser;
            //clear old values
            RegistryKey key;
            key = rootKey.OpenSubKey(@"Software\SampleVendor\Software\SoltetixHooks\ColorDropDown\" + colorGroup, true);
            if (key != null)
            {
                // All values are deleted first so removed colors do not leave stale
                // higher-numbered entries behind.
                string[] subVals = key.GetValueNames();
                for (int i = 0; i < subVals.Length; i++)
                {
                    key.DeleteValue(subVals[i]);
                }
                key.Close();
            }
            key = rootKey.CreateSubKey(@"Software\SampleVendor\Software\SoltetixHooks\ColorDropDown\" + colorGroup);
            for (int i = 0; i < colors.Count; i++)
            {
                // Only R, G and B are written, so colors reload fully opaque.
                key.SetValue("Color" + (i + 1).ToString(), colors[i].R.ToString() + " " + colors[i].G.ToString() + " " + colors[i].B.ToString());
            }
            // bool.ToString writes "True" or "False", which bool.TryParse in LoadColors reads
            // back.
            key.SetValue("BowColor", slidersVisible.ToString());
        }

        /// <summary>
        /// Appends 40 colors without clearing; both callers start from an empty list. The groups of
        /// eight in the source do not match the six-wide grid rows.
        /// </summary>
        private void AddDefaultColors()
        {
            colors.Add(Color.FromArgb(0, 0, 0));

            colors.Add(Color.FromArgb(153, 51, 0));
            colors.Add(Color.FromArgb(51, 51, 0));
            colors.Add(Color.FromArgb(0, 51, 0));
            colors.Add(Color.FromArgb(0, 51, 102));
            colors.Add(Color.FromArgb(0, 0, 128));
            colors.Add(Color.FromArgb(51, 51, 153));
            colors.Add(Color.FromArgb(51, 51, 51));

            colors.Add(Color.FromArgb(128, 0, 0));
            colors.Add(Color.FromArgb(255, 102, 0));
            colors.Add(Color.FromArgb(128, 128, 0));
            colors.Add(Color.FromArgb(0, 128, 0));
            colors.Add(Color.FromArgb(0, 128, 128));
            colors.Add(Color.FromArgb(0, 0, 255));
            colors.Add(Color.FromArgb(102, 102, 153));
            colors.Add(Color.FromArgb(128, 128, 128));

            colors.Add(Color.FromArgb(255, 0, 0));
            colors.Add(Color.FromArgb(255, 153, 0));
            colors.Add(Color.FromArgb(153, 204, 0));
            colors.Add(Color.FromArgb(51, 153, 102));
            colors.Add(Color.FromArgb(51, 204, 204));
            colors.Add(Color.FromArgb(51, 102, 255));
            colors.Add(Color.FromArgb(128, 0, 128));
            colors.Add(Color.FromArgb(153, 153, 153));

            colors.Add(Color.FromArgb(255, 0, 255));
            colors.Add(Color.FromArgb(255, 204, 0));
            colors.Add(Color.FromArgb(255, 255, 0));
            colors.Add(Color.FromArgb(0, 255, 0));
            colors.Add(Color.FromArgb(0, 255, 255));
            colors.Add(Color.FromArgb(0, 204, 255));
            colors.Add(Color.FromArgb(153, 51, 102));
            colors.Add(Color.FromArgb(192, 192, 192));

            colors.Add(Color.FromArgb(255, 153, 204));
            colors.Add(Color.FromArgb(255, 204, 153));
            colors.Add(Color.FromArgb(255, 255, 153));
            colors.Add(Color.FromArgb(204, 255, 204));
            colors.Add(Color.FromArgb(204, 255, 255));
            colors.Add(Color.FromArgb(153, 204, 255));
            colors.Add(Color.FromArgb(204, 153, 255));
            colors.Add(Color.FromArgb(255, 255, 255));
        }

        /// <summary>
        /// Checked against colorPanels, not colors; the two lists have the same length only after
        /// CreateColorPanels has run.
        /// </summary>
        private bool IsSelectionValid()
        {
            return Arrays.IsInArrayRange(selectedIndex, colorPanels);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets up the toggle, add and OK buttons and three sliders limited to 0 through 255. The
        /// add button appends the current slider color, selects it and rebuilds the grid, and the
        /// OK button closes the form with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.toggleButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.blueScrollbar = new ValueScrollbar();
            this.greenScrollbar = new ValueScrollbar();
            this.redScrollbar = new ValueScrollbar();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // eella
            // 
            this.toggleButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
            this.toggleButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.toggleButton.Location = new System.Drawing.Point(98, 3);
            this.toggleButton.Name = "eella";
            this.toggleButton.Size = new System.Drawing.Size(18, 113);
            this.toggleButton.TabIndex = 0;
            this.toggleButton.Text = ">";
            this.toggleButton.UseVisualStyleBackColor = true;
            this.toggleButton.Click += new System.EventHandler(this.HandleToggleClick);
            // 
            // ellb
            // 
            this.addButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.addButton.Location = new System.Drawing.Point(13, 49);
            this.addButton.Name = "ellb";
            this.addButton.Size = new System.Drawing.Size(30, 23);
            this.addButton.TabIndex = 2;
            this.addButton.Text = "+";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += (a, b) =>
            {
                colors.Add(Color.FromArgb((byte)redScrollbar.Value, (byte)greenScrollbar.Value, (byte)blueScrollbar.Value));
                selectedIndex = colors.Count - 1;
                CreateColorPanels();
                UpdateLayout();
                RaiseColorChanged();
            };
            // 
            // ellf
            // 
            this.blueScrollbar.BackColor = System.Drawing.Color.Transparent;
            this.blueScrollbar.BackgroundColor = System.Drawing.Color.Blue;
            this.blueScrollbar.BackgroundText = "Blue:";
            this.blueScrollbar.BackgroundTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
            this.blueScrollbar.DefaultValue = 0;
            this.blueScrollbar.HighRange = 255;
            this.blueScrollbar.InnerRectFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            this.blueScrollbar.InnerRectOutColor = System.Drawing.Color.Black;
            this.blueScrollbar.Location = new System.Drawing.Point(122, 61);
            this.blueScrollbar.LowRange = 0;
            this.blueScrollbar.Name = "ellf";
            this.blueScrollbar.OuterRectOutColor = System.Drawing.Color.Black;
            this.blueScrollbar.Size = new System.Drawing.Size(179, 23);
            this.blueScrollbar.SliderSize = 30;
            this.blueScrollbar.TabIndex = 1;
            this.blueScrollbar.TextColor = System.Drawing.Color.White;
            this.blueScrollbar.TextSize = 8;
            this.blueScrollbar.Value = 0;
            this.blueScrollbar.ValueChanged += new System.EventHandler(this.HandleScrollbarValueChanged);
            // 
            // ellg
            // 
            this.greenScrollbar.BackColor = System.Drawing.Color.Transparent;
            this.greenScrollbar.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.greenScrollbar.BackgroundText = "Green:";
            this.greenScrollbar.BackgroundTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.greenScrollbar.DefaultValue = 0;
            this.greenScrollbar.HighRange = 255;
            this.greenScrollbar.InnerRectFillColor = System.Drawing.Color.Lime;
            this.greenScrollbar.InnerRectOutColor = System.Drawing.Color.Black;
            this.greenScrollbar.Location = new System.Drawing.Point(122, 32);
            this.greenScrollbar.LowRange = 0;
            this.greenScrollbar.Name = "ellg";
            this.greenScrollbar.OuterRectOutColor = System.Drawing.Color.Black;
            this.greenScrollbar.Size = new System.Drawing.Size(179, 23);
            this.greenScrollbar.SliderSize = 30;
            this.greenScrollbar.TabIndex = 1;
            this.greenScrollbar.TextColor = System.Drawing.Color.White;
            this.greenScrollbar.TextSize = 8;
            this.greenScrollbar.Value = 0;
            this.greenScrollbar.ValueChanged += new System.EventHandler(this.HandleScrollbarValueChanged);
            // 
            // ellh
            // 
            this.redScrollbar.BackColor = System.Drawing.Color.Transparent;
            this.redScrollbar.BackgroundColor = System.Drawing.Color.Red;
            this.redScrollbar.BackgroundText = "Red:";
            this.redScrollbar.BackgroundTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.redScrollbar.DefaultValue = 0;
            this.redScrollbar.HighRange = 255;
            this.redScrollbar.InnerRectFillColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(128)))));
            this.redScrollbar.InnerRectOutColor = System.Drawing.Color.Black;
            this.redScrollbar.Location = new System.Drawing.Point(122, 3);
            this.redScrollbar.LowRange = 0;
            this.redScrollbar.Name = "ellh";
            this.redScrollbar.OuterRectOutColor = System.Drawing.Color.Black;
            this.redScrollbar.Size = new System.Drawing.Size(179, 23);
            this.redScrollbar.SliderSize = 30;
            this.redScrollbar.TabIndex = 1;
            this.redScrollbar.TextColor = System.Drawing.Color.White;
            this.redScrollbar.TextSize = 8;
            this.redScrollbar.Value = 0;
            this.redScrollbar.ValueChanged += new System.EventHandler(this.HandleScrollbarValueChanged);
            // 
            // ellc
            // 
            this.okButton.Location = new System.Drawing.Point(226, 90);
            this.okButton.Name = "ellc";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += (a, b) =>
            {
                DialogResult = DialogResult.OK;
                Close();
            };
            // 
            // StColorDropDown
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(313, 118);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.blueScrollbar);
            this.Controls.Add(this.greenScrollbar);
            this.Controls.Add(this.redScrollbar);
            this.Controls.Add(this.toggleButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StColorDropDown";
            this.Text = "Select color";
            this.TopMost = true;
            this.Load += this.HandleLoad;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.HandleFormClosed);
            this.ResumeLayout(false);
        }
    }

}
