// Stand-in for Add-in Express for Outlook Express and the Outlook Express objects: only what the add-in calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AddinExpress.OE
{
	public delegate void ADXOEEvents_EventHandler(object sender, EventArgs e);
	public delegate void ADX_OnSelectionChange(object sender, EventArgs e);
	public delegate void ADX_OnFolderSwitch(object sender, EventArgs e);
	public delegate void ADX_OnInspectorSend(object sender, ADXOEMessage message);
	public enum MenuItemStyle { msoButtonAutomatic, msoButtonIcon }
	public enum ButtonImageSizes { msoButtonIcon16x16 }
	public enum TextPositions { msoTextDown }

	public class ADXOEAddinModule : Component
	{
		public string AddinName;
		public bool RegisterForAllUsers;
		public ADXOEFolders Folders;
		public ADXOEMessage[] Selection = new ADXOEMessage[0];
		public event ADXOEEvents_EventHandler AddinInitialize;
		public event ADXOEEvents_EventHandler AddinStartupComplete;
		public event ADXOEEvents_EventHandler AddinBeginShutdown;

		public virtual IContainer GetContainer()
		{
			return null;
		}
		public static string RegistryFile
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AddinExpress.OE", "addins.txt"); }
		}
		/// <summary>
		/// Registration here appends a "type name|assembly path" line to a text file under the
		/// application-data folder, after dropping any earlier line for that type. Add-in Express
		/// itself registers add-ins in the Windows registry.
		/// </summary>
		public static void ADXOERegister(Type t)
		{
			ADXOEUnregister(t);
			File.AppendAllText(RegistryFile, string.Format("{0}|{1}\n", t.FullName, t.Assembly.Location));
		}
		public static void ADXOEUnregister(Type t)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(RegistryFile));
			string[] strLines = File.Exists(RegistryFile) ? File.ReadAllLines(RegistryFile) : new string[0];
			File.WriteAllLines(RegistryFile, Array.FindAll(strLines, strLine => !strLine.StartsWith(t.FullName + "|")));
		}
		public void RaiseStartup()
		{
			AddinInitialize?.Invoke(this, EventArgs.Empty);
			AddinStartupComplete?.Invoke(this, EventArgs.Empty);
		}
		public void RaiseShutdown()
		{
			AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ADXOEControl : Component
	{
		public ADXOEControl(IContainer container)
		{
			container.Add(this);
		}
		public string Caption;
		public string ControlTag;
		public bool BeginGroup;
		public bool Enabled = true;
		public bool Visible = true;
		public List<ADXOEControl> Controls = new List<ADXOEControl>();
		public event ADXOEEvents_EventHandler Click;

		public void PerformClick()
		{
			if (Enabled)
				Click?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ADXOEExplorerMenubar : ADXOEControl
	{
		public ADXOEExplorerMenubar(IContainer container) : base(container) { }
	}

	public class ADXOEMenuItem : ADXOEControl
	{
		public ADXOEMenuItem(IContainer container) : base(container) { }
		public MenuItemStyle Style;
	}

	public class ADXOEExplorerToolbar : ADXOEControl
	{
		public ADXOEExplorerToolbar(IContainer container) : base(container) { }
		public ButtonImageSizes ButtonImageSize;
		public TextPositions TextPosition;
		public string ToolbarName;
	}

	public class ADXOEToolbarButton : ADXOEControl
	{
		public ADXOEToolbarButton(IContainer container) : base(container) { }
		public int Image;
		public ImageList Images;
		public Color ImageTransparentColor;
	}

	public class ADXOEEvents : Component
	{
		public ADXOEEvents(IContainer container)
		{
			container.Add(this);
		}
		public event EventHandler ExplorerActivate;
		public event EventHandler ExplorerDeactivate;
		public event ADX_OnSelectionChange SelectionChange;
		public event ADX_OnFolderSwitch FolderSwitch;
		public event ADX_OnInspectorSend InspectorSend;

		public void RaiseSelectionChange()
		{
			FolderSwitch?.Invoke(this, EventArgs.Empty);
			SelectionChange?.Invoke(this, EventArgs.Empty);
		}
		public void RaiseInspectorSend(ADXOEMessage message)
		{
			InspectorSend?.Invoke(this, message);
		}
	}

	public class ADXOEFolders : List<ADXOEFolder>
	{
		public new ADXOEFolder this[int index]
		{
			get { return base[index - 1]; }
		}
	}

	public class ADXOEFolder
	{
		public int Id;
		public string Name;
		public string FolderPath;
		public ADXOEFolders Folders = new ADXOEFolders();
		public List<ADXOEMessage> Messages = new List<ADXOEMessage>();
	}

	public class ADXOEMessage
	{
		public string From;
		public string To;
		public string Subject;
		public string Body;
		public DateTime Date;
		public ADXOEFolder Folder;

		public void MoveTo(ADXOEFolder folder)
		{
			Folder.Messages.Remove(this);
			folder.Messages.Add(this);
			Folder = folder;
		}
		public void Delete()
		{
			Folder.Messages.Remove(this);
		}
	}
}
