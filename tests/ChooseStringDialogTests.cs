using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValneVio.GUIUtils;
using Xunit;

public class ChooseStringDialogTests
{
    [Fact]
    public void OkReturnsTheSelectedString()
    {
        var dlg = new ChooseString("Network adapter choice", "Choose", new List<string> { "eth0", "lo", "wlan0" }, 1);
        dlg.Shown += (s, e) => dlg.Controls.OfType<Button>().First(b => b.Text == "Ok").PerformClick();

        Assert.Equal(DialogResult.OK, dlg.ShowDialog());
        Assert.Equal(1, dlg.Selected);
        Assert.Equal("lo", dlg.SelectedString);
    }
}
