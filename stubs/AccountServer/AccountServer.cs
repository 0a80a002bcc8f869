// Stand-in for the add-in's account server: answers 0 (account not active) to every request.
using System.Net;

namespace AccountServer
{
	public class Program
	{
		public static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args[0]);
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				context.Response.OutputStream.Write(new byte[] { (byte)'0' }, 0, 1);
				context.Response.Close();
			}
		}
	}
}
