/*
 * Shows a message box captioned About with the name and version of the assembly that holds
 * AboutBox.
 */
using System.Reflection;
using System.Windows.Forms;

namespace OutlookExpressAddin
{
	public class AboutBox
	{
		public static void Show()
		{
			AssemblyName name = typeof(AboutBox).Assembly.GetName();

			MessageBox.Show(string.Format("{0} {1}", name.Name, name.Version), "About");
		}
	}
}
