/*
 * Holds editor helpers for the curve tools. SelectedPointRemover deletes the selected points of
 * the selected curve and drops any curve left with one point or none. LabeledCheckBox is a
 * templated check box that forwards its inner CheckBox's clicks and shows or collapses a caption
 * presenter according to IsChecked and HideOnUncheck.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


static class SelectedPointRemover
{
    /// <summary>
    /// Works only with exactly one selected universe and a selected curve; selection entry 0 holds
    /// the point indices in its secondary channels.
    /// </summary>
    public static void RemoveSelectedPoints(ToolContext context)
    {
        if (context.GetSelectionSet().GetUniverses().Count != 1)
        {
            return;
        }
        BezierCurve curve = context.GetSelectedCurve();
        if (curve == null)
        {
            return;
        }

        List<int> selected_indices = context.GetSelectionSet()[0].GetSecondaryChannels();

        if (selected_indices.Count == 0)
        {
            return;
        }
        // Indices are removed from a copy in descending order, so each removal leaves the lower
        // indices valid. For {1, 3}, index 3 goes first and then 1; ascending order would remove 1
        // and then the point originally at index 4.
        List<int> selected_indices_sorted = new List<int>(selected_indices);
        selected_indices_sorted.Sort();
        selected_indices_sorted.Reverse();
        foreach (int i in selected_indices_sorted)
        {
            curve.GetPoints().RemoveAt(i);
        }
        selected_indices.Clear();

        // Remove the curve from its shape if it has less than 2 points
        if (curve.GetPoints().Count <= 1)
        {
            Curve shape = context.GetSelectedShape();
            if (shape == null || shape.GetStrokes().Contains(curve) == false)
            {
                return;
            }
            shape.GetStrokes().Remove(curve);
            context.GetSelectionSet()[0].GetChannels().Clear();
        }

        context.RaiseStatusChanged(StringTable.hr(1176692256));
        context.RaiseClearRequested();
    }
}

namespace Shell
{
    public sealed class LabeledCheckBox : ContentControl
    {
        static LabeledCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabeledCheckBox), new FrameworkPropertyMetadata(typeof(LabeledCheckBox)));
        }

        public LabeledCheckBox()
        {
            // Unsubscribing before subscribing keeps a single handler even when Loaded fires more
            // than once.
            Loaded += (x, y) =>
                {
                    CheckBox check_box = ValneVio.WPF.WPFUtils.FindChild<CheckBox>(this);
                    check_box.Click -= OnCheckBoxClick;
                    check_box.Click += OnCheckBoxClick;

                    VisibilityChanged();
            };
        }

        /// <summary>
        /// The inner click is re-raised as this control's Click with the same arguments, and then
        /// the visibility is refreshed.
        /// </summary>
        private void OnCheckBoxClick(object sender, RoutedEventArgs args)
        {
            this.Click?.Invoke(this, args);
            VisibilityChanged();
        }

        public event EventHandler Click;

        // Using a DependencyProperty as the backing store for CheckboxText.  This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty CheckboxTextProperty =
            System.Windows.DependencyProperty.Register(
                "CheckboxText",
                typeof(string),
                typeof(LabeledCheckBox),
                new System.Windows.UIPropertyMetadata(string.Empty));

        // Using a DependencyProperty as the backing store for IsChecked. This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty IsCheckedProperty =
            System.Windows.DependencyProperty.Register(
                "IsChecked",
                typeof(bool),
                typeof(LabeledCheckBox),
                new System.Windows.UIPropertyMetadata(false));

        // Using a DependencyProperty as the backing store for HideOnUncheck. This enables animation, styling, binding, etc...
        public static readonly System.Windows.DependencyProperty HideOnUncheckProperty =
            System.Windows.DependencyProperty.Register(
                nameof(HideOnUncheck),
                typeof(bool),
                typeof(LabeledCheckBox),
                new System.Windows.UIPropertyMetadata(false));

        public string CheckboxText
        {
            get => (string)GetValue(CheckboxTextProperty);
            set => SetValue(CheckboxTextProperty, value);
        }

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            // Values set through bindings, styles or XAML go to the dependency property directly
            // and skip this setter, so the caption refresh then waits for Loaded or a click.
            set { SetValue(IsCheckedProperty, value); VisibilityChanged(); }
        }

        public bool HideOnUncheck
        {
            get => (bool)GetValue(HideOnUncheckProperty);
            set { SetValue(HideOnUncheckProperty, value); VisibilityChanged(); }
        }

        /// <summary>
        /// A checked box always shows the caption, while an unchecked one collapses it only when
        /// HideOnUncheck is true. The call does nothing until the named presenter is found in the
        /// template.
        /// </summary>
        private void VisibilityChanged()
        {
            System.Windows.Controls.ContentPresenter content_presenter = ValneVio.WPF.WPFUtils.FindChild<ContentPresenter>(this, "ShownWhenEnabledCaptionPresenter");
            if (content_presenter == null)
            {
                return;
            }

            if (IsChecked)
            {
                content_presenter.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                content_presenter.Visibility = HideOnUncheck ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }
    }
}
