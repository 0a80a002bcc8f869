using System.Reflection;
using System.Windows.Forms;

namespace OutlookExpressAddin
{
	public class Module1
	{
		public static void acn()
		{
			AssemblyName name = typeof(Module1).Assembly.GetName();

			MessageBox.Show(string.Format("{0} {1}", name.Name, name.Version), "About");
		}
	}
}
