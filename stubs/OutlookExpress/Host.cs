// Stand-in for Outlook Express: loads a store folder, starts the registered add-ins, runs actions, prints the store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.OE;

namespace OutlookExpress
{
	public class Host
	{
		public ADXOEFolders Folders = new ADXOEFolders();
		public List<ADXOEFolder> AllFolders = new List<ADXOEFolder>();
		public List<ADXOEAddinModule> Addins = new List<ADXOEAddinModule>();

		public Host(string strStore)
		{
			foreach (string strName in new string[] { "Inbox", "Sent Items", "Deleted Items" })
				Directory.CreateDirectory(Path.Combine(strStore, strName));
			LoadFolders(strStore, null, Folders);
		}

		private void LoadFolders(string strDirectory, string strParent, ADXOEFolders folders)
		{
			foreach (string strSubdirectory in Directory.GetDirectories(strDirectory).OrderBy(strPath => strPath))
			{
				string strName = Path.GetFileName(strSubdirectory);
				ADXOEFolder folder = new ADXOEFolder { Id = AllFolders.Count + 1, Name = strName, FolderPath = strParent == null ? strName : string.Format("{0}\\{1}", strParent, strName) };
				folders.Add(folder);
				AllFolders.Add(folder);
				foreach (string strFile in Directory.GetFiles(strSubdirectory).OrderBy(strPath => strPath))
					folder.Messages.Add(ReadMessage(strFile, folder));
				LoadFolders(strSubdirectory, folder.FolderPath, folder.Folders);
			}
		}

		/// <summary>
		/// Here a message is a plain text file whose header lines are split from the body at the
		/// first blank line, and its date is the file's last write time. Outlook Express itself
		/// keeps mail in its own store files.
		/// </summary>
		public static ADXOEMessage ReadMessage(string strFile, ADXOEFolder folder)
		{
			string[] strParts = File.ReadAllText(strFile).Split(new string[] { "\n\n" }, 2, StringSplitOptions.None);
			ADXOEMessage message = new ADXOEMessage { From = "", To = "", Subject = "", Body = strParts.Length > 1 ? strParts[1] : "", Folder = folder, Date = File.GetLastWriteTime(strFile) };
			foreach (string strLine in strParts[0].Split('\n'))
			{
				string[] strHeader = strLine.Split(new char[] { ':' }, 2);
				if (strHeader[0] == "From")
					message.From = strHeader[1].Trim();
				else if (strHeader[0] == "To")
					message.To = strHeader[1].Trim();
				else if (strHeader[0] == "Subject")
					message.Subject = strHeader[1].Trim();
			}
			return message;
		}

		public ADXOEFolder FindFolder(string strFolderPath)
		{
			return AllFolders.First(folder => folder.FolderPath == strFolderPath);
		}

		private List<T> GetComponents<T>()
		{
			return Addins.SelectMany(addin => addin.GetContainer().Components.OfType<T>()).ToList();
		}

		public void Start()
		{
			string strRegistry = ADXOEAddinModule.RegistryFile;
			foreach (string strLine in File.Exists(strRegistry) ? File.ReadAllLines(strRegistry) : new string[0])
			{
				string[] strParts = strLine.Split('|');
				AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
				{
					string strFile = Path.Combine(Path.GetDirectoryName(strParts[1]), new AssemblyName(e.Name).Name + ".dll");
					return File.Exists(strFile) ? Assembly.LoadFrom(strFile) : null;
				};
				ADXOEAddinModule addin = (ADXOEAddinModule)Activator.CreateInstance(Assembly.LoadFrom(strParts[1]).GetType(strParts[0]));
				addin.Folders = Folders;
				Addins.Add(addin);
				addin.RaiseStartup();
			}
		}

		public void Run(params string[] strAction)
		{
			if (strAction[0] == "select")
			{
				ADXOEFolder folder = FindFolder(strAction[1]);
				foreach (ADXOEAddinModule addin in Addins)
					addin.Selection = strAction[2].Split(',').Select(strNumber => folder.Messages[int.Parse(strNumber) - 1]).ToArray();
				GetComponents<ADXOEEvents>().ForEach(events => events.RaiseSelectionChange());
			}
			else if (strAction[0] == "click")
				GetComponents<ADXOEControl>().First(control => control.Caption == strAction[1]).PerformClick();
			else if (strAction[0] == "receive")
				FindFolder("Inbox").Messages.Add(ReadMessage(strAction[1], FindFolder("Inbox")));
			else if (strAction[0] == "send")
			{
				ADXOEMessage message = ReadMessage(strAction[1], FindFolder("Sent Items"));
				GetComponents<ADXOEEvents>().ForEach(events => events.RaiseInspectorSend(message));
				message.Folder.Messages.Add(message);
			}
			else if (strAction[0] == "wait")
			{
				for (DateTime end = DateTime.Now.AddSeconds(double.Parse(strAction[1])); DateTime.Now < end; Thread.Sleep(20))
					Application.DoEvents();
			}
		}

		public void Stop()
		{
			Addins.ForEach(addin => addin.RaiseShutdown());
		}

		[STAThread]
		public static void Main(string[] args)
		{
			if (args[0] == "/regserver" || args[0] == "/unregserver")
			{
				Type attribute = args[0] == "/regserver" ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
				foreach (Type type in Assembly.LoadFrom(args[1]).GetTypes())
					foreach (MethodInfo method in type.GetMethods().Where(method => method.IsDefined(attribute, false)))
						method.Invoke(null, new object[] { type });
				return;
			}
			Host host = new Host(args[0]);
			host.Start();
			for (int index = 1; index < args.Length; index += args[index] == "select" ? 3 : 2)
				host.Run(args.Skip(index).Take(args[index] == "select" ? 3 : 2).ToArray());
			host.Stop();
			foreach (ADXOEFolder folder in host.AllFolders)
			{
				Console.WriteLine(folder.FolderPath);
				folder.Messages.ForEach(message => Console.WriteLine("\t{0}\t{1}", message.From, message.Subject));
			}
			host.GetComponents<ADXOEExplorerToolbar>().ForEach(toolbar => Console.WriteLine("Toolbar {0}: {1}", toolbar.ToolbarName, toolbar.Visible ? "visible" : "hidden"));
		}
	}
}
