using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	internal Resources2()
	{
	}

	internal static ResourceManager GetResourceManager()
	{
		if (resourceMan == null)
		{
			resourceMan = new ResourceManager(StringTable.aft(614198310), typeof(Resources2).Assembly);
		}
		return resourceMan;
	}

	internal static CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	internal static void SetCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}

	internal static Bitmap GetBitmap()
	{
		return (Bitmap)GetResourceManager().GetObject(StringTable.aft(614189808), resourceCulture);
	}
}
