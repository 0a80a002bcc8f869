/*
 * Drives the add-in end to end through the Host imitation. Each test gets its own temporary home
 * and points XDG_CONFIG_HOME at it. It writes mail files into a store folder, registers
 * AddinModule and starts a Host. It then replays select, click, receive, send and wait actions.
 * Finally it checks folder contents, the add-in's data files and private AddinModule fields read
 * by reflection. A dialog is answered by an Application.Idle handler, which must be queued before
 * the click that opens it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.OE;
using OutlookExpress;
using OutlookExpressAddin;
using Xunit;

namespace Tests
{
	public class AddinTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh folder and no
		/// settings, lists or mail leak between tests.
		/// </summary>
		private string strHome = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private int nMail;

		private Host Start(string strSettings = "")
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strHome);
			Directory.CreateDirectory(Data(""));
			// The settings file is appended to, not overwritten, so a second Start in the same
			// test keeps what the first run saved.
			File.AppendAllText(Data("settings.txt"), strSettings);
			// This must come before host.Start, which creates only the add-ins listed in the
			// registry file at that moment.
			AddinModule.AddinRegister(typeof(AddinModule));
			Host host = new Host(Path.Combine(strHome, "store"));
			host.Start();
			return host;
		}

		private string Data(string strFile)
		{
			return Path.Combine(strHome, "OutlookExpressAddin", strFile);
		}

		private string Mail(string strFolder, string strFrom, string strSubject, int nDaysOld = 0)
		{
			// A running three-digit counter (001, 002, ...) shared across folders names the files.
			// Host loads files in name order, so mails keep the order they were written in.
			string strFile = Path.Combine(strHome, strFolder, (++nMail).ToString("D3"));
			Directory.CreateDirectory(Path.GetDirectoryName(strFile));
			File.WriteAllText(strFile, string.Format("From: {0}\nTo: a@x.com;b@x.com\nSubject: {1}\n\nbody", strFrom, strSubject));
			// The backdated write time becomes the message date. The purge test uses 40 and 1 days
			// to get one message purged and one kept.
			File.SetLastWriteTime(strFile, DateTime.Now.AddDays(-nDaysOld));
			return strFile;
		}

		private static object Field(Host host, string strName, object value = null)
		{
			// Reads a private instance field of the first loaded add-in, first writing it when a
			// value is given; null can't be written through this helper.
			FieldInfo field = typeof(AddinModule).GetField(strName, BindingFlags.NonPublic | BindingFlags.Instance);
			if (value != null)
				field.SetValue(host.Addins[0], value);
			return field.GetValue(host.Addins[0]);
		}

		private static string[] Subjects(Host host, string strFolder)
		{
			return host.FindFolder(strFolder).Messages.Select(message => message.Subject).ToArray();
		}

		private static void Answer<T>(Action<T> answer)
		{
			EventHandler handler = null;
			// Waits on each idle pass until a form is open, then detaches itself so it runs once
			// and hands the first open form, cast to T, to the answer. The modal loop of a shown
			// dialog still raises Idle, so this runs while the click is blocked.
			handler = (sender, e) =>
			{
				if (Application.OpenForms.Count > 0)
				{
					Application.Idle -= handler;
					answer((T)(object)Application.OpenForms[0]);
				}
			};
			Application.Idle += handler;
		}

		[Fact]
		public void StartRunsTheTimerAndKeepsActionsBehindTheAccountCheck()
		{
			Mail("store/Inbox", "a@x.com", "cheap pills");
			// The test expects the account check against this address to leave status 0, so the
			// later Spam click moves nothing.
			Host host = Start("AccountServer=http://localhost:1/\n");
			Assert.Equal(5, ((ImageList)Field(host, "imageList2")).Images.Count);
			Assert.True(((Timer)Field(host, "mailTimer")).Enabled);
			// Before anything is selected the Spam menu item is disabled; selecting a message
			// enables the Spam toolbar button.
			Assert.False(((ADXOEMenuItem)Field(host, "adxoeMenuItemSpam1")).Enabled);
			host.Run("select", "Inbox", "1");
			Assert.True(((ADXOEToolbarButton)Field(host, "adxoeToolbarButtonSpam1")).Enabled);
			host.Run("click", "Spam");
			Assert.Equal(0, Field(host, "nCurAccountStatus"));
			Assert.Single(host.FindFolder("Inbox").Messages);
			host.Stop();
			((AddinModule)host.Addins[0]).DisposeModule();
			Assert.Empty(host.Addins[0].GetContainer().Components);
		}

		[Fact]
		public void RegisterThenUnregister()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", strHome);
			// /regserver calls the methods marked with ComRegisterFunction in the add-in assembly;
			// /unregserver does the same for ComUnregisterFunction.
			Host.Main(new string[] { "/regserver", typeof(AddinModule).Assembly.Location });
			Host host = new Host(Path.Combine(strHome, "store"));
			host.Start();
			Assert.IsType<AddinModule>(Assert.Single(host.Addins));
			host.Stop();
			Host.Main(new string[] { "/unregserver", typeof(AddinModule).Assembly.Location });
			host = new Host(Path.Combine(strHome, "store"));
			host.Start();
			Assert.Empty(host.Addins);
		}

		[Fact]
		public void AboutShowsABox()
		{
			Host host = Start();
			string strCaption = null;
			Answer<Form>(form => { strCaption = form.Text; form.Close(); });
			host.Run("click", "About");
			Assert.Equal("About", strCaption);
			host.Stop();
		}

		[Fact]
		public void SpamMovesAndTrainsAndNotSpamMovesBackUntagged()
		{
			Mail("store/Inbox", "a@x.com", "cheap pills");
			Host host = Start("SpamAction=1\n");
			// Forcing nCurAccountStatus to 1 lets the actions take effect. With 0, as in the first
			// test, Spam left the mail in place.
			Field(host, "nCurAccountStatus", 1);
			host.Run("select", "Inbox", "1");
			host.Run("click", "Spam");
			// SpamAction 1 is "Tag the subject and move", and with default settings the mail ends
			// up in Deleted Items.
			Assert.Equal(new string[] { "[SPAM] cheap pills" }, Subjects(host, "Deleted Items"));
			host.Run("select", "Deleted Items", "1");
			host.Run("click", "Not Spam");
			Assert.Equal(new string[] { "cheap pills" }, Subjects(host, "Inbox"));
			// One Spam click and one Not Spam click each trained one message, so both files start
			// with a count of 1.
			Assert.Equal("1", File.ReadAllLines(Data("spam.txt"))[0]);
			Assert.Equal("1", File.ReadAllLines(Data("clean.txt"))[0]);
			host.Stop();
		}

		[Fact]
		public void NewMailIsFilteredByBlockAllowAndTheClassifier()
		{
			Mail("store/Inbox", "friend@x.com", "lunch tomorrow");
			Mail("store/Inbox", "spammer@x.com", "cheap pills now");
			Mail("store/Inbox", "bad@x.com", "hello");
			Mail("store/Inbox", "good@x.com", "cheap pills");
			Host host = Start();
			Field(host, "nCurAccountStatus", 1);
			host.Run("select", "Inbox", "2");
			host.Run("click", "Spam");
			host.Run("select", "Inbox", "1");
			host.Run("click", "Not Spam");
			host.Run("select", "Inbox", "2");
			host.Run("click", "Block");
			host.Run("select", "Inbox", "3");
			host.Run("click", "Allow");
			host.Run("receive", Mail("new", "BAD@x.com", "lunch tomorrow"));
			host.Run("receive", Mail("new", "good@x.com", "cheap pills now"));
			host.Run("receive", Mail("new", "other@x.com", "cheap pills"));
			host.Run("receive", Mail("new", "other@x.com", "lunch"));
			// Pumps the message loop for 5 seconds so the add-in's timer gets to handle the
			// received mail.
			host.Run("wait", "5");
			Assert.Equal(new string[] { "lunch tomorrow", "hello", "cheap pills", "cheap pills now", "lunch" }, Subjects(host, "Inbox"));
			Assert.Equal(3, host.FindFolder("Deleted Items").Messages.Count);
			host.Stop();
		}

		[Fact]
		public void SpamActionTwoTagsWithoutMovingAndPurgeDeletesOnlyOldMessages()
		{
			Mail("store/Deleted Items", "a@x.com", "old", 40);
			Mail("store/Deleted Items", "a@x.com", "recent", 1);
			Mail("store/Inbox", "bad@x.com", "hello");
			Host host = Start("SpamAction=2\nPurgeSpam=1\n");
			Field(host, "nCurAccountStatus", 1);
			host.Run("select", "Inbox", "1");
			host.Run("click", "Block");
			// With SpamAction 2 (tag only), Block and then Spam leave hello in the Inbox with a
			// tagged subject.
			host.Run("click", "Spam");
			host.Run("receive", Mail("new", "bad@x.com", "offer"));
			host.Run("receive", Mail("new", "other@x.com", "offer"));
			host.Run("wait", "5");
			Assert.Equal(new string[] { "[SPAM] hello", "[SPAM] offer", "offer" }, Subjects(host, "Inbox"));
			Assert.Equal(new string[] { "recent" }, Subjects(host, "Deleted Items"));
			host.Stop();
		}

		[Fact]
		public void SendingAllowsTheRecipientsAndTrainsClean()
		{
			Host host = Start("TrainSentEmailsAsClean=1\nStoreSentRecipientsToAllow=1\n");
			host.Run("send", Mail("new", "me@x.com", "lunch"));
			Assert.Equal(new string[] { "a@x.com", "b@x.com" }, File.ReadAllLines(Data("allow.txt")));
			Assert.Equal("1", File.ReadAllLines(Data("clean.txt"))[0]);
			host.Stop();
		}

		[Fact]
		public void HideToolbarAndSettingsOkAreKeptAcrossStartsAndCancelChangesNothing()
		{
			// Adds a fourth folder; the test expects index 2 of the quarantine list to be
			// Inbox\Work.
			Directory.CreateDirectory(Path.Combine(strHome, "store", "Inbox", "Work"));
			Host host = Start();
			host.Run("click", "HideToolbar");
			Answer<SettingsForm>(form => { form.comboQuarantineFolder.SelectedIndex = 2; form.checkPurgeSpam.Checked = true; form.buttonOK.PerformClick(); });
			host.Run("click", "Settings");
			// Cancel discards the unchecked Hide toolbar box, so the toolbar stays hidden after
			// the restart.
			Answer<SettingsForm>(form => { form.checkHideToolbar.Checked = false; form.buttonCancel.PerformClick(); });
			host.Run("click", "Settings");
			host.Stop();
			// A second Start on the same home reads back what the first run saved.
			host = Start();
			Assert.False(((ADXOEExplorerToolbar)Field(host, "adxoeExplorerToolbar1")).Visible);
			Assert.Equal("Inbox\\Work", Field(host, "quarantineFolder"));
			Assert.Equal(1, Field(host, "nPurgeSpam"));
			host.Stop();
		}
	}
}
