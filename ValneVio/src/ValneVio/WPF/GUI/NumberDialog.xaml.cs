/*
 * A numeric entry dialog that pairs a slider with a text box. Each edit is filtered against a
 * pattern chosen from the slider's range and the allowed number of decimal places. Rejected edits
 * roll back to the last accepted text, and malformed or out-of-range values disable OK and make
 * the border pulse toward red. Slider moves and the confirmed value go to the single
 * ParentValueChanged callback so the caller can preview them live, and Cancel sends back the value
 * originally set through Value.
 */
using ValneVio.Mathematics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ValneVio.WPF.GUI
{
    public partial class NumberDialog : Window
    {
        public delegate void ParentValueChangedDelegate(float value);
        /// <summary>
        /// Valueが変更された際に呼ばれる
        /// </summary>
        public ParentValueChangedDelegate ParentValueChanged
        {
            set { parentValueChanged = value; }
        }
        /// <summary>
        /// Holds one callback only, so assigning ParentValueChanged replaces any earlier one. Null
        /// silences notifications, because every call site checks for null first.
        /// </summary>
        private ParentValueChangedDelegate parentValueChanged;

        private int numOfDecimalPlaces = 1;
        //背景色
        private Color colorLeft = Colors.Black;
        private Color colorRight = Colors.Gray;
        //枠線部分の色
        private Color colorLine = Colors.White;
        private double gradAngle = 45;
        //エラーの色
        private Color errorColor = Colors.Red;
        private Color defaultBoxColor = Colors.Black;

        //テキストボックス
        private string textBackup = string.Empty;
        //エラー時に色変更する処理
        private WPFAnimation wpfAnimation = new WPFAnimation();
        //エラー時の色変更の進み具合
        private int animationCount = 0;
        /// <summary>
        /// The value last given through the Value setter. Cancel_Click sends it to the parent so a
        /// live preview can be undone.
        /// </summary>
        private float valueBackup = 0;
        /// <summary>
        /// A re-entrancy guard: TextBox_OnTextChanged rewrites valueTextBox.Text, which raises
        /// TextChanged again, and this flag makes those nested calls return immediately. Every path
        /// past the guard clears the flag at the end.
        /// </summary>
        private bool textBoxChanging = false;
        public double MouseWheelStepSize
        {
            get { return slider.MouseWheelStepSize; }
            set { slider.MouseWheelStepSize = value; }
        }
        public string Description
        {
            get { return Title; }
            set { Title = value; }
        }
        public float Value
        {
            get
            {
                // Parses with '.' as the separator regardless of culture, which matches the
                // comma-to-point replacement done on each edit. Text that fails to parse, such as
                // an empty box or a lone '-', reads as 0.
                NumberFormatInfo numberFormatInfo = new NumberFormatInfo
                {
                    NumberDecimalSeparator = "."
                };
                try
                {
                    return (float)Convert.ToDouble(valueTextBox.Text, numberFormatInfo);
                }
                catch
                {
                    return 0;
                }
            }
            set
            {
                // The slider receives only the truncated whole part, so 2.7 gives 2 and -2.7 gives
                // -2, while the text box keeps the full value. The text assignment below runs the
                // validation again.
                slider.Value = (int)value;
                valueBackup = value;
                textBackup = value + string.Empty;
                valueTextBox.Text = value + string.Empty;
                valueTextBox.Focus();
                valueTextBox.SelectAll();
            }
        }
        public double MinValue
        {
            get { return slider.MinValue; }
            set
            {
                slider.MinValue = value;
                textBackup = MinValue + string.Empty;
                if (slider.Value < slider.MinValue)
                {
                    slider.Value = slider.MinValue;
                }
            }
        }
        public double MaxValue
        {
            get { return slider.MaxValue; }
            set
            {
                slider.MaxValue = value;
                if (slider.MaxValue < slider.Value)
                {
                    slider.Value = slider.MaxValue;
                }
            }
        }

        public int NumOfDecimalPlaces
        {
            get { return numOfDecimalPlaces; }
            set
            {
                numOfDecimalPlaces = value;
                MathUtils.PutToRange(ref numOfDecimalPlaces, 0, 5);
            }
        }

        public double DefaultValue
        {
            get { return slider.DefaultValue; }
            set { slider.DefaultValue = value; }
        }

        /// <summary>
        /// The Real* properties describe the visible panel inside the window's outer margin. For
        /// example, RealWidth of a 230-wide window is 230 - 15 * 2 = 200.
        /// </summary>
        public double RealLeft
        {
            get { return Left + 15; }
            set
            {
                Left = value - 15;
            }
        }
        public double RealTop
        {
            get { return Top + 15; }
            set
            {
                Top = value - 25;
            }
        }
        public double RealWidth
        {
            get
            {
                return Width - 15 * 2;
            }
        }
        public double RealHeight
        {
            get
            {
                return Height - 15 * 2 - 15;
            }
        }
        public Color BackgroundLeftColor
        {
            get { return colorLeft; }
            set
            {
                colorLeft = value;
                ReAngle();
            }
        }
        public Color BackgroundRightColor
        {
            get { return colorRight; }
            set
            {
                colorRight = value;
                ReAngle();
            }
        }
        
        public NumberDialog()
        {
            // The first callback blends each ARGB channel from defaultBoxColor toward errorColor
            // by animationCount/256. The counter climbs by 10 while even (0, 10, … 250, then
            // clamped to 255) and falls by 10 once odd (255, 245, … 5, then clamped to 0), so the
            // border pulses. At 250, red is 0 + 255·250/256 ≈ 249. The second callback resets the
            // counter and the border.
            wpfAnimation.Init((sender, e) =>
            {
                //色を変える
                float rate = animationCount / 256f;
                Color color = Color.FromArgb(
                    (byte)(defaultBoxColor.A + (errorColor.A - defaultBoxColor.A) * rate),
                    (byte)(defaultBoxColor.R + (errorColor.R - defaultBoxColor.R) * rate),
                    (byte)(defaultBoxColor.G + (errorColor.G - defaultBoxColor.G) * rate),
                    (byte)(defaultBoxColor.B + (errorColor.B - defaultBoxColor.B) * rate));
                borderElement.BorderBrush = new SolidColorBrush(color);
                if (animationCount % 2 == 0)
                {
                    animationCount += 10;
                    if (animationCount > 255)
                    {
                        animationCount = 255;
                    }
                }
                else
                {
                    animationCount -= 10;
                    if (animationCount < 0)
                    {
                        animationCount = 0;
                    }
                }
            },
            (sender, e) =>
            {
                animationCount = 0;
                borderElement.BorderBrush = new SolidColorBrush(defaultBoxColor);
            }
            );
            InitializeComponent();
            // Makes the lower bound the rollback text and validates the initial text once, so OK
            // starts out enabled or disabled to match it.
            textBackup = MinValue + string.Empty;
            //入力内容をチェック
            TextBox_OnTextChanged();
            //イベント登録
            Loaded += OnLoaded;

            //スライダーのイベントを追加。ただ入力するだけ。
            slider.ValueChanged += delegate
            {
                // Writing the slider value into the text box triggers validation, and the parent
                // receives every slider change as a float for live preview.
                valueTextBox.Text = slider.Value + string.Empty;
                if(parentValueChanged != null)
                {
                    parentValueChanged((float)slider.Value);
                }
                //ただ変えるだけだから
                if (!valueTextBox.IsFocused)
                {
                    valueTextBox.Focus();
                }
                valueTextBox.SelectAll();
            };
            valueTextBox.TextChanged += delegate
            {
                TextBox_OnTextChanged();
            };

            ReAngle();
        }
        /// <summary>
        /// 閉じた際にアニメーションを消す
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            wpfAnimation.Uninit();
            base.OnClosed(e);
        }
        private delegate void ColorChangedDelegate(Color color);
        private void BorderElement_ColorChange(Color color)
        {
            borderElement.BorderBrush = new SolidColorBrush(color);
        }

        /// <summary>
        /// 位置と大きさを設定
        /// </summary>
        /// <param name="mousePos">開いたマウスの位置</param>
        /// <param name="parentWindow">開いたUC</param>
        public void SetPosByMouseAndParentUC(Point mousePos, Control parentWindow)
        {
            // PointFromScreen of the screen origin gives the negated screen position of
            // parentWindow. If mousePos is relative to that control, -offsetWindow.X + mousePos.X
            // is the mouse's screen X. For example, with the control at screen x 200 and the mouse
            // at 50, the panel is centered on 250.
            Point offsetWindow = parentWindow.PointFromScreen(new Point(0, 0));
            RealLeft = -offsetWindow.X + mousePos.X - Width / 2;
            RealTop = -offsetWindow.Y
                  //画面の描画位置より一個下にUICのY座標が設定される。それなので戻す
                  //高さを足して調整
                  + ActualHeight;

            //入力UIがウインドウから見切れた時、射影する
            double areaWidth = SystemParameters.PrimaryScreenWidth;
            // If the right edge runs past the primary screen, the panel is pulled back to that
            // edge. Otherwise it may not start left of the parent control's left edge.
            if (areaWidth < Left + RealWidth)
            {
                RealLeft = areaWidth - RealWidth;
            }
            else if (RealLeft < -offsetWindow.X)
            {
                RealLeft = -offsetWindow.X;
            }
            double areaHeight = SystemParameters.PrimaryScreenHeight;
            areaHeight -= 30/*必要であるか不明だけど、Windowsのタスクバーの分*/;
            if (areaHeight < Top + Height)
            {
                Top = areaHeight - Height;
            }

            Left = WPFUtils.AdjustWindowLeftToScreen(this);
            Top = WPFUtils.AdjustWindowTopToScreen(this);
        }

        /// <summary>
        /// Slider更新
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            slider.UpdateSlider();
        }

        /// <summary>
        /// Runs after each text change and from OK. A rejected edit reverts to textBackup; an
        /// accepted text becomes the new textBackup and drives the slider. OK, the tooltips and the
        /// border animation then show whether the text is well formed and in range.
        /// </summary>
        private void TextBox_OnTextChanged()
        {
            if (textBoxChanging)
            {
                return;
            }
            textBoxChanging = true;

            valueTextBox.Focus();
            int textBoxPos = valueTextBox.SelectionStart;
            int selectionLength = valueTextBox.SelectionLength;
            int decimalPos;
            // A change counts as a typed character when the caret is not at the start and the text
            // grew past textBackup. In that case, input is the character just left of the caret.
            bool isInput0 = textBoxPos != 0 && textBackup.Length < valueTextBox.Text.Length;
            char input = isInput0 ? valueTextBox.Text[textBoxPos - 1] : ' ';
            //0が打たれた時に0が消えないように、一文字戻っておく
            if (isInput0 && input != '0')
            {
                //先頭の０を削除する
                //1文字消すので
                while (Regex.IsMatch(valueTextBox.Text, "^0\\d"))
                {
                    // For example, when 7 is typed after "0", "07" with the caret at 2 becomes "7"
                    // with the caret at 1.
                    valueTextBox.Text = valueTextBox.Text.Substring(1, valueTextBox.Text.Length - 1);
                    textBoxPos -= 1;
                    valueTextBox.SelectionStart = textBoxPos;
                }
                while (Regex.IsMatch(valueTextBox.Text, "^-0\\d"))
                {
                    valueTextBox.Text = "-" + valueTextBox.Text.Substring(2, valueTextBox.Text.Length - 2);
                    textBoxPos -= 1;
                    valueTextBox.SelectionStart = textBoxPos;
                }
            }
            // decimalPos is the number of whole-number digits allowed: the larger DigitsCount of
            // the two bounds, each truncated to int.
            int minCount = MathUtils.DigitsCount((int)slider.MinValue);
            int maxCount = MathUtils.DigitsCount((int)slider.MaxValue);
            decimalPos = Math.Max(minCount, maxCount);
            String filterNoMinus;
            // A non-negative minimum allows no minus sign, a range that spans zero allows an
            // optional sign, and an all-negative range requires a leading minus. When decimals are
            // allowed, each pattern permits at most one point.
            if (slider.MinValue >= 0)
            {
                //符号なしで小数点なし
                if (numOfDecimalPlaces <= 0)
                {
                    filterNoMinus = "^\\d*$";
                }
                //符号なしで小数点あり
                else
                {
                    filterNoMinus = "^[+]{0,1}(\\d*\\.{0,1}\\d*)$";
                }
            }
            else if (slider.MaxValue >= 0)
            {
                //符号あり小数点なし
                if (numOfDecimalPlaces <= 0)
                {
                    filterNoMinus = "^[-|+]{0,1}\\d*$";
                }
                //符号ありの小数点あり
                else
                {
                    filterNoMinus = "^[-|+]{0,1}(\\d*\\.{0,1}\\d*)$";
                }
            }
            else
            {
                //負の符号で小数点なし
                if (numOfDecimalPlaces <= 0)
                {
                    filterNoMinus = "^-\\d*$";
                }
                //負の符号で小数点あり
                else
                {
                    filterNoMinus = "^-(\\d*\\.{0,1}\\d*)$";
                }
            }
            // Commas become points so that Value can parse either separator. Because rewriting
            // Text can move the caret, the Select call below restores the saved selection.
            valueTextBox.Text = valueTextBox.Text.Replace(',', '.');
            //挿入する前に選んでみる
            valueTextBox.Select(textBoxPos, selectionLength);
            bool isInDecimalArea = false;
            //小数点めっちゃ大きかったら制限する
            if (valueTextBox.Text.Replace("-", string.Empty).Replace(".", string.Empty).Length <= decimalPos + numOfDecimalPlaces)
            {
                if (numOfDecimalPlaces <= 0)
                {
                    if (Regex.IsMatch(valueTextBox.Text, filterNoMinus))
                    {
                        isInDecimalArea = true;
                    }
                }
                //もし小数点以下ならエラーなし
                else if (Regex.IsMatch(valueTextBox.Text, filterNoMinus) || Regex.IsMatch(valueTextBox.Text, "^[+|-]{0,1}\\."))
                {
                    isInDecimalArea = true;
                }
            }
            //更新されていなかったら
            if (!isInDecimalArea)
            {
                // The caret steps back over the character just typed and is then clamped to the
                // length of the restored text.
                if (isInput0)//入力したのが０ならば
                {
                    textBoxPos -= 1;
                }
                valueTextBox.Text = textBackup;
                if (textBoxPos > valueTextBox.Text.Length)
                {
                    textBoxPos = valueTextBox.Text.Length;
                }
                valueTextBox.SelectionStart = textBoxPos;
            }
            textBackup = valueTextBox.Text;
            // The text is valid only if it matches the filter, contains at most one point, and has
            // 1 to decimalPos digits before the point once minus signs are removed. So "", ".5"
            // and "1..2" are invalid, and "0.5" is valid.
            bool input2 = Regex.IsMatch(valueTextBox.Text, filterNoMinus);
            string[] text = valueTextBox.Text.Replace("-", string.Empty).Split('.');
            if (text.Length == 1 || text.Length == 2)
            {
                //範囲外の左
                input2 &= 0 < text[0].Length && !(text[0].Length > decimalPos);
            }
            else
            {
                input2 = false;
            }

            if (!input2)
            {
                valueTextBox.ToolTip = "入力可能な値の範囲: ";
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                wpfAnimation.Start();
                valueTextBox.SelectionStart = textBoxPos;
                textBoxChanging = false;
            }
            else if (valueTextBox.Text == "-")
            {
                textBackup = "-";
                slider.Value = 0;
                IsEnable();
                textBoxChanging = false;
            }
            else
            {
                textBackup = valueTextBox.Text;
                slider.Value = (int)Value;
                IsEnable();
                textBoxChanging = false;
            }
        }

        //IsEnabled?
        private bool IsEnable()
        {
            // Compares the parsed Value, where unparsable text counts as 0, against the bounds.
            // With bounds 0..100, "150" disables OK, shows the maximum in the tooltip and starts
            // the pulse. An in-range value clears the tooltips, stops the animation, resets the
            // border and enables OK.
            if (Value < slider.MinValue)
            {
                valueTextBox.ToolTip = "入力可能な値の範囲：" + slider.MinValue;
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                wpfAnimation.Start();
                return false;
            }
            else if (Value > slider.MaxValue)
            {
                valueTextBox.ToolTip = "入力可能な値の範囲：～" + slider.MaxValue;
                okButton.ToolTip = valueTextBox.ToolTip;
                okButton.IsEnabled = false;
                wpfAnimation.Start();
                return false;
            }
            else
            {
                valueTextBox.ToolTip = null;
                okButton.ToolTip = null;
                wpfAnimation.Stop();
                this.borderElement.BorderBrush = new SolidColorBrush(defaultBoxColor);
                okButton.IsEnabled = true;
                return true;
            }
        }

        //OK開始
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Validates again so that the parent receives the value as the text parses now.
            TextBox_OnTextChanged();
            if (parentValueChanged != null)
            {
                parentValueChanged(Value);
            }
            DialogResult = true;
            Close();
        }
        //OK終了

        //Cancel開始
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Sends back the value from the last Value setter, which replaces whatever the slider
            // pushed to the parent in the meantime.
            if (parentValueChanged != null)
            {
                parentValueChanged(valueBackup);
            }
        }

        //Grad開始
        //角度変えて色をつける
        private void ReAngle()
        {
            LinearGradientBrush brush;
            // IsEnabled here is the window's own property. When the window is disabled, each
            // channel is averaged with 128, so Black becomes (64, 64, 64) and Gray stays (128,
            // 128, 128).
            if (IsEnabled)
            {
                //本来の色
                brush = new LinearGradientBrush(colorLeft, colorRight, gradAngle);
            }
            else
            {
                //灰色ぽく
                Color colorLeft = Color.FromRgb((byte)((128 + this.colorLeft.R) / 2), (byte)((128 + this.colorLeft.G) / 2), (byte)((128 + this.colorLeft.B) / 2));
                Color colorRight = Color.FromRgb((byte)((128 + this.colorRight.R) / 2), (byte)((128 + this.colorRight.G) / 2), (byte)((128 + this.colorRight.B) / 2));
                Color colorLine = Color.FromRgb((byte)((128 + this.colorLine.R) / 2), (byte)((128 + this.colorLine.G) / 2), (byte)((128 + this.colorLine.B) / 2));
                brush = new LinearGradientBrush(colorLeft, colorRight, gradAngle);
            }

            background.Background = brush;
        }
    }
}
