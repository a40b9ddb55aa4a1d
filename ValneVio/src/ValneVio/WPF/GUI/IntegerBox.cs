/*
 * A TextBox that holds an integer kept between Min and Max, reporting changes through the
 * ValueChanged delegate. Typed characters are checked in OnPreviewTextInput against the text they
 * would produce, while OnTextChanged parses the final text and adjusts it with
 * MathUtils.PutToRange. Setting Value, Min or Max writes the text as well. Clicking or focusing
 * the box selects all its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI {

    public class IntegerBox : TextBox {
        public delegate void DValueChanged(int value);
        public DValueChanged ValueChanged;

        int _Value = 0;
        int minValue = int.MinValue;
        int maxValue = int.MaxValue;


        public IntegerBox() {
            // Registered with handledEventsToo set to true so these handlers run even after other
            // handlers mark the event handled.
            this.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            this.AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        }

        /// <summary>
        /// A click on an unfocused box is swallowed after focusing it, so the caret is not placed
        /// and the select-all from the focus handler stays in effect.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e) {
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox)) { parent = VisualTreeHelper.GetParent(parent); }

            if (parent != null) {var textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin) {
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }
        private static void SelectAllText(object sender, RoutedEventArgs e) {
            if (e.OriginalSource is TextBox textBox) {textBox.SelectAll();}
        }


        public int Value {
            get { return _Value; }
            set {
                MathUtils.PutToRange(ref value, minValue, maxValue);
                // Setting Text runs OnTextChanged first, which may already store the value and
                // call ValueChanged, so the comparison below can then find them equal.
                Text = value + string.Empty; 
                if (_Value != value) {
                    _Value = value;
                    if (ValueChanged != null) {
                        ValueChanged(value);
                    }
                }else { _Value = value; }
                
            }
        }
        public int Min {
            get { return minValue; }
            set {
                minValue = value;
                // Narrowing the range adjusts the current value with MathUtils.PutToRange,
                // updating the text and notifying only when the value actually changes.
                int newValue = _Value;
                MathUtils.PutToRange(ref newValue, minValue, maxValue);
                if (newValue != _Value) {
                    _Value = newValue;
                    Text = newValue + string.Empty;
                    if (ValueChanged != null) { ValueChanged(newValue); }
                }
            }
        }
        public int Max {
            get { return maxValue; }
            set {
                maxValue = value;
                int newValue = _Value;
                MathUtils.PutToRange(ref newValue, minValue, maxValue);
                if (newValue != _Value) {
                    _Value = newValue;
                    Text = newValue + string.Empty;
                    if (ValueChanged != null) { ValueChanged(newValue); }
                }
            }
        }


        protected override void OnTextChanged(TextChangedEventArgs e) {
            base.OnTextChanged(e);
            int newValue = 0;
            // Text that does not parse leaves the value unchanged; empty text parses as 0.
            if (Text != string.Empty && !int.TryParse(Text, out newValue)) { return; }
            int parsed = newValue;
            MathUtils.PutToRange(ref newValue, minValue, maxValue);
            // Empty text stores the adjusted value without raising ValueChanged and without
            // refilling the box, so the user can clear it and type anew.
            if (Text == string.Empty) { _Value = newValue; return; }
            if (newValue != _Value) {
                _Value = newValue;
                if (ValueChanged != null) { ValueChanged(newValue); }
            }
            // When adjustment changed the number, the text is rewritten and the caret moved to the
            // end.
            if (newValue != parsed) { Text = newValue + string.Empty; this.SelectionStart = Text.Length; }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            base.OnPreviewTextInput(e);
            try {
                // Builds the text as it would read after this input replaces the current
                // selection, e.g. "12" with the caret after "1" and typed "5" gives "152".
                string result = Text.Substring(0, this.SelectionStart) + e.Text + Text.Substring(this.SelectionStart + this.SelectionLength, Text.Length - this.SelectionStart - this.SelectionLength);
                // Empty text or the one special string from the table is allowed through; the
                // value becomes Min if Min is positive, Max if Max is negative, else 0, so with
                // Min 3 it is 3.
                if (result == string.Empty || result == StringTable.aft(614181235)) {
                    if (0 < minValue) { this._Value = minValue;
                    }else if (maxValue < 0) {_Value = maxValue;}
                    else { _Value = 0; }
                    return; }
                // A result that is not an integer, or that overflows Int32, throws; the catch
                // below marks the input handled so the character is rejected.
                _Value = Convert.ToInt32(result);
                int newValue = _Value;
                MathUtils.PutToRange(ref newValue, minValue, maxValue);
                if (newValue != _Value) {
                    _Value = newValue;
                    Text = newValue + string.Empty;
                    this.SelectionStart = (Text + e.Text).Length;
                    e.Handled = true;
                }
                if (ValueChanged != null) { ValueChanged(_Value); }
            }
            catch {
                e.Handled = true;
            }
        }
    }
}
