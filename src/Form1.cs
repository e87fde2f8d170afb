/*
 * Exports the user's Internet Explorer Favorites folder to an XML listing of its subfolders and
 * .url shortcuts, uploads that listing to a web service, and downloads another machine's listing
 * to rebuild its shortcuts under a Favorites subfolder named after that machine. Settings are kept
 * under HKLM Software\AccessFavorites and are read into fields at construction. Every server
 * exchange goes through a hidden browser control. A method starts a navigation, and
 * axWebBrowser1_DocumentComplete continues the task based on the loaded URL and the flags
 * getstuff, htmldownload, curr_function and task_type. A sync uploads first and starts the
 * download once the upload reply page loads.
 */
namespace AccessFavorites
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Xml;
	using mshtml;
	using Microsoft.Win32;
	using System.Net;
	using System.Text;

	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPageMain;
		private System.Windows.Forms.Button buttonHistory;
		private System.Windows.Forms.Button buttonPreferences;
		private System.Windows.Forms.TabPage tabPageImport;
		private System.Windows.Forms.TabPage tabPageExport;
		private System.Windows.Forms.TabPage tabPageHelp;
		private System.Windows.Forms.Button buttonExit;
		private System.Windows.Forms.Button buttonSync;
		private System.Windows.Forms.Button buttonImport;
		private System.Windows.Forms.Button buttonExport;
		/// <summary>
		/// Hidden channel for all server traffic and help pages; the designer gives it a 0x0 size,
		/// so pages are loaded but never seen, and every result comes back through
		/// DocumentComplete.
		/// </summary>
		private AxSHDocVw.AxWebBrowser axWebBrowser1;
		private System.ComponentModel.IContainer components;

		private string username;
		private string this_machine_name;
		private string remote_machine_name;
		/// <summary>
		/// Built as username + "_" + this_machine_name + ".xml", so user "ann" on machine "work"
		/// gives "ann_work.xml"; the remote name follows the same pattern with remote_machine_name.
		/// </summary>
		private string local_xml_file_name;
		private string local_xml_file_path;
		private string this_machine_root_path;
		private string remote_xml_file_name;
		private string x_password;
		private string x_email;
		private string install_folder;
		/// <summary>
		/// A non-empty value means a toolbar button was registered; it holds the braced GUID that
		/// also names the button's registry subkey.
		/// </summary>
		private string toolbar_button_guid_registry_value;

		// the remote history url
		private string history_url;
		// the remote validate_url url
		private string validate_url;

		private bool valid_user;
		/// <summary>
		/// Either "upload" or "download" while a task waits on the online license check; the
		/// validation reply resumes that task and then clears the field.
		/// </summary>
		private string curr_function;
		/// <summary>
		/// "upload", "download", "sync" or empty; with "sync" the upload reply page goes on to
		/// start Download.
		/// </summary>
		private string task_type;

		private bool run_upload;
		/// <summary>
		/// Set just before navigating to the file-download page, so the next DocumentComplete
		/// treats the loaded page as the remote XML file.
		/// </summary>
		private bool getstuff;
		private System.Windows.Forms.GroupBox groupBoxPrefs;
		private System.Windows.Forms.TextBox textBoxThisComputerName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxRemoteComputerName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxUsername;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBoxEmail;
		private System.Windows.Forms.TabPage tabPagePrefs;
		private System.Windows.Forms.CheckBox checkBoxShowIEToolbar;
		private System.Windows.Forms.Button buttonSavePrefs;
		private System.Windows.Forms.TabPage tabPageHistory;
		private System.Windows.Forms.GroupBox groupBoxMain;
		private System.Windows.Forms.Button buttonGetHistory;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBoxHistory;
		private System.Windows.Forms.GroupBox groupBoxImport;
		private System.Windows.Forms.Button buttonImportImport;
		private System.Windows.Forms.Button buttonHelpImport;
		private System.Windows.Forms.GroupBox groupBoxExport;
		private System.Windows.Forms.Button buttonExportExport;
		private System.Windows.Forms.Button buttonHelpExport;
		private System.Windows.Forms.Label labelLocalLE;
		private System.Windows.Forms.Label labelRemoteLE;
		private System.Windows.Forms.Label label8;
		/// <summary>
		/// Zero-size scratch buffer that holds the exported XML, the downloaded XML and each
		/// shortcut's text before it is written to disk.
		/// </summary>
		private System.Windows.Forms.RichTextBox richTextBoxScrap;
		private System.Windows.Forms.GroupBox groupBoxTask;
		private System.Windows.Forms.ProgressBar progressBarTask;
		private System.Windows.Forms.Panel panelTask;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.Button buttonImpLocal;
		private System.Windows.Forms.Button buttonHelpMain;

		/// <summary>
		/// True while Download's history request is in flight, so the history reply goes on to
		/// fetch the remote file instead of only updating the labels.
		/// </summary>
		private bool htmldownload;
		/// <summary>
		/// InitializeComponent must run before GetAllRegistryValues, because that method writes
		/// into the preference text boxes and the checkbox.
		/// </summary>
		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//LICENSE VALIDATION
			history_url = "";
			validate_url = "";
			curr_function = "";
			task_type = "";

			htmldownload = false;
			getstuff = false;

			GetAllRegistryValues();

			// The license check is skipped only when the stored marker equals the value written
			// after a "VALID PAID" reply; otherwise validation is started online and completes
			// later in DocumentComplete.
			if(GetRegistryValue("vu") == "1121")
			{
				valid_user = true;
			}
			else
			{
				valid_user = false;

				StartUserValidation();
			}
		}
		private bool IsOnline(bool showmsg)
		{
			bool online = false;

			IPHostEntry iphe = Dns.GetHostByName(Dns.GetHostName());
			IPAddress ip = new System.Net.IPAddress(iphe.AddressList[0].Address);			
			string t_ip = ip.ToString();
			if(t_ip != "127.0.0.1" & t_ip != "")
			{
				online = true;
			}
			else
			{
				if(showmsg)
				{
					if(MessageBox.Show(this,"It appears you are not connected to the Internet.\nYou must be connected to the Internet to complete this task.\nContinue Anyway?","Not Connected",MessageBoxButtons.YesNo,MessageBoxIcon.Information) == DialogResult.Yes)
					{
						online = true;
					}
				}
			}

			return online;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));
			this.buttonSync = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageMain = new System.Windows.Forms.TabPage();
			this.groupBoxMain = new System.Windows.Forms.GroupBox();
			this.buttonHistory = new System.Windows.Forms.Button();
			this.buttonExport = new System.Windows.Forms.Button();
			this.buttonImport = new System.Windows.Forms.Button();
			this.buttonExit = new System.Windows.Forms.Button();
			this.buttonPreferences = new System.Windows.Forms.Button();
			this.buttonHelpMain = new System.Windows.Forms.Button();
			this.tabPageImport = new System.Windows.Forms.TabPage();
			this.groupBoxImport = new System.Windows.Forms.GroupBox();
			this.buttonImpLocal = new System.Windows.Forms.Button();
			this.buttonImportImport = new System.Windows.Forms.Button();
			this.buttonHelpImport = new System.Windows.Forms.Button();
			this.tabPageExport = new System.Windows.Forms.TabPage();
			this.groupBoxExport = new System.Windows.Forms.GroupBox();
			this.buttonExportExport = new System.Windows.Forms.Button();
			this.buttonHelpExport = new System.Windows.Forms.Button();
			this.tabPageHistory = new System.Windows.Forms.TabPage();
			this.groupBoxHistory = new System.Windows.Forms.GroupBox();
			this.label8 = new System.Windows.Forms.Label();
			this.labelRemoteLE = new System.Windows.Forms.Label();
			this.labelLocalLE = new System.Windows.Forms.Label();
			this.buttonGetHistory = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.tabPagePrefs = new System.Windows.Forms.TabPage();
			this.groupBoxPrefs = new System.Windows.Forms.GroupBox();
			this.textBoxEmail = new System.Windows.Forms.TextBox();
			this.buttonSavePrefs = new System.Windows.Forms.Button();
			this.checkBoxShowIEToolbar = new System.Windows.Forms.CheckBox();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBoxUsername = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.textBoxRemoteComputerName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxThisComputerName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tabPageHelp = new System.Windows.Forms.TabPage();
			this.axWebBrowser1 = new AxSHDocVw.AxWebBrowser();
			this.richTextBoxScrap = new System.Windows.Forms.RichTextBox();
			this.groupBoxTask = new System.Windows.Forms.GroupBox();
			this.progressBarTask = new System.Windows.Forms.ProgressBar();
			this.panelTask = new System.Windows.Forms.Panel();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.tabControl1.SuspendLayout();
			this.tabPageMain.SuspendLayout();
			this.groupBoxMain.SuspendLayout();
			this.tabPageImport.SuspendLayout();
			this.groupBoxImport.SuspendLayout();
			this.tabPageExport.SuspendLayout();
			this.groupBoxExport.SuspendLayout();
			this.tabPageHistory.SuspendLayout();
			this.groupBoxHistory.SuspendLayout();
			this.tabPagePrefs.SuspendLayout();
			this.groupBoxPrefs.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).BeginInit();
			this.groupBoxTask.SuspendLayout();
			this.panelTask.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonSync
			// 
			this.buttonSync.BackColor = System.Drawing.Color.White;
			this.buttonSync.Image = ((System.Drawing.Image)(resources.GetObject("buttonSync.Image")));
			this.buttonSync.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonSync.Location = new System.Drawing.Point(68, 28);
			this.buttonSync.Name = "buttonSync";
			this.buttonSync.Size = new System.Drawing.Size(76, 56);
			this.buttonSync.TabIndex = 1;
			this.buttonSync.Text = "Synchronize";
			this.buttonSync.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonSync.Click += new System.EventHandler(this.buttonSync_Click);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPageMain);
			this.tabControl1.Controls.Add(this.tabPageImport);
			this.tabControl1.Controls.Add(this.tabPageExport);
			this.tabControl1.Controls.Add(this.tabPageHistory);
			this.tabControl1.Controls.Add(this.tabPagePrefs);
			this.tabControl1.Controls.Add(this.tabPageHelp);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tabControl1.HotTrack = true;
			this.tabControl1.ItemSize = new System.Drawing.Size(62, 18);
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(378, 238);
			this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
			this.tabControl1.TabIndex = 2;
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPageMain
			// 
			this.tabPageMain.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageMain.Controls.Add(this.groupBoxMain);
			this.tabPageMain.Location = new System.Drawing.Point(4, 22);
			this.tabPageMain.Name = "tabPageMain";
			this.tabPageMain.Size = new System.Drawing.Size(370, 212);
			this.tabPageMain.TabIndex = 0;
			this.tabPageMain.Text = "Main Menu";
			// 
			// groupBoxMain
			// 
			this.groupBoxMain.Controls.Add(this.buttonHistory);
			this.groupBoxMain.Controls.Add(this.buttonSync);
			this.groupBoxMain.Controls.Add(this.buttonExport);
			this.groupBoxMain.Controls.Add(this.buttonImport);
			this.groupBoxMain.Controls.Add(this.buttonExit);
			this.groupBoxMain.Controls.Add(this.buttonPreferences);
			this.groupBoxMain.Controls.Add(this.buttonHelpMain);
			this.groupBoxMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxMain.Location = new System.Drawing.Point(0, 0);
			this.groupBoxMain.Name = "groupBoxMain";
			this.groupBoxMain.Size = new System.Drawing.Size(370, 212);
			this.groupBoxMain.TabIndex = 9;
			this.groupBoxMain.TabStop = false;
			this.groupBoxMain.Text = "Main Menu Functions";
			// 
			// buttonHistory
			// 
			this.buttonHistory.BackColor = System.Drawing.Color.White;
			this.buttonHistory.Image = ((System.Drawing.Image)(resources.GetObject("buttonHistory.Image")));
			this.buttonHistory.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonHistory.Location = new System.Drawing.Point(68, 99);
			this.buttonHistory.Name = "buttonHistory";
			this.buttonHistory.Size = new System.Drawing.Size(76, 56);
			this.buttonHistory.TabIndex = 2;
			this.buttonHistory.Text = "History";
			this.buttonHistory.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonHistory.Click += new System.EventHandler(this.buttonHistory_Click);
			// 
			// buttonExport
			// 
			this.buttonExport.BackColor = System.Drawing.Color.White;
			this.buttonExport.Image = ((System.Drawing.Image)(resources.GetObject("buttonExport.Image")));
			this.buttonExport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonExport.Location = new System.Drawing.Point(220, 28);
			this.buttonExport.Name = "buttonExport";
			this.buttonExport.Size = new System.Drawing.Size(76, 56);
			this.buttonExport.TabIndex = 6;
			this.buttonExport.Text = "Export Only";
			this.buttonExport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonExport.Click += new System.EventHandler(this.buttonExport_Click);
			// 
			// buttonImport
			// 
			this.buttonImport.BackColor = System.Drawing.Color.White;
			this.buttonImport.Image = ((System.Drawing.Image)(resources.GetObject("buttonImport.Image")));
			this.buttonImport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonImport.Location = new System.Drawing.Point(144, 28);
			this.buttonImport.Name = "buttonImport";
			this.buttonImport.Size = new System.Drawing.Size(76, 56);
			this.buttonImport.TabIndex = 5;
			this.buttonImport.Text = "Import Only";
			this.buttonImport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
			// 
			// buttonExit
			// 
			this.buttonExit.BackColor = System.Drawing.Color.White;
			this.buttonExit.Location = new System.Drawing.Point(144, 168);
			this.buttonExit.Name = "buttonExit";
			this.buttonExit.Size = new System.Drawing.Size(76, 27);
			this.buttonExit.TabIndex = 4;
			this.buttonExit.Text = "Exit";
			this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
			// 
			// buttonPreferences
			// 
			this.buttonPreferences.BackColor = System.Drawing.Color.White;
			this.buttonPreferences.Image = ((System.Drawing.Image)(resources.GetObject("buttonPreferences.Image")));
			this.buttonPreferences.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonPreferences.Location = new System.Drawing.Point(144, 99);
			this.buttonPreferences.Name = "buttonPreferences";
			this.buttonPreferences.Size = new System.Drawing.Size(76, 56);
			this.buttonPreferences.TabIndex = 3;
			this.buttonPreferences.Text = "Preferences";
			this.buttonPreferences.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonPreferences.Click += new System.EventHandler(this.buttonPreferences_Click);
			// 
			// buttonHelpMain
			// 
			this.buttonHelpMain.BackColor = System.Drawing.Color.White;
			this.buttonHelpMain.Image = ((System.Drawing.Image)(resources.GetObject("buttonHelpMain.Image")));
			this.buttonHelpMain.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonHelpMain.Location = new System.Drawing.Point(220, 99);
			this.buttonHelpMain.Name = "buttonHelpMain";
			this.buttonHelpMain.Size = new System.Drawing.Size(76, 56);
			this.buttonHelpMain.TabIndex = 10;
			this.buttonHelpMain.Text = "Help";
			this.buttonHelpMain.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonHelpMain.Click += new System.EventHandler(this.buttonHelpMain_Click);
			// 
			// tabPageImport
			// 
			this.tabPageImport.Controls.Add(this.groupBoxImport);
			this.tabPageImport.Location = new System.Drawing.Point(4, 22);
			this.tabPageImport.Name = "tabPageImport";
			this.tabPageImport.Size = new System.Drawing.Size(370, 212);
			this.tabPageImport.TabIndex = 1;
			this.tabPageImport.Text = "Import";
			// 
			// groupBoxImport
			// 
			this.groupBoxImport.Controls.Add(this.buttonImpLocal);
			this.groupBoxImport.Controls.Add(this.buttonImportImport);
			this.groupBoxImport.Controls.Add(this.buttonHelpImport);
			this.groupBoxImport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxImport.Location = new System.Drawing.Point(0, 0);
			this.groupBoxImport.Name = "groupBoxImport";
			this.groupBoxImport.Size = new System.Drawing.Size(370, 212);
			this.groupBoxImport.TabIndex = 10;
			this.groupBoxImport.TabStop = false;
			this.groupBoxImport.Text = "Import";
			// 
			// buttonImpLocal
			// 
			this.buttonImpLocal.BackColor = System.Drawing.Color.White;
			this.buttonImpLocal.Location = new System.Drawing.Point(24, 94);
			this.buttonImpLocal.Name = "buttonImpLocal";
			this.buttonImpLocal.Size = new System.Drawing.Size(148, 23);
			this.buttonImpLocal.TabIndex = 14;
			this.buttonImpLocal.Text = "Import Local File...";
			this.buttonImpLocal.Visible = false;
			this.buttonImpLocal.Click += new System.EventHandler(this.buttonImpLocal_Click);
			// 
			// buttonImportImport
			// 
			this.buttonImportImport.BackColor = System.Drawing.Color.White;
			this.buttonImportImport.Image = ((System.Drawing.Image)(resources.GetObject("buttonImportImport.Image")));
			this.buttonImportImport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonImportImport.Location = new System.Drawing.Point(24, 32);
			this.buttonImportImport.Name = "buttonImportImport";
			this.buttonImportImport.Size = new System.Drawing.Size(76, 56);
			this.buttonImportImport.TabIndex = 5;
			this.buttonImportImport.Text = "Import";
			this.buttonImportImport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonImportImport.Click += new System.EventHandler(this.buttonImportImport_Click);
			// 
			// buttonHelpImport
			// 
			this.buttonHelpImport.BackColor = System.Drawing.Color.White;
			this.buttonHelpImport.Image = ((System.Drawing.Image)(resources.GetObject("buttonHelpImport.Image")));
			this.buttonHelpImport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonHelpImport.Location = new System.Drawing.Point(96, 32);
			this.buttonHelpImport.Name = "buttonHelpImport";
			this.buttonHelpImport.Size = new System.Drawing.Size(76, 56);
			this.buttonHelpImport.TabIndex = 10;
			this.buttonHelpImport.Text = "Help";
			this.buttonHelpImport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonHelpImport.Click += new System.EventHandler(this.buttonHelpImport_Click);
			// 
			// tabPageExport
			// 
			this.tabPageExport.Controls.Add(this.groupBoxExport);
			this.tabPageExport.Location = new System.Drawing.Point(4, 22);
			this.tabPageExport.Name = "tabPageExport";
			this.tabPageExport.Size = new System.Drawing.Size(370, 212);
			this.tabPageExport.TabIndex = 2;
			this.tabPageExport.Text = "Export";
			// 
			// groupBoxExport
			// 
			this.groupBoxExport.Controls.Add(this.buttonExportExport);
			this.groupBoxExport.Controls.Add(this.buttonHelpExport);
			this.groupBoxExport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxExport.Location = new System.Drawing.Point(0, 0);
			this.groupBoxExport.Name = "groupBoxExport";
			this.groupBoxExport.Size = new System.Drawing.Size(370, 212);
			this.groupBoxExport.TabIndex = 11;
			this.groupBoxExport.TabStop = false;
			this.groupBoxExport.Text = "Export";
			// 
			// buttonExportExport
			// 
			this.buttonExportExport.BackColor = System.Drawing.Color.White;
			this.buttonExportExport.Image = ((System.Drawing.Image)(resources.GetObject("buttonExportExport.Image")));
			this.buttonExportExport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonExportExport.Location = new System.Drawing.Point(24, 32);
			this.buttonExportExport.Name = "buttonExportExport";
			this.buttonExportExport.Size = new System.Drawing.Size(76, 56);
			this.buttonExportExport.TabIndex = 5;
			this.buttonExportExport.Text = "Export";
			this.buttonExportExport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonExportExport.Click += new System.EventHandler(this.buttonExportExport_Click);
			// 
			// buttonHelpExport
			// 
			this.buttonHelpExport.BackColor = System.Drawing.Color.White;
			this.buttonHelpExport.Image = ((System.Drawing.Image)(resources.GetObject("buttonHelpExport.Image")));
			this.buttonHelpExport.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonHelpExport.Location = new System.Drawing.Point(100, 32);
			this.buttonHelpExport.Name = "buttonHelpExport";
			this.buttonHelpExport.Size = new System.Drawing.Size(76, 56);
			this.buttonHelpExport.TabIndex = 10;
			this.buttonHelpExport.Text = "Help";
			this.buttonHelpExport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.buttonHelpExport.Click += new System.EventHandler(this.buttonHelpExport_Click);
			// 
			// tabPageHistory
			// 
			this.tabPageHistory.Controls.Add(this.groupBoxHistory);
			this.tabPageHistory.Location = new System.Drawing.Point(4, 22);
			this.tabPageHistory.Name = "tabPageHistory";
			this.tabPageHistory.Size = new System.Drawing.Size(370, 212);
			this.tabPageHistory.TabIndex = 5;
			this.tabPageHistory.Text = "History";
			// 
			// groupBoxHistory
			// 
			this.groupBoxHistory.Controls.Add(this.label8);
			this.groupBoxHistory.Controls.Add(this.labelRemoteLE);
			this.groupBoxHistory.Controls.Add(this.labelLocalLE);
			this.groupBoxHistory.Controls.Add(this.buttonGetHistory);
			this.groupBoxHistory.Controls.Add(this.label6);
			this.groupBoxHistory.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxHistory.Location = new System.Drawing.Point(0, 0);
			this.groupBoxHistory.Name = "groupBoxHistory";
			this.groupBoxHistory.Size = new System.Drawing.Size(370, 212);
			this.groupBoxHistory.TabIndex = 2;
			this.groupBoxHistory.TabStop = false;
			this.groupBoxHistory.Text = "History";
			// 
			// label8
			// 
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(16, 112);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(192, 16);
			this.label8.TabIndex = 5;
			this.label8.Text = "REMOTE MACHINE - Last Export:";
			// 
			// labelRemoteLE
			// 
			this.labelRemoteLE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelRemoteLE.ForeColor = System.Drawing.Color.LimeGreen;
			this.labelRemoteLE.Location = new System.Drawing.Point(19, 131);
			this.labelRemoteLE.Name = "labelRemoteLE";
			this.labelRemoteLE.Size = new System.Drawing.Size(336, 16);
			this.labelRemoteLE.TabIndex = 4;
			// 
			// labelLocalLE
			// 
			this.labelLocalLE.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelLocalLE.ForeColor = System.Drawing.Color.LimeGreen;
			this.labelLocalLE.Location = new System.Drawing.Point(21, 88);
			this.labelLocalLE.Name = "labelLocalLE";
			this.labelLocalLE.Size = new System.Drawing.Size(336, 16);
			this.labelLocalLE.TabIndex = 2;
			// 
			// buttonGetHistory
			// 
			this.buttonGetHistory.BackColor = System.Drawing.Color.White;
			this.buttonGetHistory.Location = new System.Drawing.Point(16, 24);
			this.buttonGetHistory.Name = "buttonGetHistory";
			this.buttonGetHistory.Size = new System.Drawing.Size(112, 23);
			this.buttonGetHistory.TabIndex = 0;
			this.buttonGetHistory.Text = "Retrieve History";
			this.buttonGetHistory.Click += new System.EventHandler(this.buttonGetHistory_Click);
			// 
			// label6
			// 
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label6.Location = new System.Drawing.Point(16, 64);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(192, 16);
			this.label6.TabIndex = 1;
			this.label6.Text = "LOCAL MACHINE - Last Export:";
			// 
			// tabPagePrefs
			// 
			this.tabPagePrefs.Controls.Add(this.groupBoxPrefs);
			this.tabPagePrefs.Location = new System.Drawing.Point(4, 22);
			this.tabPagePrefs.Name = "tabPagePrefs";
			this.tabPagePrefs.Size = new System.Drawing.Size(370, 212);
			this.tabPagePrefs.TabIndex = 3;
			this.tabPagePrefs.Text = "Preferences";
			// 
			// groupBoxPrefs
			// 
			this.groupBoxPrefs.Controls.Add(this.textBoxEmail);
			this.groupBoxPrefs.Controls.Add(this.buttonSavePrefs);
			this.groupBoxPrefs.Controls.Add(this.checkBoxShowIEToolbar);
			this.groupBoxPrefs.Controls.Add(this.textBoxPassword);
			this.groupBoxPrefs.Controls.Add(this.label4);
			this.groupBoxPrefs.Controls.Add(this.textBoxUsername);
			this.groupBoxPrefs.Controls.Add(this.label3);
			this.groupBoxPrefs.Controls.Add(this.textBoxRemoteComputerName);
			this.groupBoxPrefs.Controls.Add(this.label2);
			this.groupBoxPrefs.Controls.Add(this.textBoxThisComputerName);
			this.groupBoxPrefs.Controls.Add(this.label1);
			this.groupBoxPrefs.Controls.Add(this.label5);
			this.groupBoxPrefs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxPrefs.Location = new System.Drawing.Point(0, 0);
			this.groupBoxPrefs.Name = "groupBoxPrefs";
			this.groupBoxPrefs.Size = new System.Drawing.Size(370, 212);
			this.groupBoxPrefs.TabIndex = 0;
			this.groupBoxPrefs.TabStop = false;
			this.groupBoxPrefs.Text = "Preferences";
			// 
			// textBoxEmail
			// 
			this.textBoxEmail.Location = new System.Drawing.Point(171, 119);
			this.textBoxEmail.Name = "textBoxEmail";
			this.textBoxEmail.Size = new System.Drawing.Size(124, 19);
			this.textBoxEmail.TabIndex = 8;
			this.textBoxEmail.Text = "";
			// 
			// buttonSavePrefs
			// 
			this.buttonSavePrefs.BackColor = System.Drawing.Color.White;
			this.buttonSavePrefs.Location = new System.Drawing.Point(118, 173);
			this.buttonSavePrefs.Name = "buttonSavePrefs";
			this.buttonSavePrefs.Size = new System.Drawing.Size(112, 23);
			this.buttonSavePrefs.TabIndex = 11;
			this.buttonSavePrefs.Text = "Save Preferences";
			this.buttonSavePrefs.Click += new System.EventHandler(this.buttonSavePrefs_Click);
			// 
			// checkBoxShowIEToolbar
			// 
			this.checkBoxShowIEToolbar.Location = new System.Drawing.Point(104, 146);
			this.checkBoxShowIEToolbar.Name = "checkBoxShowIEToolbar";
			this.checkBoxShowIEToolbar.Size = new System.Drawing.Size(160, 24);
			this.checkBoxShowIEToolbar.TabIndex = 10;
			this.checkBoxShowIEToolbar.Text = "Add an IE Toolbar Button";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(171, 48);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.PasswordChar = '*';
			this.textBoxPassword.Size = new System.Drawing.Size(124, 19);
			this.textBoxPassword.TabIndex = 6;
			this.textBoxPassword.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(115, 51);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Password:";
			// 
			// textBoxUsername
			// 
			this.textBoxUsername.Enabled = false;
			this.textBoxUsername.Location = new System.Drawing.Point(171, 24);
			this.textBoxUsername.Name = "textBoxUsername";
			this.textBoxUsername.Size = new System.Drawing.Size(124, 19);
			this.textBoxUsername.TabIndex = 4;
			this.textBoxUsername.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(115, 27);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "Username:";
			// 
			// textBoxRemoteComputerName
			// 
			this.textBoxRemoteComputerName.Location = new System.Drawing.Point(171, 95);
			this.textBoxRemoteComputerName.Name = "textBoxRemoteComputerName";
			this.textBoxRemoteComputerName.Size = new System.Drawing.Size(124, 19);
			this.textBoxRemoteComputerName.TabIndex = 2;
			this.textBoxRemoteComputerName.Text = "";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(46, 98);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(136, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Remote Computer Name:";
			// 
			// textBoxThisComputerName
			// 
			this.textBoxThisComputerName.Location = new System.Drawing.Point(171, 72);
			this.textBoxThisComputerName.Name = "textBoxThisComputerName";
			this.textBoxThisComputerName.Size = new System.Drawing.Size(124, 19);
			this.textBoxThisComputerName.TabIndex = 0;
			this.textBoxThisComputerName.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(63, 74);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "This Computer Name:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(94, 122);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 16);
			this.label5.TabIndex = 9;
			this.label5.Text = "Email Address:";
			// 
			// tabPageHelp
			// 
			this.tabPageHelp.Location = new System.Drawing.Point(4, 22);
			this.tabPageHelp.Name = "tabPageHelp";
			this.tabPageHelp.Size = new System.Drawing.Size(370, 212);
			this.tabPageHelp.TabIndex = 4;
			this.tabPageHelp.Text = "Help";
			// 
			// axWebBrowser1
			// 
			this.axWebBrowser1.Enabled = true;
			this.axWebBrowser1.Location = new System.Drawing.Point(10, 150);
			this.axWebBrowser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebBrowser1.OcxState")));
			this.axWebBrowser1.Size = new System.Drawing.Size(0, 0);
			this.axWebBrowser1.TabIndex = 7;
			this.axWebBrowser1.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.axWebBrowser1_DocumentComplete);
			// 
			// richTextBoxScrap
			// 
			this.richTextBoxScrap.Location = new System.Drawing.Point(8, 280);
			this.richTextBoxScrap.Name = "richTextBoxScrap";
			this.richTextBoxScrap.Size = new System.Drawing.Size(0, 0);
			this.richTextBoxScrap.TabIndex = 8;
			this.richTextBoxScrap.Text = "";
			this.richTextBoxScrap.WordWrap = false;
			// 
			// groupBoxTask
			// 
			this.groupBoxTask.Controls.Add(this.progressBarTask);
			this.groupBoxTask.Location = new System.Drawing.Point(8, 8);
			this.groupBoxTask.Name = "groupBoxTask";
			this.groupBoxTask.Size = new System.Drawing.Size(256, 80);
			this.groupBoxTask.TabIndex = 9;
			this.groupBoxTask.TabStop = false;
			this.groupBoxTask.Text = "Task";
			// 
			// progressBarTask
			// 
			this.progressBarTask.Location = new System.Drawing.Point(8, 32);
			this.progressBarTask.Maximum = 3;
			this.progressBarTask.Name = "progressBarTask";
			this.progressBarTask.Size = new System.Drawing.Size(240, 23);
			this.progressBarTask.Step = 1;
			this.progressBarTask.TabIndex = 0;
			// 
			// panelTask
			// 
			this.panelTask.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelTask.Controls.Add(this.groupBoxTask);
			this.panelTask.Location = new System.Drawing.Point(64, 76);
			this.panelTask.Name = "panelTask";
			this.panelTask.Size = new System.Drawing.Size(272, 96);
			this.panelTask.TabIndex = 11;
			this.panelTask.Visible = false;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "zip";
			this.openFileDialog1.Filter = "AccessFavorites Files (*.zip)|*.zip|All Files (*.*)|*.*";
			this.openFileDialog1.Title = "Select File to Import";
			this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
			//
			// Form1
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(378, 238);
			this.Controls.Add(this.richTextBoxScrap);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.panelTask);
			this.Controls.Add(this.axWebBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "AccessFavorites";
			this.tabControl1.ResumeLayout(false);
			this.tabPageMain.ResumeLayout(false);
			this.groupBoxMain.ResumeLayout(false);
			this.tabPageImport.ResumeLayout(false);
			this.groupBoxImport.ResumeLayout(false);
			this.tabPageExport.ResumeLayout(false);
			this.groupBoxExport.ResumeLayout(false);
			this.tabPageHistory.ResumeLayout(false);
			this.groupBoxHistory.ResumeLayout(false);
			this.tabPagePrefs.ResumeLayout(false);
			this.groupBoxPrefs.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.axWebBrowser1)).EndInit();
			this.groupBoxTask.ResumeLayout(false);
			this.panelTask.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The ActiveX browser control and the COM document interfaces need a single-threaded
		/// apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}

		/// <summary>
		/// Reloads every setting and recomputes the derived file names; SavePrefsLocal calls it
		/// again so that renamed machines change the file names used by later uploads and imports.
		/// </summary>
		private void GetAllRegistryValues()
		{
			username = GetRegistryValue("username");
			this_machine_name = GetRegistryValue("this_machine_name");
			remote_machine_name = GetRegistryValue("remote_machine_name");
			local_xml_file_name = username + "_" + this_machine_name + ".xml";
			local_xml_file_path = Directory.GetCurrentDirectory() + "\\" + local_xml_file_name;
			// Shortcuts are exported from, and imported into, this folder; when the special folder
			// resolves to an empty string, the profile's Favorites subfolder is used instead.
			this_machine_root_path = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
			if(this_machine_root_path == "")
			{
				this_machine_root_path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Favorites";
			}
			remote_xml_file_name = username + "_" + remote_machine_name + ".xml";
			x_password = GetRegistryValue("x_password");
			x_email = GetRegistryValue("x_email");
			install_folder = GetRegistryValue("install_folder");
			// fix bad install paths
			if(install_folder.Length > 0)
			{
				string lastchar = install_folder.Substring(install_folder.Length - 1,1);
				if(lastchar == @"\")
				{
					SetRegistryValue("install_folder",install_folder.Substring(0,install_folder.Length - 1));
					install_folder = install_folder.Substring(0,install_folder.Length - 1);
				}
			}
			toolbar_button_guid_registry_value = GetRegistryValue("toolbar_button_guid");

			textBoxThisComputerName.Text = this_machine_name;
			textBoxRemoteComputerName.Text = remote_machine_name;
			textBoxUsername.Text = username;
			textBoxPassword.Text = x_password;
			textBoxEmail.Text = x_email;
			// The checkbox mirrors whether a toolbar GUID is stored, not whether the Internet
			// Explorer key still exists.
			if(toolbar_button_guid_registry_value != "" & toolbar_button_guid_registry_value != null)
			{
				checkBoxShowIEToolbar.Checked = true;
			}
			else
			{
				checkBoxShowIEToolbar.Checked = false;
			}
			
		}

		/// <summary>
		/// Returns "" when the key or the value is missing, and also after showing the error
		/// message on failure, so callers always get a non-null string.
		/// </summary>
		private string GetRegistryValue(string reg_name)
		{
			string ret_value = "";
			try
			{
				RegistryKey software_key = Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites");
				if(software_key != null)
				{
					if(software_key.GetValue(reg_name) != null)
					{
						ret_value = software_key.GetValue(reg_name).ToString();
					}
					software_key.Close();
				}
			}
			catch
			{
				MessageBox.Show(this,"There was an error reading the \"" + reg_name + "\" registry value. If this problem persists, contact TelbeLia. ERROR CODE: 1","Error",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}

			return ret_value;
		}

		/// <summary>
		/// CreateSubKey opens the key for writing and creates it first if it is absent; a failure
		/// shows a message and is otherwise ignored.
		/// </summary>
		private void SetRegistryValue(string r_name, string r_value)
		{
			try
			{
				RegistryKey software_key = Registry.LocalMachine.CreateSubKey("Software\\AccessFavorites");
				if(software_key != null)
				{
					software_key.SetValue(r_name,r_value);
					software_key.Close();
				}
			}
			catch
			{
				MessageBox.Show(this,"There was an error setting the \"" + r_name + "\" registry value. If this problem persists, contact TelbeLia. ERROR CODE: 2","Error",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		private void buttonExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Tab index 5 is the Help tab; choosing it switches back to the Main Menu tab and opens
		/// the help page in the browser instead.
		/// </summary>
		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(tabControl1.SelectedIndex == 5)
			{
				tabControl1.SelectedIndex = 0;
				ShowHelp();
			}
		}

		/// <summary>
		/// Navigation is asynchronous: this returns at once, and the page is handled later in
		/// axWebBrowser1_DocumentComplete. The flags are 0 and the target, post data and headers
		/// are empty.
		/// </summary>
		private void OpenWebBrowser(string n_url)
		{
			object o = 0;
			object obj_url = "";
			axWebBrowser1.BringToFront();
			axWebBrowser1.Navigate(n_url,ref o,ref obj_url,ref obj_url,ref obj_url);
		}

		/// <summary>
		/// DocumentComplete skips its error-page text checks for this exact local URL.
		/// </summary>
		private void ShowHelp()
		{
			OpenWebBrowser(install_folder + @"\help\help_redirect.html");
		}

		private void buttonHelpMain_Click(object sender, System.EventArgs e)
		{		
			ShowHelp();
		}

		private void buttonHelpImport_Click(object sender, System.EventArgs e)
		{
			ShowHelp();
		}

		private void buttonHelpExport_Click(object sender, System.EventArgs e)
		{
			ShowHelp();
		}

		private void buttonSavePrefs_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				SavePrefs();
			}
		}

		/// <summary>
		/// When the email or password changed, the server is updated first and the local save waits
		/// for its success page. Otherwise the success page is opened directly. Either way
		/// SavePrefsLocal runs only from DocumentComplete when that page loads, so machine names
		/// and the toolbar choice are saved through that same path.
		/// </summary>
		private void SavePrefs()
		{
			try
			{
				if(x_email != textBoxEmail.Text | x_password != textBoxPassword.Text)
				{
					DBUpdate();
				}
				else
				{
					OpenWebBrowser("http://www.telbelia.example/AccessFavorites/program/update_prefs_success.html");
				}
			}
			catch
			{
				MessageBox.Show(this,"There was an error saving your preferences. ERROR CODE: 3","Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// Applies the toolbar choice before writing the four text fields, then reloads everything
		/// so the derived file names match the new machine names. The success box appears only when
		/// online, and it never prompts.
		/// </summary>
		private void SavePrefsLocal()
		{
			// shortcut
			if(checkBoxShowIEToolbar.Checked)
			{
				AddIEToolBarButton();
			}
			else
			{
				RemoveIEToolBarButton();
			}
			
			RegistryKey software_key = Registry.LocalMachine.CreateSubKey("Software\\AccessFavorites");
			software_key.SetValue("this_machine_name",textBoxThisComputerName.Text);
			software_key.SetValue("remote_machine_name",textBoxRemoteComputerName.Text);
			software_key.SetValue("x_email",textBoxEmail.Text);
			software_key.SetValue("x_password",textBoxPassword.Text);
			software_key.Close();
			GetAllRegistryValues();

			if(IsOnline(false))
			{
				MessageBox.Show(this,"Preferences Update Successful!","Update Successful",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Sends the stored old values with the new ones; the server answers by loading a success
		/// or a failure page, and DocumentComplete handles each one.
		/// </summary>
		private void DBUpdate()
		{
			string n_url = "http://www.telbelia.example/AccessFavorites/program/update_prefs.aspx?username=" + username;
			n_url = n_url + "&old_password=" + x_password;
			n_url = n_url + "&new_password=" + textBoxPassword.Text;
			n_url = n_url + "&old_email=" + x_email;
			n_url = n_url + "&new_email=" + textBoxEmail.Text;

			OpenWebBrowser(n_url);
		}

		/// <summary>
		/// Does nothing when a GUID is already stored, so saving again never registers a second
		/// button. The same braced GUID is stored locally and used as the Extensions subkey name,
		/// which lets RemoveIEToolBarButton delete the subkey from the stored value alone.
		/// </summary>
		private void AddIEToolBarButton()
		{
			RegistryKey software_key = Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites",true);
			string current_value = software_key.GetValue("toolbar_button_guid","").ToString();
			if(current_value == "")
			{
				try
				{
					Guid newguid = System.Guid.NewGuid();
					string button_key_path = "Software\\Microsoft\\Internet Explorer\\Extensions\\{" + newguid.ToString() + "}";
					
					if(software_key != null)
					{
						software_key.SetValue("toolbar_button_guid","{" + newguid.ToString() + "}");
					}

					// now add the button to IE
					RegistryKey button_key = Registry.LocalMachine.CreateSubKey(button_key_path);
					button_key.SetValue("Default Visible","Yes");
					button_key.SetValue("ButtonText","AccessFavorites");
					button_key.SetValue("HotIcon",install_folder + @"\remote_main.ico");
					button_key.SetValue("Icon",install_folder + @"\remote_main.ico");
					button_key.SetValue("CLSID","{1FBA04EE-3024-11D2-8F1F-0000F87ABD16}");
					button_key.SetValue("Exec",install_folder + @"\AccessFavorites.exe");
					button_key.Close();

					MessageBox.Show(this,"If the AccessFavorites Icon doesn't show up in Internet Explorer," + "\n" + "Open Internet Explorer, go to \"View\", \"Toolbars\", then \"Customize\"" + "\n" + " and add the AccessFavorites icon.","Notice",MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				catch
				{
					MessageBox.Show(this,"Couldn't add a button to the Internet Explorer toolbar. ERROR CODE: 4","Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				}
			}
			software_key.Close();
		}

		/// <summary>
		/// Clears the stored GUID before deleting the Extensions subkey it names; if the delete
		/// throws, the stored value is already empty and the message is shown.
		/// </summary>
		private void RemoveIEToolBarButton()
		{
			RegistryKey software_key = Registry.LocalMachine.OpenSubKey("Software\\AccessFavorites",true);
			if(software_key != null)
			{
				string current_value = software_key.GetValue("toolbar_button_guid","").ToString();
				if(current_value != "")
				{
					try
					{
						software_key.SetValue("toolbar_button_guid","");

						string button_key_path = "Software\\Microsoft\\Internet Explorer\\Extensions";
						RegistryKey button_key = Registry.LocalMachine.OpenSubKey(button_key_path,true);
						if(button_key != null)
						{
							button_key.DeleteSubKey(current_value);
						}
					}
					catch
					{
						MessageBox.Show(this,"Couldn't remove the IE toolbar button. ERROR CODE: 5","Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
				}
			}
		}

		/// <summary>
		/// Central handler for every page the hidden browser finishes loading. It runs the pending
		/// file import if one is waiting, then checks for browser error text. After that it
		/// dispatches on the URL to the preference, history, validation or upload reply.
		/// </summary>
		private void axWebBrowser1_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
		{			
			string inner_text = this.document.body.innerText.ToString();
			string i_t = inner_text;

			// Splitting at '?' leaves the path without its query, so the branches below match a
			// page whatever parameters were sent.
			string[] pathsplit = axWebBrowser1.LocationURL.ToString().Split(new char[] {'?'});
			// Runs for the page opened from the history reply. The page body wraps the escaped XML
			// in a textarea, so the wrapper tags are removed and &lt; and &gt; are turned back
			// into angle brackets to restore the XML text.
			if(getstuff)
			{
				getstuff = false;
				string hdata = this.document.body.innerHTML.ToString();
				if(hdata == "FILE NOT FOUND")
				{
					MessageBox.Show(this,"There is no file available for Import.","File Not Found",MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				else
				{
					hdata = hdata.Replace("<TEXTAREA>","");
					hdata = hdata.Replace("</TEXTAREA></FORM>","");
					hdata = hdata.Replace("&lt;","<");
					hdata = hdata.Replace("&gt;",">");
					
					richTextBoxScrap.Text = hdata;
					// The downloaded XML is saved over any earlier copy in the install folder, as
					// UTF-16 text, and then unpacked into the Favorites folder.
					string rxml_full_file_path = install_folder + @"\" + remote_xml_file_name;
					if(File.Exists(rxml_full_file_path))
					{
						File.Delete(rxml_full_file_path);
					}
					richTextBoxScrap.SaveFile(rxml_full_file_path,RichTextBoxStreamType.UnicodePlainText);
					
					if(ReadXMLandCreateFiles(rxml_full_file_path))
					{
						MessageBox.Show(this,"Import Successful!","Import Successful",MessageBoxButtons.OK,MessageBoxIcon.Information);
					}
				}

				// The task state is reset whether or not the import worked, so the progress panel
				// never stays on screen.
				htmldownload = false;
				panelTask.Visible = false;
				curr_function = "";				
				task_type = "";
			}
			
			// "The page cannot be displayed" is exactly 28 characters, so the first 28 characters
			// of the page text identify the browser's own error page; the task is reset and the
			// handler stops.
			if(inner_text.Length >= 28 & axWebBrowser1.LocationURL.ToString() != install_folder+@"\help\help_redirect.html")
			{
				inner_text = inner_text.Substring(0,28);
				if(inner_text == "The page cannot be displayed")
				{
					htmldownload = false;
					panelTask.Visible = false;
					curr_function = "";
					task_type = "";
					MessageBox.Show(this,"Cannot connect to the server." + "\n" + "Either the server is down, or your computer is not connected to the Internet. ERROR CODE: 13","No Connection",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					return;
				}
			}

			// Compares the first 24 characters to "The page cannot be found"; unlike the check
			// above, it does not return, so the URL dispatch below still runs.
			if(i_t.Length >= 26 & axWebBrowser1.LocationURL.ToString() != install_folder+@"\help\help_redirect.html")
			{
				i_t = i_t.Substring(0,24);
				if(i_t == "The page cannot be found")
				{
					MessageBox.Show(this,"There was an error accessing the Import file. Either the file was not found, or the server is not online." + "\n" + "ERROR CODE: 14","File not found",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				}
			}

			// These two pages answer the preference update. On success the local save is done; on
			// failure nothing local changes.
			if(axWebBrowser1.LocationURL.ToString() == "http://www.telbelia.example/AccessFavorites/program/update_prefs_success.html")
			{
				SavePrefsLocal();
				return;
			}
			else if(axWebBrowser1.LocationURL.ToString() == "http://www.telbelia.example/AccessFavorites/program/update_prefs_fail.html")
			{
				MessageBox.Show(this,"There was an error saving your preferences on the server." + "\n" + "Either your username or password is incorrect. ERROR CODE: 6","Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return;
			}

            // The history reply is "localdate|remotedate", for example "date1|Not Found". With
            // fewer than two parts the labels are left unchanged. During a Download, a found
            // remote file is fetched next and getstuff routes that page to the import branch
            // above. "Not Found" ends the task.
            if(pathsplit[0] == "http://www.telbelia.example/accessfavorites/program/user_history.aspx")
            {
				string t_history = this.body.innerText.ToString();
				string[] days = t_history.Split(new char[] {'|'});
				if(days.Length >= 2)
				{
					labelLocalLE.Text = days[0];
					labelRemoteLE.Text = days[1];

					if(days[1] != "Not Found" & htmldownload)
					{
						string dld_url = @"http://telbelia.example/AccessFavorites/program/user_xmls/write_uploaded_file.aspx?"; 
						dld_url = dld_url + "remote_filename=" + remote_xml_file_name;
						dld_url = dld_url + "&username=" + username;
						dld_url = dld_url + "&password=" + x_password;
						getstuff = true;
						OpenWebBrowser(dld_url);

					}
					else if(days[1] == "Not Found" & htmldownload)
					{
						htmldownload = false;
						panelTask.Visible = false;
						curr_function = "";
						task_type = "";
						MessageBox.Show(this,"There is no file available for Import.","File Not Found",MessageBoxButtons.OK,MessageBoxIcon.Information);
					}
				}
				history_url = "";
			}
			else if(pathsplit[0] == "http://www.telbelia.example/accessfavorites/program/validate_usability.aspx")
			{
				if(!valid_user)
				{
					string is_valid = this.body.innerText.ToString();

					if(is_valid == "NOT VALID")
					{
						MessageBox.Show(this,"Invalid Account. Go to www.telbelia.example to obtain a license. ERROR CODE: 7","Invalid Account",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
					else if(is_valid == "VALID PAID")
					{
						valid_user = true;
						RegistryKey rk = Registry.LocalMachine.CreateSubKey("Software\\AccessFavorites");
						rk.SetValue("vu","1121");
						rk.Close();
					}
					else if(is_valid == "VALID")
					{
						valid_user = true;
					}

					validate_url = "";

					if(valid_user)
					{
						// call correct function
						if(curr_function == "download")
						{
							Download();
							curr_function = "";
						}
						if(curr_function == "upload")
						{							
							Upload();
							curr_function = "";
						}
					}
					else
					{
						MessageBox.Show(this,"Invalid account. Go to www.telbelia.example to obtain a license. ERROR CODE: 8","Invalid Account",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
				}
			}
			else if(pathsplit[0] == "http://www.telbelia.example/accessfavorites/program/user_xmls/upload_save.aspx")
			{
				string saved_success = this.body.innerText.ToString();
				if(saved_success == "ERROR SAVING")
				{
					MessageBox.Show(this,"Your file upload was not successful. ERROR CODE: 9","ERROR",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				}

				panelTask.Visible = false;

				if(task_type == "sync")
				{
					Download();
				}
			}
		}

		private void buttonPreferences_Click(object sender, System.EventArgs e)
		{
			tabControl1.SelectedIndex = 4;
		}

		private void buttonGetHistory_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				string h_url = @"http://www.telbelia.example/accessfavorites/program/user_history.aspx?local_filename=" + local_xml_file_name;
				h_url = h_url + "&remote_filename=" + remote_xml_file_name;
				h_url = h_url + "&local_machine_name=" + this_machine_name;
				h_url = h_url + "&remote_machine_name=" + remote_machine_name;
				h_url = h_url + "&username=" + username;
				h_url = h_url + "&password=" + x_password;
				history_url = h_url;
				OpenWebBrowser(h_url);
			}
		}
		
		private void buttonExportExport_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				task_type = "upload";
				Upload();
			}
		}

		/// <summary>
		/// Casts the browser's current document to the MSHTML document type so the handler can read
		/// its body text and HTML.
		/// </summary>
		private mshtml.HTMLDocument document
		{
			get { return (mshtml.HTMLDocument)axWebBrowser1.Document; }            
		}

		private mshtml.HTMLBody body
		{
			get { return (mshtml.HTMLBody)this.document.body; }            
		}

		/// <summary>
		/// Uses the same loopback test as IsOnline but never prompts, and swallows every exception,
		/// so a DNS failure cannot stop the form from opening.
		/// </summary>
		private void StartUserValidation()
		{						
			try
			{
				IPHostEntry iphe = Dns.GetHostByName(Dns.GetHostName());
				IPAddress ip = new System.Net.IPAddress(iphe.AddressList[0].Address);			
				string t_ip = ip.ToString();

				if(t_ip != "127.0.0.1" & t_ip != "")
				{
					if(!valid_user)
					{
						ValidateUserBrowser();
					}
				}
				else
				{
					MessageBox.Show(this,"It appears you are not connected to the Internet." + "\n" + "It is highly recommended that you connect to the" + "\n" + "Internet before starting AccessFavorites.","No Internet Connection",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
			catch{}
		}

		/// <summary>
		/// Only starts the navigation; the "validate_usability" branch of DocumentComplete handles
		/// the reply and resumes curr_function.
		/// </summary>
		private void ValidateUserBrowser()
		{
			string v_url = "http://www.telbelia.example/accessfavorites/program/validate_usability.aspx?";
			v_url = v_url + "username=" + username;
			v_url = v_url + "&password=" + x_password;

			OpenWebBrowser(v_url);
			validate_url = v_url;
		}

		/// <summary>
		/// curr_function is set before the license check, so a validation reply that arrives later
		/// can call Upload again. After that the local XML is built, written and posted in order.
		/// </summary>
		private void Upload()
		{
			curr_function = "upload";
			if(!valid_user)
			{
				run_upload = true;
				ValidateUserBrowser();
				return;
			}
			
			if(valid_user)
			{				
				try
				{					
					panelTask.BringToFront();
					panelTask.Visible = true;
					// Maximum is 3 with Step 1, so the three labeled steps fill the bar; the
					// fourth PerformStep leaves it at its maximum.
					progressBarTask.Value = 0;

					groupBoxTask.Text = "Export Status: Step 1 of 3 - Creating AccessFavorites File";
					progressBarTask.PerformStep();
					this.Refresh();
					BuildXMLFile();
					
					groupBoxTask.Text = "Export Status: Step 2 of 3 - Saving AccessFavorites File";
					progressBarTask.PerformStep();
					this.Refresh();
					// The old file is deleted first, so the StreamWriter opened in append mode
					// ends up writing a fresh UTF-16 file.
					File.Delete(local_xml_file_path);
					StreamWriter tw = new StreamWriter(local_xml_file_path,true,System.Text.Encoding.Unicode);
					tw.Write(richTextBoxScrap.Text);
					tw.Close();

					groupBoxTask.Text = "Export Status: Step 3 of 3 - Exporting...";
					progressBarTask.PerformStep();
					this.Refresh();
					
					progressBarTask.PerformStep();
					groupBoxTask.Text = "3/3 - Uploading AccessFavorites File...";
					this.Refresh();
					HTMLUpload();
					
				}
				catch
				{
					panelTask.Visible = false;
					task_type = "";
					MessageBox.Show(this,"There was an error exporting your file. ERROR CODE: 10","Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				}
			}
		}

		/// <summary>
		/// Writes a local page with a form whose textarea holds the exported XML; its onload script
		/// posts the form to the upload endpoint, with the file name in the query. The upload_save
		/// branch of DocumentComplete then handles the server's reply.
		/// </summary>
		private void HTMLUpload()
		{
			// write html page to load xml file into the form

			string up_text = "<html><script language=\"Javascript\">\n";
			up_text = up_text + "function submitit()" + "\n";
			up_text = up_text + "{document.forms[0].action = \"http://www.telbelia.example/accessfavorites/program/user_xmls/upload_save.aspx?filename=";
			up_text = up_text + local_xml_file_name + "\";\n";
			up_text = up_text + "document.forms[0].submit();\n}</script>\n";
			
			up_text = up_text + "<body onload=\"submitit();\">\n";
			up_text = up_text + "<form name=\"theform\" method=\"POST\">\n";
			up_text = up_text + "<textarea name=\"thetext\">\n";

			// The file is read as UTF-16 to match how Upload wrote it; the page itself is written
			// with StreamWriter's default encoding.
			StreamReader sr = new StreamReader(local_xml_file_path,System.Text.Encoding.Unicode);
			up_text = up_text  + sr.ReadToEnd();
			sr.Close();

			up_text = up_text + @"</textarea></form></body></html>";

			StreamWriter upload_html = new StreamWriter(install_folder + @"\upload.html");
			upload_html.Write(up_text);
			upload_html.Close();

			OpenWebBrowser(install_folder + @"\upload.html");
		}

		/// <summary>
		/// Mirrors Upload's handling of curr_function. It sends the same history request as the
		/// History button, but htmldownload makes the reply go on to fetch the remote file.
		/// </summary>
		private void Download()
		{
			curr_function = "download";
			if(!valid_user)
			{
				ValidateUserBrowser();
				return;
			}
			if(valid_user)
			{				
				panelTask.BringToFront();
				panelTask.Visible = true;
				progressBarTask.Value = 0;
				groupBoxTask.Text = "Import Status: Step 1 of 2 - Importing AccessFavorites File";
				progressBarTask.PerformStep();
				this.Refresh();
				htmldownload = true;
				string h_url = @"http://www.telbelia.example/accessfavorites/program/user_history.aspx?local_filename=" + local_xml_file_name;
				h_url = h_url + "&remote_filename=" + remote_xml_file_name;
				h_url = h_url + "&local_machine_name=" + this_machine_name;
				h_url = h_url + "&remote_machine_name=" + remote_machine_name;
				h_url = h_url + "&username=" + username;
				h_url = h_url + "&password=" + x_password;
				history_url = h_url;
				OpenWebBrowser(h_url);
			}
		}

		/// <summary>
		/// Rebuilds the remote machine's tree under Favorites\remote_machine_name. It returns false
		/// when the remote name is blank or the XML cannot be read. It returns true otherwise, even
		/// when some items failed; those are counted and reported.
		/// </summary>
		private bool ReadXMLandCreateFiles(string file_path)
		{
			int copied_error_count = 0;

			if(remote_machine_name.Trim() == "")
			{
				MessageBox.Show(this,"Enter the Remote Computer Name on the Preferences tab before you Import.","Import",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return false;
			}

			XmlTextReader xmlr = null;
			try
			{
				string copy_to_path = "";

				// The target folder is deleted and recreated on every import, so its contents
				// match only the latest file.
				if(Directory.Exists(this_machine_root_path + @"\" + remote_machine_name))
				{
					Directory.Delete(this_machine_root_path + @"\" + remote_machine_name,true);
				}
				Directory.CreateDirectory(this_machine_root_path + @"\" + remote_machine_name);

				xmlr = new XmlTextReader(file_path);
				// With no resolver set, the reader never loads external resources that the XML
				// refers to.
				xmlr.XmlResolver = null;
				
				while(xmlr.Read())
				{
					// Attributes are read on every node, but only element nodes with isdir "True"
					// or "False" are used. A parent entry's start tag comes before its children,
					// so each folder is created before the shortcuts inside it.
					string isdir = xmlr.GetAttribute("isdir");
					string name = xmlr.GetAttribute("name");
					string value = xmlr.GetAttribute("value");
		
					string file_ext = xmlr.GetAttribute("ext");
					string relative_path = xmlr.GetAttribute("relative_path");
					
					if(xmlr.NodeType == XmlNodeType.Element)
					{
						if(isdir == "True" | isdir == "False")
						{
							if(isdir == "True")
							{
								// relative_path holds the parent's path, so the entry's own name
								// is appended; relative_path "News" with name "Daily.url" gives
								// Favorites\home\News\Daily.url.
								if(relative_path == "")
								{
									relative_path = name;
								}
								else
								{
									relative_path = relative_path + "\\" + name;
								}

								copy_to_path = this_machine_root_path + @"\" + remote_machine_name + @"\" + relative_path;
								
								
								// Rejects any entry whose resolved path falls outside the target
								// folder, for example a name containing "..\", and counts it as
								// not copied.
								if(!IsUnderFolder(this_machine_root_path + @"\" + remote_machine_name, copy_to_path))
								{
									copied_error_count++;
								}
								else if(!Directory.Exists(copy_to_path))
								{
									try
									{
										Directory.CreateDirectory(copy_to_path);
									}
									catch
									{
										copied_error_count++;
									}
								}
							}
							else if(isdir == "False" & file_ext.ToLower() == ".url")
							{
								if(relative_path == "")
								{
									relative_path = name;
								}
								else
								{
									relative_path = relative_path + "\\" + name;
								}
								copy_to_path = this_machine_root_path + @"\" + remote_machine_name + @"\" + relative_path;
								if(!IsUnderFolder(this_machine_root_path + @"\" + remote_machine_name, copy_to_path))
								{
									copied_error_count++;
								}
								else if(!File.Exists(copy_to_path))
								{
									try
									{
										richTextBoxScrap.Text = "";
										richTextBoxScrap.Text = value;
										richTextBoxScrap.SaveFile(copy_to_path,RichTextBoxStreamType.PlainText);
									}
									catch
									{
										copied_error_count++;
									}
								}
							}
						}
					}
				}
				xmlr.Close();
			}
			catch(Exception exml)
			{
				if(xmlr != null)
				{
					xmlr.Close();
				}
				MessageBox.Show(this,"There was an error reading the AccessFavorites File. ERROR CODE: 11 " + exml.ToString(),"Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				return false;
			}

			// remove the HOME folder if it isn't needed
			if(copied_error_count < 1)
			{
				string del_empty_folder = this_machine_root_path + @"\" + remote_machine_name + @"\" + this_machine_name;
				if(this_machine_name.Trim() != "" & Directory.Exists(del_empty_folder))
				{
					Directory.Delete(del_empty_folder,true);
				}
			}
			else
			{
				MessageBox.Show(this,@"There were " + copied_error_count.ToString() +  " file(s) and/or folder(s) that were not copied. ERROR CODE: 12",@"",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
			return true;
		}

		/// <summary>
		/// Both paths are made absolute, and the folder gets exactly one trailing separator, so
		/// "C:\Fav\home2\x" is not treated as inside "C:\Fav\home". The comparison ignores case,
		/// and any path that cannot be resolved returns false.
		/// </summary>
		private bool IsUnderFolder(string folder, string path)
		{
			try
			{
				string full_folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full_path = Path.GetFullPath(path);
				return full_path.StartsWith(full_folder, StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Wraps the recursive listing of the Favorites root, starting at level 1, in a single
		/// dirlist root element.
		/// </summary>
		private void BuildXMLFile()
		{
			richTextBoxScrap.Text = "<?xml version=\"1.0\"?>\n";
			richTextBoxScrap.Text = richTextBoxScrap.Text + "<dirlist>\n";
			richTextBoxScrap.Text = richTextBoxScrap.Text + ProcessDirectory(this_machine_root_path,1);
			richTextBoxScrap.Text = richTextBoxScrap.Text + "</dirlist>" + "\n";
		}

		/// <summary>
		/// Returns the XML for one folder, with subfolder entries nesting their children's entries
		/// to mirror the tree. Only .url files are listed. A subfolder whose name equals the remote
		/// machine name, in any case, is skipped, so a previous import is not exported again.
		/// Ampersands in names and in file text are escaped.
		/// </summary>
		public string ProcessDirectory(string strDirectory, int dir_level)
		{
			string dir_text = "";
			string relative_path = "";
			if(dir_level > 1)
			{
				// At level 1 the folder is the Favorites root itself, so its entries keep an empty
				// relative_path.
				relative_path = GetRelativePath(dir_level,strDirectory);
			}

			DirectoryInfo dirinfo = new DirectoryInfo(strDirectory);
			foreach(System.IO.FileSystemInfo fsinfo in dirinfo.GetFileSystemInfos())
			{
				bool is_directory = false;
				
				// check if directory
				if((fsinfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					// its a directory
					is_directory = true;
				}

				if(is_directory & fsinfo.Name.ToLower() != remote_machine_name.ToLower())
				{
					dir_text = dir_text + "\n" + @"<entry isdir=""True"" dir_level=""" + dir_level.ToString() + @""" name=""" + fsinfo.Name.Replace("&","&amp;") + @"""";
					dir_text = dir_text + @" path=""" + strDirectory + @"""";
					dir_text = dir_text + @" relative_path=""" + relative_path + @""">" + "\n";
					dir_text = dir_text + this.ProcessDirectory(strDirectory + @"\" + fsinfo.Name,dir_level+1);
					dir_text = dir_text + @"</entry>" + "\n";
				}
				else if(!is_directory)
				{
					// its a file

					if(fsinfo.Extension.ToLower() == ".url")
					{
						dir_text = dir_text + "\n" + @"<entry isdir=""False"" ";
						dir_text = dir_text + @"dir_level=""" + dir_level.ToString() + @""" ";
						dir_text = dir_text + @"name=""" + fsinfo.Name.Replace("&","&amp;") + @""" ";
						dir_text = dir_text + @"value=""" + ReturnFileText(strDirectory + @"\" + fsinfo.Name) + @"""";
						dir_text = dir_text + @" ext=""" + fsinfo.Extension + @"""";
						dir_text = dir_text + @" path=""" + strDirectory + @"""";
						dir_text = dir_text + @" relative_path=""" + relative_path + @""">" + "\n";
						dir_text = dir_text + "</entry>" + "\n";
					}
				}
			}
			return dir_text;
		}

		/// <summary>
		/// Walks up level - 1 folder names from curr_dir. For level 3 and "...\Favorites\A\B", the
		/// first pass gives "B\", the second "A\B\", and the trailing separator is then cut off to
		/// leave "A\B".
		/// </summary>
		public string GetRelativePath(int level, string curr_dir)
		{
			// gets the relative directory path to the home directory
			string relative_path = "";
			string lastpath = curr_dir;
			for(int i = 1; i < level; i++)
			{
				DirectoryInfo di = new DirectoryInfo(lastpath);
				relative_path = di.Name + "\\" + relative_path;
				lastpath = di.Parent.FullName;
			}
			
			if(relative_path.Length > 0)
			{
				relative_path = relative_path.Substring(0,relative_path.Length - 1);
			}

			return relative_path;
		}

		/// <summary>
		/// Loads the shortcut file as plain text in a throwaway RichTextBox, escapes ampersands for
		/// use in an XML attribute, and disposes the control before returning.
		/// </summary>
		public string ReturnFileText(string thepath)
		{
			RichTextBox tbox = new RichTextBox();
			tbox.Visible = false;
			tbox.Text = "";
			tbox.LoadFile(thepath,RichTextBoxStreamType.PlainText);
			tbox.Text = tbox.Text.Replace("&","&amp;");
			string file_text = tbox.Text;
			tbox.Dispose();
			return file_text;
		}



		
		/// <summary>
		/// Starts an import on its own; task_type "download" means nothing else follows once the
		/// file is unpacked.
		/// </summary>
		private void buttonImport_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				task_type = "download";
				Download();
			}
		}

		/// <summary>
		/// Starts an export on its own; task_type "upload" means the upload reply only hides the
		/// panel.
		/// </summary>
		private void buttonExport_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				task_type = "upload";
				Upload();
			}
		}

		/// <summary>
		/// Imports a chosen file directly from disk, with no server or license step involved.
		/// </summary>
		private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// import a saved favorites file
			if(ReadXMLandCreateFiles(openFileDialog1.FileName))
			{
				MessageBox.Show(this,"Import Successful!","Success",MessageBoxButtons.OK,MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Suggests the remote file name in the dialog; the designer creates this button hidden.
		/// </summary>
		private void buttonImpLocal_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.FileName = remote_xml_file_name;
			openFileDialog1.ShowDialog();
		}

		/// <summary>
		/// Switches to the History tab at index 3; because htmldownload stays false, the reply only
		/// fills the two labels.
		/// </summary>
		private void buttonHistory_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				tabControl1.SelectedIndex = 3;
				string h_url = @"http://www.telbelia.example/accessfavorites/program/user_history.aspx?local_filename=" + local_xml_file_name;
				h_url = h_url + "&remote_filename=" + remote_xml_file_name;
				h_url = h_url + "&local_machine_name=" + this_machine_name;
				h_url = h_url + "&remote_machine_name=" + remote_machine_name;
				h_url = h_url + "&username=" + username;
				h_url = h_url + "&password=" + x_password;
				history_url = h_url;
				OpenWebBrowser(h_url);
			}
		}

		/// <summary>
		/// A sync is an upload followed by a download; the upload_save branch of DocumentComplete
		/// starts the download when task_type is "sync".
		/// </summary>
		private void buttonSync_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				task_type = "sync";
				Upload();
			}
		}

		/// <summary>
		/// Same task as the Main Menu's Import Only button, started from the Import tab.
		/// </summary>
		private void buttonImportImport_Click(object sender, System.EventArgs e)
		{
			if(IsOnline(true))
			{
				task_type = "download";
				Download();
			}
		}
	}
}
