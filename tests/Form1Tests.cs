/*
 * Runs Form1 end to end inside the test process and checks what it leaves behind in files,
 * registry values, labels and message boxes. One python server is started for the whole fixture on
 * a free loopback port. SetUp points WebRequest.DefaultWebProxy at that port, so each request that
 * WebRequest.Create builds reaches that server whatever host its URL names. SetUp resets the
 * folders and the registry key before each test. A test then changes what it needs, calls Start,
 * clicks, and pumps the message loop in WaitFor until the expected result appears. Message boxes
 * never block, because a timer closes them and records them in boxes.
 */
namespace AccessFavorites.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using NUnit.Framework;

	// Each of the program's tasks through Form1, its browser stand-in and the stand-in server;
	// the user profile (Favorites) and the registry are the tests' own (tests.runsettings).
	public class Form1Tests
	{
		/// <summary>
		/// The folder that export reads .url files from and that import writes into, under the
		/// remote computer's name, e.g. Favorites/work/News/paper.url.
		/// </summary>
		private static readonly string Favorites = Environment.GetEnvironmentVariable("HOME") + "/Favorites";
		/// <summary>
		/// Becomes the current directory in SetUp; the export test expects its bob_home.xml copy
		/// here, and the licence test expects the folder to stay empty.
		/// </summary>
		private static readonly string Work = "/tmp/accessfavorites-tests/cwd";
		/// <summary>
		/// Stored as install_folder in the registry and used as the server's working directory; the
		/// tests expect upload.html, imported XML and the help page there.
		/// </summary>
		private static readonly string InstallFolder = TestContext.CurrentContext.TestDirectory;
		/// <summary>
		/// The server's data folder: accounts.txt holds one tab-separated user, password and email
		/// line, and user_xmls holds uploads named user_computer.xml, e.g. bob_home.xml.
		/// </summary>
		private string data;
		private int port;
		private Process server;
		private Form1 form;
		/// <summary>
		/// A Windows Forms timer ticks on this thread only while the loop is pumped, which happens
		/// in Start, WaitFor and WaitForBoxes.
		/// </summary>
		private System.Windows.Forms.Timer closer;
		/// <summary>
		/// Each entry is a box's caption, ": " and its text, in the order the boxes were closed;
		/// the list grows across all clicks of one test.
		/// </summary>
		private List<string> boxes;

		[OneTimeSetUp]
		public void StartServer()
		{
			data = "/tmp/accessfavorites-tests/server";
			port = FreePort();
			// The relative script path is resolved from InstallFolder, because Serve makes that
			// folder the process's working directory.
			server = Serve("../../../../stubs/server.py " + port + " " + data, port, InstallFolder);
		}

		[OneTimeTearDown]
		public void StopServer()
		{
			server.Kill();
		}

		[SetUp]
		public void SetUp()
		{
			// user_xmls is emptied so that an upload from one test cannot be found by the next;
			// accounts.txt is rewritten just below instead.
			foreach(string folder in new[] { Favorites, Work, data + "/user_xmls" })
			{
				if(Directory.Exists(folder))
				{
					Directory.Delete(folder, true);
				}
				Directory.CreateDirectory(folder);
			}
			File.WriteAllText(data + "/accounts.txt", "bob\tsecret\tbob@example.com\n");
			Directory.SetCurrentDirectory(Work);
			// ServerNotReachableShowsErrorCode13 and PageNotFoundShowsErrorCode14 replace this
			// proxy only after Start, so the form's start-up still reaches the real server.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);

			// Passing false means no exception when the key is absent. Each test starts from the
			// values below, and a test that needs another case changes or deletes one of them
			// before Start, since the form shows them as soon as it opens.
			Registry.LocalMachine.DeleteSubKeyTree("Software\\AccessFavorites", false);
			RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\AccessFavorites");
			key.SetValue("username", "bob");
			key.SetValue("x_password", "secret");
			key.SetValue("x_email", "bob@example.com");
			key.SetValue("install_folder", InstallFolder);
			key.SetValue("toolbar_button_guid", "");
			key.SetValue("this_machine_name", "home");
			key.SetValue("remote_machine_name", "work");
			// The licence test deletes this value and then expects error codes 7 and 8, both at
			// start-up and on export.
			key.SetValue("vu", "1121");
			key.Close();

			// message boxes are closed, and their caption and text kept
			boxes = new List<string>();
			closer = new System.Windows.Forms.Timer();
			closer.Interval = 20;
			closer.Tick += delegate
			{
				// The boxes are matched by type name, and ToList copies the matches first, because
				// closing a form removes it from OpenForms while it is being enumerated.
				foreach(Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
				{
					boxes.Add(box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
					box.Close();
				}
			};
			closer.Start();
		}

		[TearDown]
		public void TearDown()
		{
			// The Tick delegate reads the boxes field, not a copy, so a timer left running would
			// add this test's late boxes to the next test's list.
			closer.Stop();
			if(form != null)
			{
				form.Dispose();
				form = null;
			}
		}

		[Test]
		public void StartShowsTheTabsAndTheSettings()
		{
			Start();

			TabControl tabs = Get<TabControl>("tabControl1");
			Assert.That(tabs.TabPages.Cast<TabPage>().Select(p => p.Text), Is.EqualTo(new[] { "Main Menu", "Import", "Export", "History", "Preferences", "Help" }));
			Assert.That(Get<TextBox>("textBoxUsername").Text, Is.EqualTo("bob"));
			Assert.That(Get<TextBox>("textBoxThisComputerName").Text, Is.EqualTo("home"));
			Assert.That(Get<TextBox>("textBoxRemoteComputerName").Text, Is.EqualTo("work"));
			Assert.That(Get<TextBox>("textBoxEmail").Text, Is.EqualTo("bob@example.com"));
			Assert.That(Get<CheckBox>("checkBoxShowIEToolbar").Checked, Is.False);
		}

		[Test]
		public void WithoutThePaidMarkTheLicenceServerRefusesAndNothingIsExported()
		{
			Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites", true).DeleteValue("vu");
			File.WriteAllText(Favorites + "/a.url", "[InternetShortcut]\nURL=http://a.example/\n");

			Start();
			// Start-up alone shows two boxes here, so the export click is expected to make it
			// four.
			WaitForBoxes(2);
			Click("buttonExport");
			WaitForBoxes(4);

			Assert.That(boxes[0], Does.Contain("Invalid Account").And.Contain("ERROR CODE: 7"));
			Assert.That(boxes[1], Does.Contain("ERROR CODE: 8"));
			Assert.That(boxes[2], Does.Contain("ERROR CODE: 7"));
			Assert.That(boxes[3], Does.Contain("ERROR CODE: 8"));
			Assert.That(Directory.GetFiles(data + "/user_xmls"), Is.Empty);
			Assert.That(Directory.GetFiles(Work), Is.Empty);
		}

		[Test]
		public void ExportSendsTheFavoritesLessTheRemoteFolderAndOtherFiles()
		{
			Directory.CreateDirectory(Favorites + "/News");
			File.WriteAllText(Favorites + "/News/paper.url", "[InternetShortcut]\nURL=http://paper.example/?a=1&b=2\n");
			File.WriteAllText(Favorites + "/notes.txt", "not a favorite");
			Directory.CreateDirectory(Favorites + "/work");
			File.WriteAllText(Favorites + "/work/imported.url", "[InternetShortcut]\nURL=http://imported.example/\n");
			Start();

			Click("buttonExport");
			string stored = data + "/user_xmls/bob_home.xml";
			// Both conditions are awaited, because the stored file can appear while the task panel
			// is still shown.
			WaitFor(() => File.Exists(stored) && !Get<Panel>("panelTask").Visible);

			string xml = File.ReadAllText(stored);
			Assert.That(xml, Does.Contain("name=\"News\"").And.Contain("name=\"paper.url\"").And.Contain("URL=http://paper.example/?a=1&b=2"));
			// notes.txt is not a .url file, and the work folder carries the remote computer's
			// name, so neither is expected in the export.
			Assert.That(xml, Does.Not.Contain("notes.txt").And.Not.Contain("imported"));
			Assert.That(File.ReadAllText(Work + "/bob_home.xml"), Does.Contain("name=\"paper.url\""));
			Assert.That(File.ReadAllText(InstallFolder + "/upload.html"), Does.Contain("upload_save.aspx?filename=bob_home.xml"));
			Assert.That(boxes, Is.Empty);
		}

		[Test]
		public void ExportThatTheServerCannotStoreShowsErrorCode9()
		{
			// A directory at the stored file's path leaves the server no file to write, which is
			// expected to surface as code 9.
			Directory.CreateDirectory(data + "/user_xmls/bob_home.xml");
			Start();

			Click("buttonExport");
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("ERROR CODE: 9"));
		}

		[Test]
		public void ImportRecreatesTheRemoteFavorites()
		{
			// The first entry has no ext attribute, so Entries marks it isdir True as the folder
			// News; the second is paper.url inside it, with a newline in its value.
			Upload("bob_work.xml", Entries(@"relative_path="""" name=""News""", @"relative_path=""News"" name=""paper.url"" ext="".url"" value=""[InternetShortcut]" + "\n" + @"URL=http://paper.example/?a=1&b=2"""));
			Start();

			Click("buttonImport");
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("Import Successful!"));
			Assert.That(File.ReadAllText(Favorites + "/work/News/paper.url"), Does.Contain("URL=http://paper.example/?a=1&b=2"));
			Assert.That(File.Exists(InstallFolder + "/bob_work.xml"));
		}

		[Test]
		public void ImportWithNoFileOfTheRemoteComputerSaysSo()
		{
			Start();

			Click("buttonImport");
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("There is no file available for Import."));
			Assert.That(Directory.Exists(Favorites + "/work"), Is.False);
		}

		[Test]
		public void ImportWithNoRemoteComputerNameLeavesTheFavoritesAlone()
		{
			Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites", true).SetValue("remote_machine_name", "");
			File.WriteAllText(Favorites + "/a.url", "[InternetShortcut]\nURL=http://a.example/\n");
			Upload("bob_.xml", Entries(@"relative_path="""" name=""b.url"" ext="".url"" value=""y"""));
			Start();

			Click("buttonImport");
			WaitForBoxes(1);

			// Exactly one entry is expected: nothing from bob_.xml is added and the existing a.url
			// is not removed.
			Assert.That(Directory.GetFileSystemEntries(Favorites), Is.EqualTo(new[] { Favorites + "/a.url" }));
			Assert.That(boxes[0], Does.Contain("Remote Computer Name"));
		}

		[Test]
		public void ImportWithNoNameForThisComputerKeepsWhatItImports()
		{
			Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites", true).SetValue("this_machine_name", "");
			Upload("bob_work.xml", Entries(@"relative_path="""" name=""b.url"" ext="".url"" value=""y"""));
			Start();

			Click("buttonImport");
			WaitForBoxes(1);

			Assert.That(File.Exists(Favorites + "/work/b.url"));
		}

		[Test]
		public void ImportEntryOutsideTheRemoteFolderIsNotCreatedAndIsCounted()
		{
			Upload("bob_work.xml", Entries(@"relative_path=""..\.."" name=""escaped.url"" ext="".url"" value=""x""", @"relative_path="""" name=""kept.url"" ext="".url"" value=""y"""));
			Start();

			Click("buttonImport");
			WaitForBoxes(2);

			Assert.That(boxes[0], Does.Contain("There were 1 file(s)").And.Contain("ERROR CODE: 12"));
			Assert.That(File.Exists(Favorites + "/work/kept.url"));
			Assert.That(File.Exists(Favorites + "/../escaped.url"), Is.False);
		}

		[Test]
		public void SynchronizeExportsThenImports()
		{
			File.WriteAllText(Favorites + "/a.url", "[InternetShortcut]\nURL=http://a.example/\n");
			Upload("bob_work.xml", Entries(@"relative_path="""" name=""b.url"" ext="".url"" value=""[InternetShortcut]" + "\n" + @"URL=http://b.example/"""));
			Start();

			Click("buttonSync");
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("Import Successful!"));
			Assert.That(File.ReadAllText(data + "/user_xmls/bob_home.xml"), Does.Contain("name=\"a.url\""));
			Assert.That(File.ReadAllText(Favorites + "/work/b.url"), Does.Contain("URL=http://b.example/"));
		}

		[Test]
		public void HistoryShowsTheLastExportOfEachComputer()
		{
			// Entries() with no arguments gives an empty dirlist; only the file's date matters
			// here. The home file exists, so its label shows the current year, and no work file
			// exists, so the other label reads Not Found.
			Upload("bob_home.xml", Entries());
			Start();

			Click("buttonHistory");
			WaitFor(() => Get<Label>("labelRemoteLE").Text != "");

			Assert.That(Get<TabControl>("tabControl1").SelectedIndex, Is.EqualTo(3));
			Assert.That(Get<Label>("labelLocalLE").Text, Does.Contain(DateTime.Now.Year.ToString()));
			Assert.That(Get<Label>("labelRemoteLE").Text, Is.EqualTo("Not Found"));
		}

		[Test]
		public void SavePreferencesUpdatesTheServerAndTheRegistry()
		{
			Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites", true).DeleteValue("toolbar_button_guid");
			Start();
			Get<TextBox>("textBoxPassword").Text = "newsecret";
			Get<TextBox>("textBoxEmail").Text = "bob@work.example";
			Get<TextBox>("textBoxRemoteComputerName").Text = "office";

			// Tab 4 is Preferences, where the save button is.
			Click("buttonSavePrefs", 4);
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("Preferences Update Successful!"));
			Assert.That(File.ReadAllText(data + "/accounts.txt"), Is.EqualTo("bob\tnewsecret\tbob@work.example\n"));
			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites");
			Assert.That(key.GetValue("x_password"), Is.EqualTo("newsecret"));
			Assert.That(key.GetValue("remote_machine_name"), Is.EqualTo("office"));
		}

		[Test]
		public void SavePreferencesWithAWrongOldPasswordShowsErrorCode6()
		{
			File.WriteAllText(data + "/accounts.txt", "bob\tother\tbob@example.com\n");
			Start();
			Get<TextBox>("textBoxPassword").Text = "newsecret";

			Click("buttonSavePrefs", 4);
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("ERROR CODE: 6"));
			Assert.That(Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites").GetValue("x_password"), Is.EqualTo("secret"));
		}

		[Test]
		public void ToolbarButtonIsAddedAndRemovedOnSave()
		{
			Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites", true).DeleteValue("toolbar_button_guid");
			Start();
			Get<CheckBox>("checkBoxShowIEToolbar").Checked = true;
			Click("buttonSavePrefs", 4);
			// The counts are cumulative: two boxes after the first save, then a third after the
			// second.
			WaitForBoxes(2);

			string guid = (string)Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites").GetValue("toolbar_button_guid");
			Assert.That(guid, Does.StartWith("{"));
			RegistryKey button = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Extensions\\" + guid);
			Assert.That(button.GetValue("Exec"), Is.EqualTo(InstallFolder + @"\AccessFavorites.exe"));

			Get<CheckBox>("checkBoxShowIEToolbar").Checked = false;
			Click("buttonSavePrefs", 4);
			WaitForBoxes(3);

			Assert.That(Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites").GetValue("toolbar_button_guid"), Is.EqualTo(""));
			Assert.That(Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Internet Explorer\\Extensions\\" + guid), Is.Null);
		}

		[Test]
		public void HelpLoadsTheHelpPageAndTheHelpTabGoesBackToMainMenu()
		{
			Start();
			AxSHDocVw.AxWebBrowser browser = Get<AxSHDocVw.AxWebBrowser>("axWebBrowser1");

			// Only the tab is selected, with no click; the form is expected to load the help page
			// and switch back to tab 0 by itself.
			Get<TabControl>("tabControl1").SelectedIndex = 5;
			WaitFor(() => browser.LocationURL != null && browser.LocationURL.EndsWith("help_redirect.html"));

			Assert.That(Get<TabControl>("tabControl1").SelectedIndex, Is.EqualTo(0));
			Assert.That(browser.LocationURL, Is.EqualTo(InstallFolder + @"\help\help_redirect.html"));
			Assert.That(((mshtml.DispHTMLDocument)browser.Document).body.innerText, Does.Contain("AccessFavorites Help"));
			Assert.That(boxes, Is.Empty);
		}

		[Test]
		public void ExitClosesTheWindow()
		{
			Start();

			Click("buttonExit");

			Assert.That(form.IsDisposed | !form.Visible);
		}

		[Test]
		public void ServerNotReachableShowsErrorCode13()
		{
			Start();
			// FreePort returns a port it has just released, so nothing listens there, and the
			// History request is expected to fail with code 13.
			WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", FreePort());

			Click("buttonHistory");
			WaitForBoxes(1);

			Assert.That(boxes[0], Does.Contain("Cannot connect to the server").And.Contain("ERROR CODE: 13"));
		}

		[Test]
		public void PageNotFoundShowsErrorCode14()
		{
			int empty_port = FreePort();
			// python's http.server serving the empty Work folder answers 404 to any path. Fetch
			// turns a 404 into a "cannot be found" page, and the form is expected to report it as
			// code 14.
			Process empty = Serve("-m http.server --bind 127.0.0.1 " + empty_port, empty_port, Work);
			try
			{
				Start();
				WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", empty_port);

				Click("buttonImport");
				WaitForBoxes(1);

				Assert.That(boxes[0], Does.Contain("ERROR CODE: 14"));
			}
			finally
			{
				// The finally block keeps a failed assertion from leaving this second server
				// running.
				empty.Kill();
			}
		}

		private void Start()
		{
			form = new Form1();
			form.Show();
			// Pumping once runs the messages queued so far, such as a navigation that Load has
			// posted; the tests wait for the rest.
			Application.DoEvents();
		}

		private T Get<T>(string name)
		{
			// The designer's controls are private fields, so they are read by reflection; a wrong
			// name makes GetField return null and fails the test.
			return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		private void Click(string button, int tab = 0)
		{
			// The tab is selected first, because PerformClick does nothing unless the button can
			// be selected, and a control on a hidden tab page cannot be.
			Get<TabControl>("tabControl1").SelectedIndex = tab;
			Get<Button>(button).PerformClick();
		}

		private void WaitForBoxes(int count)
		{
			WaitFor(() => boxes.Count >= count);
			// After the count is reached, the loop is pumped about 200 ms longer (20 × 10 ms), so
			// that a late extra box is also caught by the exact count below.
			for(int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.That(boxes.Count, Is.EqualTo(count), string.Join("\n", boxes));
		}

		private static void WaitFor(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// The limit is 15 seconds; done is checked once more in the assertion, so a condition
			// met on the last pass still passes.
			while(!done() && watch.ElapsedMilliseconds < 15000)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.That(done(), "timed out");
		}

		private static string Entries(params string[] attributes)
		{
			// Entries() gives the XML header, an empty dirlist and its closing tag; each attribute
			// string that contains ext= becomes an entry with isdir False.
			return "<?xml version=\"1.0\"?>\n<dirlist>\n" + string.Concat(attributes.Select(a => "<entry isdir=\"" + (a.Contains("ext=") ? "False" : "True") + "\" " + a + "></entry>\n")) + "</dirlist>\n";
		}

		private void Upload(string name, string text)
		{
			File.WriteAllText(data + "/user_xmls/" + name, text);
		}

		private static int FreePort()
		{
			// Port 0 lets the system choose a free port, which is read and released at once so
			// that a server can bind it.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int free = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return free;
		}

		private static Process Serve(string arguments, int port, string folder)
		{
			Process process = Process.Start(new ProcessStartInfo("python3", arguments) { WorkingDirectory = folder, UseShellExecute = false });
			// Serve returns only once a TCP connection to the port is accepted, so that the first
			// request of a test does not meet a server that is still starting.
			WaitFor(() =>
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					return true;
				}
				catch(SocketException)
				{
					return false;
				}
			});
			return process;
		}
	}
}
