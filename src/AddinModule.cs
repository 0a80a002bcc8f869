/*
 * Adds an anti-spam menu and toolbar to Outlook Express and scans the Inbox on a timer. At
 * startup, OnAddinStartupComplete loads a key=value settings file, builds a SpamFilter over the
 * per-user data folder, asks an account server for a status and records how many Inbox messages
 * exist. Every four seconds ManageNewMail checks messages beyond that count, files spam into the
 * quarantine folder and purges old quarantine mail. The Spam, Not Spam, Block and Allow commands
 * go through GetSelectedSenders, which either trains the filter and files messages or adds senders
 * to block or allow lists, but only when an account status is 1. Settings are written back on each
 * change and at shutdown.
 */
using System.Drawing;
using AddinExpress.OE;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.InteropServices;



namespace OutlookExpressAddin
{
	[GuidAttribute("D71CCEB1-302C-47A2-9778-D260C0F16E41"), ProgId("OutlookExpressAddin.AddinModule")]
	public partial class AddinModule : ADXOEAddinModule
	{
		/// <summary>
		/// Creates the designer-built components and event wiring; settings, the filter and the
		/// account status wait for OnAddinStartupComplete.
		/// </summary>
		public AddinModule()
		{
			InitializeComponent();
		}

		// Required by Add-in Express
		// NOTE: Do not remove it; otherwise, the add-in module will no longer be able to load.
		public override System.ComponentModel.IContainer GetContainer()
		{
			if (components == null)
				components = new System.ComponentModel.Container();

			return components;
		}

