/*
 * Code-behind for the About dialog: when the window loads it shows the product picture, the
 * executing assembly's version and the application's name, and its buttons close the window or
 * open the product web page.
 */
using Reactivo.GUI.Dialogs;
using ValneVio.WPF;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Reactivo.GUI.Dialogs {
  /// <summary>
  /// Interaction logic for AboutWindow.xaml
  /// </summary>
  public partial class AboutWindow : Window {
    public AboutWindow() {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      // Set own icon.
      BitmapFrame bf = BitmapFrame.Create( new Uri( AppEnvironment.ProductPictureLocation, UriKind.RelativeOrAbsolute));
      imageDaldarelIcon.Source = WPFUtils.CopyBitmapSource( bf );
      // Shows the assembly version of this executable, not the Application.ProductVersion used in
      // crash reports.
      Version v = Assembly.GetExecutingAssembly().GetName().Version;
      tbVersion.Text = v.ToString();
      tbName.Text = AppEnvironment.GetPrimaryName();
    }

    private void BtOk_Click(object sender, RoutedEventArgs e) {
      // Don't save position.
      Close();
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e) {
      // Process.Start with a web address opens it in the default browser.
      Process.Start("http://www.product.example");
    }
  }
}