		/// <summary>
		/// COM registration and unregistration hand the class type to the Add-in Express base
		/// helpers.
		/// </summary>
		[ComRegisterFunction()]
		public static void AddinRegister( Type t )
		{
			ADXOEAddinModule.ADXOERegister( t );
		}
		[ComUnregisterFunction()]
		public static void AddinUnregister( Type t )
		{
			ADXOEAddinModule.ADXOEUnregister( t );
		}
		/// <summary>
		/// Builds the Tools &gt; Mailguard AntiSpam submenu and a five-button toolbar. Each
		/// button's Image index points into imageList2 in the order its keys are set, 0 for spam
		/// through 4 for settings. Menu items and buttons share handlers, so each command behaves
		/// the same from either place. SelectionChange and FolderSwitch both go to
		/// OnChangeSelection, and mailTimer fires ManageNewMail every 4000 ms once started.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
			this.adxoeExplorerMenubar1 = new AddinExpress.OE.ADXOEExplorerMenubar(this.components);
			this.adxoeMenuItemFile1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemEdit1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemView1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemTools1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemAntiSpam1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemSpam1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemNotSpam1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemBlock1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemAllow1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemSettings1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemHideToolbar1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemAbout1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemMessage1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeMenuItemHelp1 = new AddinExpress.OE.ADXOEMenuItem(this.components);
			this.adxoeExplorerToolbar1 = new AddinExpress.OE.ADXOEExplorerToolbar(this.components);
			this.adxoeToolbarButtonSpam1 = new AddinExpress.OE.ADXOEToolbarButton(this.components);
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.adxoeToolbarButtonNotSpam1 = new AddinExpress.OE.ADXOEToolbarButton(this.components);
			this.adxoeToolbarButtonBlock1 = new AddinExpress.OE.ADXOEToolbarButton(this.components);
			this.adxoeToolbarButtonAllow1 = new AddinExpress.OE.ADXOEToolbarButton(this.components);
			this.adxoeToolbarButtonSettings1 = new AddinExpress.OE.ADXOEToolbarButton(this.components);
			this.adxOutlookExpressEvents1 = new AddinExpress.OE.ADXOEEvents(this.components);
			this.mailTimer = new System.Windows.Forms.Timer(this.components);
			// 
			// adxoeExplorerMenubar1
			// 
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemFile1);
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemEdit1);
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemView1);
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemTools1);
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemMessage1);
			this.adxoeExplorerMenubar1.Controls.Add(this.adxoeMenuItemHelp1);
			// 
			// adxoeMenuItemFile1
			// 
			this.adxoeMenuItemFile1.Caption = "File";
			this.adxoeMenuItemFile1.ControlTag = "be4c05d4-c982-4713-ab97-2b0e50716967";
			// 
			// adxoeMenuItemEdit1
			// 
			this.adxoeMenuItemEdit1.Caption = "Edit";
			this.adxoeMenuItemEdit1.ControlTag = "689d3b41-a291-4310-8d9f-3acf768a7bd0";
			// 
			// adxoeMenuItemView1
			// 
			this.adxoeMenuItemView1.Caption = "View";
			this.adxoeMenuItemView1.ControlTag = "840a028c-abd5-43c5-98b2-825634750756";
			// 
			// adxoeMenuItemTools1
			// 
			this.adxoeMenuItemTools1.Caption = "Tools";
			this.adxoeMenuItemTools1.Controls.Add(this.adxoeMenuItemAntiSpam1);
			this.adxoeMenuItemTools1.ControlTag = "6c6efac7-06e6-44c3-8587-93912b0d98b2";
			// 
			// adxoeMenuItemAntiSpam1
			// 
			this.adxoeMenuItemAntiSpam1.Caption = "Mailguard AntiSpam";
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemSpam1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemNotSpam1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemBlock1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemAllow1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemSettings1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemHideToolbar1);
			this.adxoeMenuItemAntiSpam1.Controls.Add(this.adxoeMenuItemAbout1);
			this.adxoeMenuItemAntiSpam1.ControlTag = "086563ce-9c37-489b-992b-a835517186c6";
			// 
			// adxoeMenuItemSpam1
			// 
			this.adxoeMenuItemSpam1.Caption = "Spam";
			this.adxoeMenuItemSpam1.ControlTag = "d124a64c-5ca2-420c-8cba-1feee5ae6a51";
			this.adxoeMenuItemSpam1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnSpam);
			// 
			// adxoeMenuItemNotSpam1
			// 
			this.adxoeMenuItemNotSpam1.Caption = "Not Spam";
			this.adxoeMenuItemNotSpam1.ControlTag = "cab0b3d3-85ee-4e3c-add5-77098ec015af";
			this.adxoeMenuItemNotSpam1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnNotSpam);
			// 
			// adxoeMenuItemBlock1
			// 
			this.adxoeMenuItemBlock1.BeginGroup = true;
			this.adxoeMenuItemBlock1.Caption = "Block";
			this.adxoeMenuItemBlock1.ControlTag = "ddb161ca-2ffe-43d9-95de-cf459389cf5a";
			this.adxoeMenuItemBlock1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnBlock);
			// 
			// adxoeMenuItemAllow1
			// 
			this.adxoeMenuItemAllow1.Caption = "Allow";
			this.adxoeMenuItemAllow1.ControlTag = "8df2c12c-c229-491c-963e-4805a7447fc0";
			this.adxoeMenuItemAllow1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnAllow);
			// 
			// adxoeMenuItemSettings1
			// 
			this.adxoeMenuItemSettings1.BeginGroup = true;
			this.adxoeMenuItemSettings1.Caption = "Settings";
			this.adxoeMenuItemSettings1.ControlTag = "79fc8a2d-d9c2-4e39-a136-67c187373ff1";
			this.adxoeMenuItemSettings1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnSettings);
			// 
			// adxoeMenuItemHideToolbar1
			// 
			this.adxoeMenuItemHideToolbar1.Caption = "HideToolbar";
			this.adxoeMenuItemHideToolbar1.ControlTag = "ff636b4d-7a4c-40d1-8686-a3a3325f2ece";
			this.adxoeMenuItemHideToolbar1.Style = AddinExpress.OE.MenuItemStyle.msoButtonIcon;
			this.adxoeMenuItemHideToolbar1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.HideToolbar);
			// 
			// adxoeMenuItemAbout1
			// 
			this.adxoeMenuItemAbout1.BeginGroup = true;
			this.adxoeMenuItemAbout1.Caption = "About";
			this.adxoeMenuItemAbout1.ControlTag = "470c59d0-9877-4af7-9c4f-19433e554771";
			this.adxoeMenuItemAbout1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.About);
			// 
			// adxoeMenuItemMessage1
			// 
			this.adxoeMenuItemMessage1.Caption = "Message";
			this.adxoeMenuItemMessage1.ControlTag = "afe9a6dd-818a-467c-81e9-0a76f4b3617f";
			// 
			// adxoeMenuItemHelp1
			// 
			this.adxoeMenuItemHelp1.Caption = "Help";
			this.adxoeMenuItemHelp1.ControlTag = "9e7ff9a6-0ff6-486e-87df-dbc84bad8f1d";
			// 
			// mailTimer
			// 
			this.mailTimer.Interval = 4000;
			this.mailTimer.Tick += new System.EventHandler(this.ManageNewMail);
			// 
			// adxoeExplorerToolbar1
			// 
			this.adxoeExplorerToolbar1.ButtonImageSize = AddinExpress.OE.ButtonImageSizes.msoButtonIcon16x16;
			this.adxoeExplorerToolbar1.Controls.Add(this.adxoeToolbarButtonSpam1);
			this.adxoeExplorerToolbar1.Controls.Add(this.adxoeToolbarButtonNotSpam1);
			this.adxoeExplorerToolbar1.Controls.Add(this.adxoeToolbarButtonBlock1);
			this.adxoeExplorerToolbar1.Controls.Add(this.adxoeToolbarButtonAllow1);
			this.adxoeExplorerToolbar1.Controls.Add(this.adxoeToolbarButtonSettings1);
			this.adxoeExplorerToolbar1.TextPosition = AddinExpress.OE.TextPositions.msoTextDown;
			this.adxoeExplorerToolbar1.ToolbarName = "adxoeExplorerToolbar1";
			// 
			// adxoeToolbarButtonSpam1
			// 
			this.adxoeToolbarButtonSpam1.Caption = "Spam";
			this.adxoeToolbarButtonSpam1.ControlTag = "f6d08d2b-cf70-42e4-9a64-9dd04ebc9533";
			this.adxoeToolbarButtonSpam1.Image = 0;
			this.adxoeToolbarButtonSpam1.Images = this.imageList2;
			this.adxoeToolbarButtonSpam1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxoeToolbarButtonSpam1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnSpam);
			// 
			// imageList2
			// 
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.White;
			this.imageList2.Images.SetKeyName(0, "16spam.bmp");
			this.imageList2.Images.SetKeyName(1, "notspam.bmp");
			this.imageList2.Images.SetKeyName(2, "block.bmp");
			this.imageList2.Images.SetKeyName(3, "allow.bmp");
			this.imageList2.Images.SetKeyName(4, "settings.bmp");
			// 
			// adxoeToolbarButtonNotSpam1
			// 
			this.adxoeToolbarButtonNotSpam1.Caption = "Not Spam";
			this.adxoeToolbarButtonNotSpam1.ControlTag = "a2d4011f-2d62-4955-9ddd-ef42bd42bcb8";
			this.adxoeToolbarButtonNotSpam1.Image = 1;
			this.adxoeToolbarButtonNotSpam1.Images = this.imageList2;
			this.adxoeToolbarButtonNotSpam1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxoeToolbarButtonNotSpam1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnNotSpam);
			// 
			// adxoeToolbarButtonBlock1
			// 
			this.adxoeToolbarButtonBlock1.BeginGroup = true;
			this.adxoeToolbarButtonBlock1.Caption = "Block";
			this.adxoeToolbarButtonBlock1.ControlTag = "a5f1837f-5a41-49ac-899c-e1e0046b1018";
			this.adxoeToolbarButtonBlock1.Image = 2;
			this.adxoeToolbarButtonBlock1.Images = this.imageList2;
			this.adxoeToolbarButtonBlock1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxoeToolbarButtonBlock1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnBlock);
			// 
			// adxoeToolbarButtonAllow1
			// 
			this.adxoeToolbarButtonAllow1.Caption = "Allow";
			this.adxoeToolbarButtonAllow1.ControlTag = "198694a6-400c-4285-adec-b457340d3f15";
			this.adxoeToolbarButtonAllow1.Image = 3;
			this.adxoeToolbarButtonAllow1.Images = this.imageList2;
			this.adxoeToolbarButtonAllow1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxoeToolbarButtonAllow1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnAllow);
			// 
			// adxoeToolbarButtonSettings1
			// 
			this.adxoeToolbarButtonSettings1.BeginGroup = true;
			this.adxoeToolbarButtonSettings1.Caption = "Settings";
			this.adxoeToolbarButtonSettings1.ControlTag = "c03e7d7b-5b6b-475e-b4ba-1f5f12706445";
			this.adxoeToolbarButtonSettings1.Image = 4;
			this.adxoeToolbarButtonSettings1.Images = this.imageList2;
			this.adxoeToolbarButtonSettings1.ImageTransparentColor = System.Drawing.Color.Transparent;
			this.adxoeToolbarButtonSettings1.Click += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnSettings);
			// 
			// adxOutlookExpressEvents1
			// 
			this.adxOutlookExpressEvents1.ExplorerActivate += new System.EventHandler(this.OnActivate);
			this.adxOutlookExpressEvents1.SelectionChange += new AddinExpress.OE.ADX_OnSelectionChange(this.OnChangeSelection);
			this.adxOutlookExpressEvents1.InspectorSend += new AddinExpress.OE.ADX_OnInspectorSend(this.OnSendMail);
			this.adxOutlookExpressEvents1.ExplorerDeactivate += new System.EventHandler(this.OnDeactivate);
			this.adxOutlookExpressEvents1.FolderSwitch += new AddinExpress.OE.ADX_OnFolderSwitch(this.OnChangeSelection);
			// 
			// AddinModule
			// 
			this.AddinName = "OutlookExpressAddin";
			this.RegisterForAllUsers = true;
			this.AddinBeginShutdown += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnAddinBeginShutdown);
			this.AddinStartupComplete += new AddinExpress.OE.ADXOEEvents_EventHandler(this.OnAddinStartupComplete);
			this.AddinInitialize += new AddinExpress.OE.ADXOEEvents_EventHandler(this.AddinModule_AddinInitialize);


		}

		AddinExpress.OE.ADXOEExplorerMenubar adxoeExplorerMenubar1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemFile1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemEdit1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemView1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemTools1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemAntiSpam1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemSpam1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemNotSpam1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemBlock1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemAllow1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemSettings1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemAbout1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemHideToolbar1;
		AddinExpress.OE.ADXOEExplorerToolbar adxoeExplorerToolbar1;
		private System.Windows.Forms.ImageList imageList2;
		AddinExpress.OE.ADXOEToolbarButton adxoeToolbarButtonSpam1;
		AddinExpress.OE.ADXOEToolbarButton adxoeToolbarButtonNotSpam1;
		AddinExpress.OE.ADXOEToolbarButton adxoeToolbarButtonBlock1;
		AddinExpress.OE.ADXOEToolbarButton adxoeToolbarButtonAllow1;
		AddinExpress.OE.ADXOEToolbarButton adxoeToolbarButtonSettings1;
		AddinExpress.OE.ADXOEEvents adxOutlookExpressEvents1;
		private System.Windows.Forms.Timer mailTimer;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemMessage1;
		AddinExpress.OE.ADXOEMenuItem adxoeMenuItemHelp1;

		private string spamTag;
		private string quarantineFolder;
		/// <summary>
		/// Also used as the combo index. 0 moves spam to quarantine untagged, 1 tags and moves it,
		/// and 2 tags it and leaves it in place; see CheckMove and FileMessage.
		/// </summary>
		private int nSpamAction;
		/// <summary>
		/// A value of 1 turns on the age-based purge of the quarantine folder in ManageNewMail;
		/// nPurgeSpamPeriod is that age in days.
		/// </summary>
		private int nPurgeSpam;
		private int nPurgeSpamPeriod;
		/// <summary>
		/// Folder Id of the quarantine folder, or -1 when its path is not found. CheckMove compares
		/// message folders against it, so it is recomputed whenever quarantineFolder changes.
		/// </summary>
		private int nQuarantineFolderId;
		private int nActivated;
		private int nNewMailCount;
		private int nConfigInit;
		/// <summary>
		/// Set while the purge loop runs, so ManageNewMail does not start a second purge while one
		/// is in progress.
		/// </summary>
		private bool bPurging;
		private bool bTrainSentEmailsAsClean;
		private bool bHideToolbar;
		private bool bStoreSentRecipientsToAllow;
		/// <summary>
		/// Uppercase hex MD5 of the machine name with dashes removed, sent as the id query
		/// parameter to the account server.
		/// </summary>
		private string UniqueId;
		/// <summary>
		/// Number of Inbox messages already scanned; ManageNewMail treats messages at or after this
		/// position as new.
		/// </summary>
		private uint nLastCount;
		private bool bLicensed;
		/// <summary>
		/// A status of 1 enables the message commands. nPreAccountStatus holds the value from
		/// before the last query, and a 1 in either field is enough.
		/// </summary>
		private int nCurAccountStatus;
		private int nPreAccountStatus;
		private string strAccountServer;
		private SpamFilter filter;


		private System.ComponentModel.IContainer components;

		#region Control Event Handlers
		private void About(object sender, System.EventArgs e)
		{
			AboutBox.Show();
		}
		/// <summary>
		/// Flips the toolbar state and persists it at once.
		/// </summary>
		private void HideToolbar(object sender, System.EventArgs e)
		{
			bHideToolbar = !bHideToolbar;
			adxoeExplorerToolbar1.Visible = !bHideToolbar;
			SaveSettings();
		}
		/// <summary>
		/// The combo shows backslash-joined display names from GetFolders, while the setting stores
		/// FolderPath values from GetFolderPaths. Both walk the tree in the same depth-first order,
		/// so a combo index selects the matching entry of strFolderPaths.
		/// </summary>
		private void OnSettings(object sender, System.EventArgs e)
		{
			SettingsForm form = new SettingsForm();
			string[] strFolderPaths = GetFolderPaths(string.Empty, Folders).Split(';');

			form.textSpamTag.Text = spamTag;
			form.comboQuarantineFolder.Items.AddRange(GetFolders(string.Empty, string.Empty, Folders).Split(';'));
			// IndexOf gives -1 when the saved path is not in the tree, which leaves the combo with
			// no selection.
			form.comboQuarantineFolder.SelectedIndex = Array.IndexOf(strFolderPaths, quarantineFolder);
			form.comboSpamAction.SelectedIndex = nSpamAction;
			form.checkPurgeSpam.Checked = nPurgeSpam == 1;
			form.numericPurgeSpamPeriod.Value = nPurgeSpamPeriod;
			form.checkTrainSentEmailsAsClean.Checked = bTrainSentEmailsAsClean;
			form.checkStoreSentRecipientsToAllow.Checked = bStoreSentRecipientsToAllow;
			form.checkHideToolbar.Checked = bHideToolbar;
			if(form.ShowDialog() == DialogResult.OK)
			{
				spamTag = form.textSpamTag.Text;
				// With no selection, the previous quarantineFolder is kept.
				if(form.comboQuarantineFolder.SelectedIndex >= 0)
				{
					quarantineFolder = strFolderPaths[form.comboQuarantineFolder.SelectedIndex];
				}
				nSpamAction = form.comboSpamAction.SelectedIndex;
				nPurgeSpam = form.checkPurgeSpam.Checked ? 1 : 0;
				nPurgeSpamPeriod = (int)form.numericPurgeSpamPeriod.Value;
				bTrainSentEmailsAsClean = form.checkTrainSentEmailsAsClean.Checked;
				bStoreSentRecipientsToAllow = form.checkStoreSentRecipientsToAllow.Checked;
				bHideToolbar = form.checkHideToolbar.Checked;
				SaveSettings();
				// Recomputed after the save so that CheckMove sees the new quarantine folder.
				nQuarantineFolderId = GetQuarantineFolderId();
				adxoeExplorerToolbar1.Visible = !bHideToolbar;
			}
			form.Dispose();
		}
		/// <summary>
		/// Recursively lists folder display names depth-first, prefixing each child with its
		/// parent's name and a backslash and joining entries with ';'. Example: Inbox with
		/// subfolder Work, then Outbox, gives Inbox;Inbox\Work;Outbox. The collection is 1-based,
		/// so index starts at 1.
		/// </summary>
		private string GetFolders(string strFolderList, string strFolder, AddinExpress.OE.ADXOEFolders folders)
		{
			string strName = null;

			if( folders != null )
			{
				for(int index = 1;index <= folders.Count;index++)
				{
					if(string.Compare(strFolder, string.Empty) == 0)
					{
						strName = folders[index].Name;
					}
					else
					{
						strName = string.Format("{0}\\{1}", strFolder, folders[index].Name);
					}

					if(string.Compare(strFolderList, string.Empty) == 0)
					{
						strFolderList = strName;
					}
					else
					{
						strFolderList = string.Format("{0};{1}", strFolderList, strName);
					}

					strFolderList = GetFolders(strFolderList, strName, folders[index].Folders);
				}
			}
	
			return strFolderList;
		}
		/// <summary>
		/// Uses the same depth-first walk as GetFolders but collects each folder's FolderPath, so
		/// entries line up position for position with that output.
		/// </summary>
		private string GetFolderPaths(string strFolderPathList, AddinExpress.OE.ADXOEFolders folders)
		{
			string strName = null;

			if( folders != null )
			{
				for(int index = 1;index <= folders.Count;index++)
				{
					strName = folders[index].FolderPath;

					if(string.Compare(strFolderPathList, string.Empty) == 0)
					{
						strFolderPathList = strName;
					}
					else
					{
						strFolderPathList = string.Format("{0};{1}", strFolderPathList, strName);
					}

					strFolderPathList = GetFolderPaths(strFolderPathList, folders[index].Folders);
				}
			}
	
			return strFolderPathList;
		}

		/// <summary>
		/// Spam moves into quarantine for SpamAction 0 or 1 unless it is already there; clean mail
		/// moves only when it currently sits in quarantine. Example: SpamAction 2 never moves spam,
		/// but marking a quarantined message Not Spam still moves it out.
		/// </summary>
		private bool CheckMove(int nFolderId, bool bSpam)
		{
			bool bMove = false;

			//check for move
			if(bSpam == true)
			{
				if(nSpamAction == 0 || nSpamAction == 1)
				{
					if(nFolderId != nQuarantineFolderId)
					{
						bMove = true;
					}
				}
			}
			else
			{
				if(nFolderId == nQuarantineFolderId)
				{
					bMove = true;
				}
			}

			return bMove;
		}
		/// <summary>
		/// The four command handlers differ only in the flags they pass: bSpam picks spam or clean,
		/// and bLearn picks training and filing over block or allow listing.
		/// </summary>
		private void OnAllow(object sender, System.EventArgs e)
		{
			if(nPreAccountStatus == 1 || nCurAccountStatus == 1)
			{
				GetSelectedSenders(string.Empty, false, false);
			}
		}
		private void OnBlock(object sender, System.EventArgs e)
		{
			if(nPreAccountStatus == 1 || nCurAccountStatus == 1)
			{
				GetSelectedSenders(string.Empty, true, false);
			}
		}
		private void OnNotSpam(object sender, System.EventArgs e)
		{
			if(nPreAccountStatus == 1 || nCurAccountStatus == 1)
			{
				GetSelectedSenders(string.Empty, false, true);
			}
		}
		private void OnSpam(object sender, System.EventArgs e)
		{
			if(nPreAccountStatus == 1 || nCurAccountStatus == 1)
			{
				GetSelectedSenders(string.Empty, true, true);
			}
		}
		/// <summary>
		/// In learning mode each selected message is filed before the filter trains on its subject
		/// and body. In list mode the sender address is recorded as blocked when bSpam is true,
		/// otherwise as allowed.
		/// </summary>
		private void GetSelectedSenders(string strSubject, bool bSpam, bool bLearn)
		{
			ADXOEFolder inbox = FindFolder("Inbox", Folders);
			int nInboxCount = inbox.Messages.Count;

			foreach(ADXOEMessage message in Selection)
			{
				if(bLearn)
				{
					FileMessage(message, bSpam);
					filter.Train(message.Subject, message.Body, bSpam);
				}
				else
				{
					filter.AddSender(message.From, bSpam);
				}
			}
			// Mail moved in or out of Inbox shifts where ManageNewMail's new mail begins.
			nLastCount = (uint)(nLastCount + inbox.Messages.Count - nInboxCount);
		}
		// Tags spam (SpamAction 1 and 2) or untags clean mail, then moves it where CheckMove says.
		private void FileMessage(ADXOEMessage message, bool bSpam)
		{
			// The destination is the quarantine path for spam and the folder whose FolderPath is
			// "Inbox" for clean mail. When it is null the move is skipped, but the subject is
			// still retagged.
			ADXOEFolder folder = FindFolder(bSpam ? quarantineFolder : "Inbox", Folders);

			// The StartsWith check stops a message being tagged twice when it is marked spam
			// again. Example: with tag [SPAM], subject Hi becomes "[SPAM] Hi".
			if(bSpam && nSpamAction != 0 && !message.Subject.StartsWith(spamTag))
			{
				message.Subject = string.Format("{0} {1}", spamTag, message.Subject);
			}
			// Removes the tag plus the one space added above: "[SPAM] Hi" loses 7 characters and
			// becomes "Hi".
			if(!bSpam && message.Subject.StartsWith(spamTag + " "))
			{
				message.Subject = message.Subject.Substring(spamTag.Length + 1);
			}
			if(folder != null && CheckMove(message.Folder.Id, bSpam))
			{
				message.MoveTo(folder);
			}
		}
		/// <summary>
		/// Depth-first search by case-sensitive FolderPath comparison. The loop stops at the first
		/// hit, including one found in a subtree, and returns null when nothing matches.
		/// </summary>
		private ADXOEFolder FindFolder(string strFolderPath, ADXOEFolders folders)
		{
			ADXOEFolder found = null;

			for(int index = 1;index <= folders.Count && found == null;index++)
			{
				if(string.Compare(folders[index].FolderPath, strFolderPath) == 0)
				{
					found = folders[index];
				}
				else
				{
					found = FindFolder(strFolderPath, folders[index].Folders);
				}
			}

			return found;
		}
		private int GetQuarantineFolderId()
		{
			ADXOEFolder folder = FindFolder(quarantineFolder, Folders);

			return folder == null ? -1 : folder.Id;
		}
		#endregion Control Event Handlers

		#region Event Handlers
		private void OnActivate(object sender, System.EventArgs e)
		{
		}

		private static void TimerEventProcessor()
		{
		}

		private void OnDeactivate(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Enables the four message commands only when something is selected; startup calls this
		/// too, so the initial state matches the selection.
		/// </summary>
		private void OnChangeSelection(object sender, System.EventArgs e)
		{
			bool bSelected = Selection.Length > 0;

			adxoeMenuItemSpam1.Enabled = bSelected;
			adxoeMenuItemNotSpam1.Enabled = bSelected;
			adxoeMenuItemBlock1.Enabled = bSelected;
			adxoeMenuItemAllow1.Enabled = bSelected;
			adxoeToolbarButtonSpam1.Enabled = bSelected;
			adxoeToolbarButtonNotSpam1.Enabled = bSelected;
			adxoeToolbarButtonBlock1.Enabled = bSelected;
			adxoeToolbarButtonAllow1.Enabled = bSelected;
		}

		/// <summary>
		/// Only messages at positions nLastCount and later are tested. The baseline is then read
		/// after filing, so spam moved out during this tick is already reflected in the count.
		/// </summary>
		private void ManageNewMail(object sender, System.EventArgs e)
		{
			ADXOEFolder inbox = FindFolder("Inbox", Folders);
			ADXOEMessage[] messages = inbox.Messages.ToArray();

			for(uint index = nLastCount;index < messages.Length;index++)
			{
				if(filter.IsSpam(messages[index].From, messages[index].Subject, messages[index].Body))
				{
					FileMessage(messages[index], true);
				}
			}
			nLastCount = (uint)inbox.Messages.Count;

			ADXOEFolder quarantine = FindFolder(quarantineFolder, Folders);
			if(nPurgeSpam == 1 && !bPurging && quarantine != null)
			{
				bPurging = true;
				foreach(ADXOEMessage message in quarantine.Messages.ToArray())
				{
					// Deletes quarantine messages dated earlier than now minus the period. With a
					// 30-day period, a message from 31 days ago is deleted and one from 29 days
					// ago stays.
					if(message.Date < DateTime.Now.AddDays(-nPurgeSpamPeriod))
					{
						message.Delete();
					}
				}
				bPurging = false;
			}
		}

		/// <summary>
		/// Each ';'-separated recipient, with empty entries dropped, becomes an allowed sender. The
		/// subject and body are trained as clean. Each step is gated by its own setting.
		/// </summary>
		private void OnSendMail(object sender, ADXOEMessage message)
		{
			if(bStoreSentRecipientsToAllow)
			{
				foreach(string strTo in message.To.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					filter.AddSender(strTo, false);
				}
			}
			if(bTrainSentEmailsAsClean)
			{
				filter.Train(message.Subject, message.Body, false);
			}
		}

		/// <summary>
		/// Order matters. Settings supply strAccountServer and quarantineFolder, UniqueId must
		/// exist before GetAccountStatus builds its query, and the Inbox baseline is taken before
		/// the timer starts so mail already present is not scanned.
		/// </summary>
		private void OnAddinStartupComplete(object sender, System.EventArgs e)
		{
			LoadSettings();
			filter = new SpamFilter(GetDataFolder());
			adxoeExplorerToolbar1.Visible = !bHideToolbar;
			UniqueId = BitConverter.ToString(MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", string.Empty);
			nPreAccountStatus = nCurAccountStatus;
			nCurAccountStatus = GetAccountStatus();
			nQuarantineFolderId = GetQuarantineFolderId();
			nLastCount = (uint)FindFolder("Inbox", Folders).Messages.Count;
			OnChangeSelection(this, EventArgs.Empty);
			mailTimer.Start();
		}

		private void OnAddinBeginShutdown(object sender, System.EventArgs e)
		{
			mailTimer.Stop();
			SaveSettings();
		}
		#endregion Event Handlers

		#region Settings
		/// <summary>
		/// Requests server?id=UniqueId and parses the trimmed reply as an integer. An empty server
		/// setting, a network error or a non-numeric reply each yield 0, which disables the message
		/// commands.
		/// </summary>
		private int GetAccountStatus()
		{
			int nStatus = 0;

			if(string.Compare(strAccountServer, string.Empty) != 0)
			{
				try
				{
					using(System.Net.WebClient client = new System.Net.WebClient())
					{
						nStatus = int.Parse(client.DownloadString(string.Format("{0}?id={1}", strAccountServer, UniqueId)).Trim());
					}
				}
				catch(Exception)
				{
					nStatus = 0;
				}
			}

			return nStatus;
		}
		/// <summary>
		/// A subfolder named after AddinName under the per-user application data folder; it holds
		/// settings.txt and is handed to SpamFilter.
		/// </summary>
		private string GetDataFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AddinName);
		}
		/// <summary>
		/// Splits each line at its first '=', so values may themselves contain '='. Lines without
		/// '=' or starting with it are skipped, and a later duplicate key wins. Missing keys fall
		/// back to defaults, but a non-numeric value for an integer key makes int.Parse throw.
		/// </summary>
		private void LoadSettings()
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			string strFile = Path.Combine(GetDataFolder(), "settings.txt");

			if(File.Exists(strFile))
			{
				foreach(string strLine in File.ReadAllLines(strFile))
				{
					int nIndex = strLine.IndexOf('=');
					if(nIndex > 0)
					{
						settings[strLine.Substring(0, nIndex)] = strLine.Substring(nIndex + 1);
					}
				}
			}
			spamTag = GetSetting(settings, "SpamTag", "[SPAM]");
			quarantineFolder = GetSetting(settings, "QuarantineFolder", "Deleted Items");
			nSpamAction = int.Parse(GetSetting(settings, "SpamAction", "0"));
			nPurgeSpam = int.Parse(GetSetting(settings, "PurgeSpam", "0"));
			nPurgeSpamPeriod = int.Parse(GetSetting(settings, "PurgeSpamPeriod", "30"));
			bTrainSentEmailsAsClean = GetSetting(settings, "TrainSentEmailsAsClean", "0") == "1";
			bStoreSentRecipientsToAllow = GetSetting(settings, "StoreSentRecipientsToAllow", "0") == "1";
			bHideToolbar = GetSetting(settings, "HideToolbar", "0") == "1";
			strAccountServer = GetSetting(settings, "AccountServer", string.Empty);
		}
		private static string GetSetting(Dictionary<string, string> settings, string strKey, string strDefault)
		{
			string strValue = null;

			return settings.TryGetValue(strKey, out strValue) ? strValue : strDefault;
		}
		/// <summary>
		/// Creates the data folder first, then replaces the whole file with every setting in the
		/// format LoadSettings reads, writing booleans as 1 or 0.
		/// </summary>
		private void SaveSettings()
		{
			Directory.CreateDirectory(GetDataFolder());
			File.WriteAllText(Path.Combine(GetDataFolder(), "settings.txt"), string.Format("SpamTag={0}\nQuarantineFolder={1}\nSpamAction={2}\nPurgeSpam={3}\nPurgeSpamPeriod={4}\nTrainSentEmailsAsClean={5}\nStoreSentRecipientsToAllow={6}\nHideToolbar={7}\nAccountServer={8}\n",
				spamTag, quarantineFolder, nSpamAction, nPurgeSpam, nPurgeSpamPeriod, bTrainSentEmailsAsClean ? 1 : 0, bStoreSentRecipientsToAllow ? 1 : 0, bHideToolbar ? 1 : 0, strAccountServer));
		}
		#endregion Settings
		private void AddinModule_AddinInitialize(object sender, System.EventArgs e)
		{
		}
		/// <summary>
		/// Disposing the container releases the menus, toolbar, image list and timer created with
		/// it in InitializeComponent.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if(Disposing)
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose(Disposing);
		}
		/// <summary>
		/// Suppresses finalization, then runs the disposing path.
		/// </summary>
		public void DisposeModule()
		{
			System.GC.SuppressFinalize(this);
			Dispose(true);
		}
	}
}
