/*
 * Loads a file named on the command line, picked from the Open menu or dropped on the window,
 * walks its bytes as nested tag-length-value items, and draws one channel of one frame with
 * rulers. MFERanz reads the whole file into bf, resets shared state and calls TLVanz. TLVanz
 * decodes values with GetData16/GetData32 under the endian flag and files settings and samples in
 * a linked list of Waveview records, which GetDefInf finds or creates per channel and frame.
 * Channel 0 of each frame holds frame-wide defaults that are copied into channels 1..n. After
 * parsing, the combo boxes and WaveInit choose what the paint handlers draw, and the CSV menu
 * hands the same list to a CSV dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

/// <summary>
/// sampling has no explicit value, so it is 11; tags 12, 14, 19, 30, 0x3f, 0x41 and 0x67 are
/// matched by number in TLVanz.
/// </summary>
public enum MFERtag
{   bend = 0, byteOrder = 1, block = 4, channel = 5, sequence = 6, waveform = 8, lead = 9, dataType = 10, sampling, bcrc = 17, nil = 18 } ;

namespace MFER
{
	public class MFERForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemFile;
		private System.Windows.Forms.MenuItem menuItemOpen;
		private System.Windows.Forms.MenuItem menuItemBar1;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.Panel Wave;
		private System.Windows.Forms.MenuItem menuItemHelp;
		private System.Windows.Forms.ProgressBar pBar;
		private System.Windows.Forms.OpenFileDialog openFile;
		private System.Windows.Forms.ComboBox frameBox;
		private System.Windows.Forms.ComboBox waveBox;
		private System.Windows.Forms.Label labelFrame;
		private System.Windows.Forms.Label labelChannel;
		private System.Windows.Forms.StatusBarPanel statusBarChannel;
		private System.Windows.Forms.StatusBarPanel statusBarEvent;
		private System.Windows.Forms.Panel vScl;
		private System.Windows.Forms.Panel hScl;
		private System.Windows.Forms.TrackBar tBar;
		private System.Windows.Forms.RadioButton rB1;
		private System.Windows.Forms.RadioButton rB2;
		private System.Windows.Forms.RadioButton rB3;
		private System.Windows.Forms.RadioButton rB4;
		private System.Windows.Forms.RadioButton rB5;
		private System.Windows.Forms.MenuItem vmItem;
		private System.Windows.Forms.MenuItem menuCSV;
		private System.Windows.Forms.CheckBox fullLen;

		/// <summary>
		/// Thickness in pixels of both ruler panels; also the Wave panel's right margin and the end
		/// point of ruler ticks.
		/// </summary>
		private const int scl = 20;
		/// <summary>
		/// Top offset of the Wave panel and the width of the first four zoom radio buttons in
		/// ReDrawForm.
		/// </summary>
		private const int gap = 50;
		private int eventNumber;
		private int eventCounter;
		/// <summary>
		/// false reads multi-byte values most significant byte first, true least significant first;
		/// reset to false for each file and changed by tag 1.
		/// </summary>
		private bool endian;
		private static string argFile;
		/// <summary>
		/// While parsing, the index of the frame being filled; afterwards, the number of top-level
		/// data blocks read. Paint handlers draw only when it is above zero.
		/// </summary>
		private int frm;
		/// <summary>
		/// Last id given to a new Waveview by GetDefInf; it is not reset when a new file loads, so
		/// ids keep rising.
		/// </summary>
		private int pID;
		private int mFlag = 0;

		/// <summary>
		/// Record currently shown; set by WaveInit and read by the CSV menu.
		/// </summary>
		private Waveview cForm;
		/// <summary>
		/// Head of the singly linked list of all Waveview records, chained through wLink in
		/// creation order.
		/// </summary>
		public Waveview wQueue;

		private int dispCHN; 			// チャンネル
		private int dispFRM; 			// フレーム

		public byte[] bf;
		public double vSence;			// 縦の感度
		/// <summary>
		/// Divisor passed to Waveform, set to 1, 2, 4, 8 or 16 by the radio buttons; 2 matches rB2
		/// being checked at start.
		/// </summary>
		public int dvy;			// 縦：縮小表示値
		public double hInt;			// 横の感度

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MFERForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			pBar.Visible = false;
			Wave.AutoScrollMinSize = new Size(0, 0);
			eventNumber = 10;

			 // 引数で指定されたファイルを開く 
			wQueue = null;
			pID = 0;
			tBar.Maximum = 100;
			// The track bar's midpoint puts the waveform baseline at the panel's vertical centre
			// (see Wave_paint).
			tBar.Value = (tBar.Maximum / 2);
			dvy = 2;
			// Main sets argFile before the form is built, so it is empty rather than null when no
			// argument was given.
			if(argFile.Length != 0){
				MFERanz(argFile);
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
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

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MFERForm));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItemFile = new System.Windows.Forms.MenuItem();
			this.menuItemOpen = new System.Windows.Forms.MenuItem();
			this.menuCSV = new System.Windows.Forms.MenuItem();
			this.menuItemBar1 = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemHelp = new System.Windows.Forms.MenuItem();
			this.vmItem = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarChannel = new System.Windows.Forms.StatusBarPanel();
			this.statusBarEvent = new System.Windows.Forms.StatusBarPanel();
			this.Wave = new System.Windows.Forms.Panel();
			this.pBar = new System.Windows.Forms.ProgressBar();
			this.openFile = new System.Windows.Forms.OpenFileDialog();
			this.frameBox = new System.Windows.Forms.ComboBox();
			this.waveBox = new System.Windows.Forms.ComboBox();
			this.labelFrame = new System.Windows.Forms.Label();
			this.labelChannel = new System.Windows.Forms.Label();
			this.vScl = new System.Windows.Forms.Panel();
			this.hScl = new System.Windows.Forms.Panel();
			this.tBar = new System.Windows.Forms.TrackBar();
			this.rB1 = new System.Windows.Forms.RadioButton();
			this.rB2 = new System.Windows.Forms.RadioButton();
			this.rB3 = new System.Windows.Forms.RadioButton();
			this.rB4 = new System.Windows.Forms.RadioButton();
			this.rB5 = new System.Windows.Forms.RadioButton();
			this.fullLen = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.statusBarChannel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarEvent)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.tBar)).BeginInit();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItemFile,
																					 this.menuItemHelp});
			// 
			// menuItemFile
			// 
			this.menuItemFile.Index = 0;
			this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemOpen,
																						 this.menuCSV,
																						 this.menuItemBar1,
																						 this.menuItemExit});
			this.menuItemFile.Text = "&File";			 
			// 
			// menuItemOpen
			// 
			this.menuItemOpen.Index = 0;
			this.menuItemOpen.Text = "&Open";
			this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
			// 
			// menuCSV
			//
			this.menuCSV.Enabled = false;
			this.menuCSV.Index = 1;
			this.menuCSV.Text = "CSVファイルで保存";
			this.menuCSV.Click += new System.EventHandler(this.menuCSV_Click);
			// 
			// menuItemBar1
			// 
			this.menuItemBar1.Index = 2;
			this.menuItemBar1.Text = "-";
			// 
			// menuItemExit
			// 
			this.menuItemExit.Index = 3;
			this.menuItemExit.Text = "E&xit";
			this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
			// 
			// menuItemHelp
			// 
			this.menuItemHelp.Index = 1;
			this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.vmItem});
			this.menuItemHelp.Text = "&Help";			 
			// 
			// vmItem
			// 
			this.vmItem.Index = 0;
			this.vmItem.Text = "Vesion information";
			this.vmItem.Click += new System.EventHandler(this.vmItem_Click);
			// 
			// statusBar
			//
			this.statusBar.Location = new System.Drawing.Point(0, 352);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarChannel,
																						 this.statusBarEvent});
			this.statusBar.Size = new System.Drawing.Size(744, 22);
			this.statusBar.TabIndex = 0;
			// 
			// Wave
			//
			this.Wave.AllowDrop = true;
			this.Wave.AutoScroll = true;
			this.Wave.AutoScrollMinSize = new System.Drawing.Size(1000, 0);
			this.Wave.BackColor = System.Drawing.SystemColors.WindowText;
			this.Wave.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Wave.Location = new System.Drawing.Point(80, 56);
			this.Wave.Name = "Wave";
			this.Wave.Size = new System.Drawing.Size(520, 288);
			this.Wave.TabIndex = 2;
			this.Wave.DragEnter += new System.Windows.Forms.DragEventHandler(this.MFERFormat_DragEnter);
			this.Wave.Paint += new System.Windows.Forms.PaintEventHandler(this.Wave_paint);
			this.Wave.DragDrop += new System.Windows.Forms.DragEventHandler(this.MFERFormat_DragDrop);
			// 
			// pBar
			// 
			this.pBar.Location = new System.Drawing.Point(304, 352);
			this.pBar.Name = "pBar";
			this.pBar.Size = new System.Drawing.Size(272, 18);
			this.pBar.TabIndex = 4;
			// 
			// openFile
			// 
			this.openFile.Filter = "MFER(*.mwf)|*.mwf";	
			// 
			// frameBox
			// 
			this.frameBox.Enabled = false;
			this.frameBox.Items.AddRange(new object[] {
														  "test"});
			this.frameBox.Location = new System.Drawing.Point(80, 16);
			this.frameBox.Name = "frameBox";
			this.frameBox.Size = new System.Drawing.Size(88, 20);
			this.frameBox.TabIndex = 5;
			this.frameBox.SelectedIndexChanged += new System.EventHandler(this.FRMchanged);
			// 
			// waveBox
			// 
			this.waveBox.Enabled = false;
			this.waveBox.Location = new System.Drawing.Point(264, 16);
			this.waveBox.Name = "waveBox";
			this.waveBox.Size = new System.Drawing.Size(88, 20);
			this.waveBox.TabIndex = 6;
			this.waveBox.Text = "Select CH";
			this.waveBox.SelectedIndexChanged += new System.EventHandler(this.CHNchanged);
			// 
			// labelFrame
			// 
			this.labelFrame.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelFrame.Location = new System.Drawing.Point(24, 16);
			this.labelFrame.Name = "labelFrame";
			this.labelFrame.Size = new System.Drawing.Size(56, 24);
			this.labelFrame.TabIndex = 7;
			this.labelFrame.Text = "Frame";
			// 
			// labelChannel
			// 
			this.labelChannel.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelChannel.Location = new System.Drawing.Point(192, 16);
			this.labelChannel.Name = "labelChannel";
			this.labelChannel.Size = new System.Drawing.Size(72, 24);
			this.labelChannel.TabIndex = 8;
			this.labelChannel.Text = "Channel";
			// 
			// vScl
			// 
			this.vScl.BackColor = System.Drawing.SystemColors.Control;
			this.vScl.Location = new System.Drawing.Point(56, 56);
			this.vScl.Name = "vScl";
			this.vScl.Size = new System.Drawing.Size(16, 264);
			this.vScl.TabIndex = 10;
			this.vScl.Paint += new System.Windows.Forms.PaintEventHandler(this.vSclPaint);
			// 
			// hScl
			// 
			this.hScl.BackColor = System.Drawing.SystemColors.Control;
			this.hScl.Location = new System.Drawing.Point(64, 40);
			this.hScl.Name = "hScl";
			this.hScl.Size = new System.Drawing.Size(528, 16);
			this.hScl.TabIndex = 11;
			this.hScl.Paint += new System.Windows.Forms.PaintEventHandler(this.hSclPaint);
			// 
			// tBar
			// 
			this.tBar.Location = new System.Drawing.Point(16, 48);
			this.tBar.Maximum = 100;
			this.tBar.Name = "tBar";
			this.tBar.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.tBar.Size = new System.Drawing.Size(45, 288);
			this.tBar.TabIndex = 12;
			this.tBar.Value = 50;
			this.tBar.Scroll += new System.EventHandler(this.tBarMoved);
			// 
			// rB1
			// 
			this.rB1.Location = new System.Drawing.Point(368, 16);
			this.rB1.Name = "rB1";
			this.rB1.Size = new System.Drawing.Size(40, 24);
			this.rB1.TabIndex = 13;
			this.rB1.TabStop = true;
			this.rB1.Text = "x1";
			this.rB1.Click += new System.EventHandler(this.rB1Clicked);
			// 
			// rB2
			// 
			this.rB2.Checked = true;
			this.rB2.Location = new System.Drawing.Point(416, 16);
			this.rB2.Name = "rB2";
			this.rB2.Size = new System.Drawing.Size(48, 24);
			this.rB2.TabIndex = 14;
			this.rB2.TabStop = true;
			this.rB2.Text = "x1/2";
			this.rB2.Click += new System.EventHandler(this.rB2Clicked);
			// 
			// rB3
			// 
			this.rB3.Location = new System.Drawing.Point(464, 16);
			this.rB3.Name = "rB3";
			this.rB3.Size = new System.Drawing.Size(48, 24);
			this.rB3.TabIndex = 15;
			this.rB3.TabStop = true;
			this.rB3.Text = "x1/4";
			this.rB3.Click += new System.EventHandler(this.rB3Clicked);
			// 
			// rB4
			// 
			this.rB4.Location = new System.Drawing.Point(512, 16);
			this.rB4.Name = "rB4";
			this.rB4.Size = new System.Drawing.Size(48, 24);
			this.rB4.TabIndex = 16;
			this.rB4.TabStop = true;
			this.rB4.Text = "x1/8";
			this.rB4.Click += new System.EventHandler(this.rB4Clicked);
			// 
			// rB5
			// 
			this.rB5.Location = new System.Drawing.Point(560, 16);
			this.rB5.Name = "rB5";
			this.rB5.Size = new System.Drawing.Size(56, 24);
			this.rB5.TabIndex = 17;
			this.rB5.TabStop = true;
			this.rB5.Text = "x1/16";
			this.rB5.Click += new System.EventHandler(this.rB5Clicked);
			// 
			// fullLen
			// 
			this.fullLen.Location = new System.Drawing.Point(624, 16);
			this.fullLen.Name = "fullLen";
			this.fullLen.Size = new System.Drawing.Size(56, 24);
			this.fullLen.TabIndex = 18;
			this.fullLen.Text = "Full";
			// 
			// MFERForm
			//
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(744, 374);
			this.Controls.Add(this.fullLen);
			this.Controls.Add(this.rB5);
			this.Controls.Add(this.rB4);
			this.Controls.Add(this.rB3);
			this.Controls.Add(this.rB2);
			this.Controls.Add(this.rB1);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.hScl);
			this.Controls.Add(this.vScl);
			this.Controls.Add(this.labelChannel);
			this.Controls.Add(this.labelFrame);
			this.Controls.Add(this.waveBox);
			this.Controls.Add(this.frameBox);
			this.Controls.Add(this.pBar);
			this.Controls.Add(this.Wave);
			this.Controls.Add(this.tBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu;
			this.Name = "MFERForm";
			this.Text = "MFER Format";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.MFERFormat_DragDrop);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MFERpaint);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.MFERFormat_DragEnter);
			((System.ComponentModel.ISupportInitialize)(this.statusBarChannel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarEvent)).EndInit();
			((System.ComponentModel.ISupportInitialize) (this.tBar)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// MFERForm アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			if(args.Length !=0){
				argFile = args[0];
			}
			else argFile = "";
			Application.Run(new MFERForm());
		}

		protected override void OnResize(EventArgs e)
		{
			ReDrawForm();
			base.OnResize(e);
		}

		private void MFERpaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			ReDrawForm();
		}

		private void ReDrawForm()
		{
			// Everything is laid out from ClientSize: the Wave panel sits right of the track bar
			// and gap pixels down, leaves scl pixels at the right and room for the status bar, and
			// the rulers sit scl pixels above and to its left.
			Wave.Location = new Point(tBar.Width, gap);
			Wave.Width = ClientSize.Width - tBar.Width - scl;
			Wave.Height = ClientSize.Height - Wave.Location.Y - statusBar.Height;

			labelFrame.Location = new Point(labelFrame.Location.X, 5);
			labelChannel.Location = new Point(labelChannel.Location.X, 5);
			frameBox.Location = new Point(frameBox.Location.X, 5);
			waveBox.Location = new Point(waveBox.Location.X, 5);
			pBar.Location = new Point(ClientSize.Width - pBar.Width - 30,ClientSize.Height - 19);

			tBar.Location = new Point(0 ,Wave.Location.Y);
			tBar.Height = Wave.Height;

			hScl.Location = new Point(tBar.Width, Wave.Location.Y-scl);
			hScl.Height = scl;
			hScl.Width = Wave.Width;

			vScl.Location = new Point(tBar.Width-scl, Wave.Location.Y - scl);
			vScl.Height = Wave.Height+scl;
			vScl.Width = scl;

			// The radio buttons and the Full check box form one row at y 5, each placed at the
			// previous one's right edge.
			rB1.Location = new Point(rB1.Location.X, 5);
			rB1.Height = 25;
			rB1.Width = gap;

			rB2.Location = new Point(rB1.Location.X + rB1.Width, rB1.Location.Y);
			rB2.Height = 25;
			rB2.Width = gap;

			rB3.Location = new Point(rB2.Location.X + rB2.Width, rB1.Location.Y);
			rB3.Height = 25;
			rB3.Width = gap;

			rB4.Location = new Point(rB3.Location.X + rB3.Width, rB1.Location.Y);
			rB4.Height = 25;
			rB4.Width = gap;

			rB5.Location = new Point(rB4.Location.X + rB4.Width, rB1.Location.Y);
			rB5.Height = 25;
			rB5.Width = 60;

			fullLen.Location = new Point(rB5.Location.X + rB5.Width, rB1.Location.Y);

			Wave.Refresh();
			vScl.Refresh();
			hScl.Refresh();
		}

		private void MFERFormat_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only file drops are accepted; for other data the effect stays at None.
			if(e.Data.GetDataPresent(DataFormats.FileDrop, false) == true){
				e.Effect = DragDropEffects.All;
			}
		}

		private void MFERFormat_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			string[] sr = (string[])e.Data.GetData(DataFormats.FileDrop);
			// Only the first dropped file is loaded.
			MFERanz(sr[0]);
		}

		private void menuItemOpen_Click(object sender, System.EventArgs e)
		{
			if(openFile.ShowDialog() == DialogResult.OK){
				MFERanz(openFile.FileName);
			}
		}

		private void MFERanz(string fn)
		{
			FileStream fs;
			try{
				// If the file cannot be opened, the message is shown and the data already loaded
				// stays as it was.
				fs = File.Open(fn, FileMode.Open, FileAccess.Read);
			}
			catch(Exception ex){
				MessageBox.Show(ex.Message, "MFER Format");
				return;
			}
			this.Text = "MFER format [" + fn + "]";

			long length = fs.Length;
			bf = new byte[length];
	 		// The whole file is read in one call; an empty file returns before any state is reset.
	 		int l = fs.Read(bf, 0, (int)length);
			fs.Close();
			if(l <= 0)return;

			// All parse state is reset before the walk, because TLVanz and GetDefInf only add to
			// wQueue and frm.
			endian = false;
			int point = 0;
			eventCounter = 0;
			frm = 0;
			wQueue = null;
			cForm = null;
			frameBox.Enabled = false;
			frameBox.Items.Clear();
			frameBox.Text = "";
			waveBox.Enabled = false;
			waveBox.Items.Clear();
			waveBox.Text = "";

			// Top-level walk: mode 0 and channel 0, over the whole buffer.
			TLVanz(0, 0, point, (int)length, bf);
			// The frame list appears only when more than one data block was read; item i names
			// frame index i-1.
			if(frm > 1){
				frameBox.Enabled = true;
				frameBox.Items.Clear();
				frameBox.Text = "FRM:1";
				for(int i=1; i<=frm; i++){
					frameBox.Items.Add("FRM:" + i.ToString());
				}
			}
			// cForm here is frame 0's channel-0 record, whose channel count fills the channel box.
			cForm = GetDefInf(0, 0);
			if(cForm.channel >= 1){
				waveBox.Enabled = true;
				waveBox.Items.Clear();
				waveBox.Text = "CH:1";
				for(int i=1; i<=cForm.channel; i++){
					waveBox.Items.Add("CH:" + i.ToString());
				}
			}
			dispCHN = 1;
			dispFRM = 0;
			WaveInit(dispCHN, dispFRM);
			this.Refresh();
			menuCSV.Enabled = true;
		}

		/// <summary>
		/// Walks items from point up to dtLen and applies each to the record for channel ch in the
		/// current frame, and to every channel under it when ch is 0. Nested items recurse with ch
		/// taken from the item. Any exception ends the walk with 0 and keeps what was already
		/// filed; a length field longer than 4 bytes returns -1.
		/// </summary>
		private int TLVanz(int mode, int ch, int point, int dtLen, byte[] bf)
		{
			string sr;
			int i, n, i2, data;
			bool f0;

	        	Waveview wb = null;

			for(; dtLen>point; ){
                try
                {
				// A record is fetched at the start and after each data block. For a later frame,
				// channels 0 to wb.channel get block, channel, resolution, sampling, sequence and
				// dType from frame frm-1, and their samples are cleared.
				if(wb == null){
					wb = GetDefInf(ch, frm);
					if(frm > 0){
						for(i=0; i<=wb.channel; i++){
							Waveview wk1 = GetDefInf(i, frm-1);
							Waveview wk2 = GetDefInf(i, frm);
							wk2.chn = i;
							wk2.frm = frm;
							wk2.block = wk1.block;
							wk2.channel = wk1.channel;
							wk2.resolution = wk1.resolution;
							wk2.sampling = wk1.sampling;
							wk2.sequence = wk1.sequence;
							wk2.dType = wk1.dType;
							wk2.wave = null;
						}
					}
				}

				f0 = true;
				// A byte 0x80 in tag position ends this level of the walk.
				if(bf[point] == 0x80)return(0);

				// A run of zero bytes is skipped as one item, with i2 0 and n equal to the run
				// length; for example, three zeros advance point by 3.
				if(bf[point] == 0){
					i2 = 0;
					sr = "00 ";
					n = 1;
					for( ; bf[point+n]==0 && dtLen>(point+n); n++){
						if(sr.Length <= 256) sr += "00 ";
					}
				}
				else{
					// The tag is one byte, or longer when bit 0x20 is set: 0x3f takes one extra
					// byte, then each following byte with bit 0x80 set adds one more.
					i2 = 1;
					if((bf[point] & 0x20) > 0){
						if(bf[point] == 0x3f){i2++;}
						while((bf[point+i2] & 0x80) > 0){i2++;}
					}
					n = bf[point+i2];

					// The length is one byte or, when its top bit is set, that many following
					// bytes (up to 4) read most significant first. For example, 0x82 0x01 0x00
					// gives n 256 and ii 3, so after a one-byte tag the value starts 4 bytes after
					// point.
					int ii = 1;
					if((n & 0x80) != 0){
						int nn = n & 127;
						if(nn > 4)return (-1);
						n = 0;
						for(int k=1; k<=nn; k++){
							n = n*0x100 + bf[point + i2 +k];
							ii++;
						}
					}
					i2 = i2 + ii;

	            			// Dispatch looks at the first tag byte only.
	            			switch(bf[point]){
					case (byte)MFERtag.bend:
						break;
					case (byte)MFERtag.byteOrder:
						// GetData re-reads the length itself; value 0 selects most significant
						// byte first, 1 least significant first, and any other value keeps the
						// current order.
						if(n<2){
							GetData(out data, point, bf);
							if(data == 0)endian =false;
							else if(data == 1)endian = true;
						}
						break;
					case (byte)MFERtag.block:
						GetData32(out data, n, point+i2, bf);
						wb.block = data;
						// At channel 0 the value also goes to every channel already known in this
						// frame; a block given before the channel tag reaches the channels through
						// SetChannel instead.
						if(ch == 0)for(i=1; i<=wb.channel; i++){
							Waveview wz = GetDefInf(i, frm);
							wz.block = wb.block;
						}
						break;
					case (byte)MFERtag.channel:
						GetData32(out data, n, point+i2, bf);
						wb.channel = data;
						// Creates channel records 1..data for this frame and copies the frame
						// defaults into them.
						SetChannel(data);
						break;
					case (byte)MFERtag.sequence:
						GetData32(out data, n, point+i2, bf);
						wb.sequence = data;
						if(ch == 0)for(i=1; i<=wb.channel; i++){
							Waveview wz = GetDefInf(i, frm);
							wz.sequence = wb.sequence;
						}
						break;
					case (byte)MFERtag.waveform:
						GetData16(out data, n, point+i2, bf);
						for(i=0; i<MFERdef.WaveformCode.Length; i++){
							if(MFERdef.WaveformCode[i] == data)break;
						}
						break;
					case (byte)MFERtag.lead:
						GetData16(out data, n, point+i2, bf);
						for(i=0; i<MFERdef.ECGleadCode.Length; i++){
							if(MFERdef.ECGleadCode[i] == data)break;
						}
						wb.wave_lead = data;
						break;
					case (byte)MFERtag.dataType:
						GetData16(out data, n, point+i2, bf);
						wb.dType = data;
						if(ch == 0)for(i=1; i<=wb.channel; i++){
							Waveview wz = GetDefInf(i, frm);
							wz.dType = data;
						}
						for(i=0; i<MFERdef.dTypeCode.Length; i++){
							if(MFERdef.dTypeCode[i] == data)break;
						}
						break;
					case (byte)MFERtag.sampling:
						// The value holds a unit byte, a signed power-of-ten exponent byte, then
						// n-2 mantissa bytes. Unit 0 stores the reciprocal (mantissa 500, exponent
						// 0 gives sampling 0.002), unit 1 stores the value as is, and unit 2
						// leaves sampling unchanged.
						if(n>6 || n<3)break;
						
						sbyte ex = (sbyte)bf[point+i2+1];
						GetData32(out data, n-2, point+i2+2, bf);
						double ds = data * Math.Pow(10.0, ex);

						if(bf[point+i2] == 0){
							wb.sampling = 1 / ds;
						}
						else if(bf[point+i2] == 1){
							wb.sampling = ds;
							ds *= 1000;
						}
						else if(bf[point+i2] == 2){
							ds *= 1000;
						}
						else {
							ds = 0;
						}
						if(ch == 0)for(i=1; i<=wb.channel; i++){
							Waveview wz = GetDefInf(i, frm);
							wz.sampling = wb.sampling;
						}
						break;
					case 12:
						// Same layout as sampling. Unit 0 scales by 1,000,000 (mantissa 5,
						// exponent -6 gives resolution 5), units 1 to 12 keep the value, and any
						// other unit gives 0.
						if(n > 6 || n < 3){break;}

						sbyte ex1 = (sbyte)bf[point+i2+1];
						GetData32(out data, n-2, point+i2+2, bf);
						double ds1 = data * Math.Pow(10.0, ex1);

						switch(bf[point+i2]){
						case 0:
							ds1 *= 1000000; 
							break;
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
						case 11:
						case 12:
							break;
						default:
							ds1 = 0;
							break;
						}
						wb.resolution = ds1;
						if(ch == 0)for(i=1; i<=wb.channel; i++){
							Waveview wz = GetDefInf(i, frm);
							wz.resolution = wb.resolution;
						}
						break;
					case 14:
						// Value 1 switches the data type to 9, the one-byte running-sum samples
						// read in tag 30; any other value changes nothing.
						GetData16(out data, n, point+i2, bf);
						if(data == 0)break;
						else if(data == 1){
							wb.dType = 9;
							if(ch == 0)for(i=1; i<=wb.channel; i++){
								Waveview wz = GetDefInf(i, frm);
								wz.dType = 9;
							}
						}
						break;
					case (byte)MFERtag.bcrc:
						break;
					case (byte)MFERtag.nil:
						GetData32(out data, n, point+i2, bf);
						wb.nil = data;
						break;
					// Sample data block, where step is bytes per sample and len is samples per
					// channel, at least as many as the n bytes can hold. w0.channel must be
					// non-zero, or the division throws and the catch ends the walk. With block and
					// sequence still 1, sequence becomes len: 2 channels of 16-bit samples in 2000
					// bytes give 500 each.
					case 30:
					{
						Waveview w0 = GetDefInf(0, frm);
						int step = 1;
						if(w0.dType != 9) step = 2;
						int len = w0.sequence * w0.block / w0.channel;
						if(len < n / w0.channel / step) len = n / w0.channel / step;
						if(w0.block == 1 && w0.sequence == 1) w0.sequence = len;
						for(i=1; i<=w0.channel; i++){
							Waveview wc = GetDefInf(i, frm);
							if(wc.block == 1 && wc.sequence == 1) wc.sequence = len;
							// A negative size, or one larger than the whole file, ends this level
							// of the walk before anything is allocated.
							if(wc.block < 0 || wc.sequence < 0 || (long)wc.block * wc.sequence > bf.Length) return (0);
							wc.wave = new short[wc.block * wc.sequence];
							wc.pData = 0;
						}
						int pos = 0;
						bool full = false;
						// Samples are interleaved: at each sequence step, each channel in turn
						// gives block samples, stored at s*block+b. Reading stops at the end of
						// the value or of this level's range.
						for(int s=0; s<w0.sequence && !full; s++){
							for(int c=1; c<=w0.channel && !full; c++){
								Waveview wd = GetDefInf(c, frm);
								for(int b=0; b<wd.block; b++){
									if(n <= pos || point + i2 + pos >= dtLen){
										full = true;
										break;
									}
									// Type 9 reads one signed byte per sample and adds it to
									// pData, so bytes 10 and -3 give samples 10 and 7; other types
									// read two bytes in the current byte order.
									if(wd.dType == 9){
										data = bf[point + i2 + pos];
										if(data >= 128) data -= 256;
										wd.pData += data;
										pos++;
										wd.wave[s * wd.block + b] = (short)wd.pData;
									}
									else{
										GetData16(out data, 2, point + i2 + pos, bf);
										pos += 2;
										wd.wave[s * wd.block + b] = (short)data;
									}
								}
							}
						}
						// Only a top-level block completes a frame; wb is cleared so that the next
						// item starts the next frame's record.
						if(ch == 0) frm++;
						wb = null;
						break;
					}
					case 0x3f:
					case 0x67:
						// Nested group: the byte after the tag, plus one, becomes the channel, and
						// the walk covers exactly the n value bytes.
						TLVanz(mode + 1, bf[point + 1] + 1, point + i2, point + i2 + n, bf);
						f0 = false;
						break;
					case 19:
					case (byte)0x41:
						// Tags 19 and 0x41 are only counted.
						eventCounter++;
						break;
					default:break;
					}
				}
				// Skip the header (i2 bytes) and the value (n bytes).
				point = point + i2 + n;
                }
                catch
                {
                    return 0;
                }
			}
			return (0);
		}
		
		/// <summary>
		/// Upper nibble first, then lower nibble, so 0x3A gives "3A".
		/// </summary>
		private void ToHex(byte dt, out string sr)
		{
			string[] st = { "0","1","2","3","4","5","6","7",
					"8","9","A","B","C","D","E","F"};
			sr = st[(dt & 0xf0)>>4]+st[(dt & 0xf)];
		}

		/// <summary>
		/// pt is the tag byte. The length field at pt+1 is read in short or long form as in TLVanz,
		/// then that many value bytes after the header are read in the current byte order; a length
		/// field over 4 bytes returns -1.
		/// </summary>
		private int GetData(out int dt, int pt, byte[] bf)
		{
			int ret = -1;
			int i;

			int l = bf[pt+1] & 0x80;
			int pl = 2;
			dt = 0;
			if(l > 0){
				int k = bf[pt+1] & 0x7f;
				if(k > 4)return (-1);
				l = 0;
				for(int j=0; j<k; j++){
					l = l*256 + bf[pt + 2 + j];
					pl++;
				}
			}else l = bf[pt+1];
			if(endian != false){
				dt = 0;
				for(int j=0; j<l; j++){
					i = bf[pt+pl+j];
					for(int k=0; k<j; k++)i =  i*256;
					dt = dt + i;
				}
				ret = 0;
			}
			else{
				dt = 0;
				for(int j=0; j<l; j++){
					dt = dt*256 + bf[pt+pl+j];
				}
				ret = 0;
			}
			return(ret);
		}

		/// <summary>
		/// Reads min(len, 2) bytes at pt: bytes 01 02 give 258 most significant first and 513 least
		/// significant first. For len above 2 the first two bytes are still decoded, but -1 is
		/// returned.
		/// </summary>
		public int GetData16(out int dt, int len, int pt, byte[] bf)
		{
			int n = 2, i;
			if(n > len)n = len;

			if(endian != false){
				dt = 0;
				for(int j=0; j<n; j++){
					i = bf[pt+j];
					for(int k=0; k<j; k++)i =  i*256;
					dt = dt + i;
				}
			}
			else{
				dt = 0;
				for(int j=0; j<n; j++){
					dt = dt*256 + bf[pt+j];
				}
			}
			if(len > 2)return (-1);
			return(0);
		}
		/// <summary>
		/// Same as GetData16 but with up to 4 bytes, so a 3-byte mantissa is read whole.
		/// </summary>
		public int GetData32(out int dt, int len, int pt, byte[] bf)
		{
			int n = 4, i;
			if(n > len)n = len;
			if(endian != false){
				dt = 0;
				for(int j=0; j<n; j++){
					i = bf[pt+j];
					for(int k=0; k<j; k++)i =  i*256;
					dt = dt + i;
				}
			}
			else{
				dt = 0;
				for(int j=0; j<n; j++){
					dt = dt*256 + bf[pt+j];
				}
			}
			if(len > 4)return (-1);
			return(0);
		}

		/// <summary>
		/// Shows the EventOver dialog seeded with eventNumber. Abort returns -1 and keeps the old
		/// value; any other result stores the dialog's value and returns 0.
		/// </summary>
		private int EnterEventNo()
		{
			EventOver dlg = new EventOver();

			dlg.evMaxSet(eventNumber);
			if(dlg.ShowDialog(this) == DialogResult.Abort){
				dlg.Dispose();
				return(-1);
			}
			eventNumber = dlg.evMaxGet;
			dlg.Dispose();
			return(0);
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Searches wQueue in order for the channel and frame, and if none matches, appends a new
		/// record at the tail with the next pID. It never returns null, so any lookup, including
		/// one from a paint handler, can grow the list.
		/// </summary>
		public Waveview GetDefInf(int chn, int frm)
		{
			Waveview wk, wo;

			wo = null;
			for(wk=wQueue; wk!=null; wk=wk.wLink){
				if(wk.chn == chn && wk.frm == frm)return(wk);
				wo = wk;
			}
			wk = new Waveview(chn);
			wk.pID = ++pID;
			if(wQueue == null) wQueue = wk;
			if(wo != null)wo.wLink = wk;
			wk.frm = frm;
			return(wk);
		}

		/// <summary>
		/// For a later frame, the channel-0 record first takes frame frm-1's settings. Each channel
		/// 1..chn is then created if needed and given block, channel, resolution, sampling and
		/// sequence from it; dType is not copied here.
		/// </summary>
		public void SetChannel(int chn)
		{
			Waveview wf = GetDefInf(0, frm);

			if(frm != 0){
				Waveview wt = GetDefInf(0, frm-1);
				wf.block = wt.block;
				wf.channel = wt.channel;
				wf.resolution = wt.resolution;
				wf.sampling = wt.sampling;
				wf.sequence = wt.sequence;
			}

			for(int i=1; i<=chn; i++){
				Waveview wk = GetDefInf(i, frm);
				wk.block = wf.block;
				wk.channel = wf.channel;
				wk.resolution = wf.resolution;
				wk.sampling = wf.sampling;
				wk.sequence = wf.sequence;
			}
		}
		/// <summary>
		/// Makes the chosen record current, takes its resolution and sampling for the rulers, and
		/// sets the scroll width to its sample count, sequence*block.
		/// </summary>
		public void WaveInit(int chn, int frm)
		{
			cForm = GetDefInf(chn, frm);
			vSence = cForm.resolution;
			hInt = cForm.sampling;
			cForm.ViewInit(0);
			Wave.AutoScrollMinSize = new Size(cForm.sequence * cForm.block, 0);
			this.Refresh();
		}

		private void Wave_paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if(frm > 0){
				int hP = Wave.AutoScrollPosition.X;
				// Baseline: a track bar value of 50 out of 100 gives the centre, 100 the top edge
				// and 0 the bottom. hP is the scroll offset, which is zero or negative.
				int vP = Wave.Height/2 + Wave.Height * ((tBar.Maximum/2)-tBar.Value) / tBar.Maximum;
				GetDefInf(dispCHN, dispFRM).Waveform(0, g, hP, vP, dvy);
			}
		}
		/* mouse action */
		private void spMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// mFlag is 1 from spMove until spUp clears it.
			mFlag = 1;
		}
		private void spDrg(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(mFlag!=0){
			}
		}
		private void spUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mFlag = 0;
			this.Refresh();
		}
		/// <summary>
		/// Draws fixed ticks every 5 and 25 pixels straight onto the ruler panels through
		/// CreateGraphics, so they are not kept across repaints.
		/// </summary>
		public void DrawScl(int chn)
		{
			if(frm > 0){
				Graphics g = vScl.CreateGraphics();
				g.DrawLine(Pens.Black, 16, scl, 16, vScl.Height);
				for(int i=0; i*5<=Wave.Height; i++){
					g.DrawLine(Pens.Black, 12, scl + i*5, 18, scl + i*5);
				}
				for(int i=0; i+25<=Wave.Height; i++){
					g.DrawLine(Pens.Black, 8, scl + i*25, 18, scl + i*25);
				}
				g.Dispose();

				g = hScl.CreateGraphics();
				g.DrawLine(Pens.Black, 0, 16, hScl.Width, 16);
				for(int i=0; i*5<=Wave.Width; i++){
					g.DrawLine(Pens.Black, i*5, 12, i*5, 18);
				}
				for(int i=0; i*25<Wave.Width; i++){
					g.DrawLine(Pens.Black, i*25, 8, i*25, 18);
				}		
				g.Dispose();
			}
		}

		/* vertical scale */
		private void vSclPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(frm > 0){
				Graphics g = e.Graphics;

				// Short ticks come every 20/vSence pixels and long ticks every fifth one:
				// resolution 5 gives 4 and 20 pixels. Values over 20 give an interval of 0, and
				// nothing is drawn.
				int interval = (int)(20 / vSence);
				if(interval <= 0)return;

				g.DrawLine(Pens.Black, 16, scl, 16, vScl.Height);
				for(int i=0; i*interval<=Wave.Height; i++){
					g.DrawLine(Pens.Black, 12, scl + i*interval, scl, scl + i*interval);
				}
				for(int i=0; i+(interval*5)<=Wave.Height; i++){
					g.DrawLine(Pens.Black, 8, scl + i*interval*5, scl, scl + i*interval*5);
				}
			}
		}
		private void hSclPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(frm > 0){
				Graphics g = e.Graphics;

				// Ticks come every 0.02/hInt pixels and long ones every fifth: sampling 0.002
				// gives 10 and 50 pixels.
				int interval = (int)(0.02 / hInt);
				if(interval <= 0)return;
	
				g.DrawLine(Pens.Black, 0, 16, hScl.Width, 16);
	
				for(int i=0; i*interval<=Wave.Width; i++){
					g.DrawLine(Pens.Black, i*interval, 12, i*interval, scl);
				}
				for(int i=0; i*interval*5<Wave.Width; i++){
					g.DrawLine(Pens.Black, i*interval*5, 8, i*interval*5, scl);
				}		
			}
		}
		private void CHNchanged(object sender, System.EventArgs e)
		{
			// Index 0 is channel 1, because channel 0 holds the frame defaults.
			dispCHN = waveBox.SelectedIndex + 1;
			WaveInit(dispCHN, dispFRM);
		}
		private void FRMchanged(object sender, System.EventArgs e)
		{
			// Frame items are numbered from 1, but frames are numbered from 0.
			dispFRM = frameBox.SelectedIndex;
			WaveInit(dispCHN, dispFRM);
		}

		private void tBarMoved(object sender, System.EventArgs e)
		{
			// The repaint moves the baseline computed in Wave_paint.
			this.Refresh();
		}

		private void rB1Clicked(object sender, System.EventArgs e)
		{
			// Each zoom button stores its divisor in dvy and repaints; Wave_paint passes it to
			// Waveform.
			dvy = 1;
			this.Refresh();
		}

		private void rB2Clicked(object sender, System.EventArgs e)
		{
			dvy = 2;
			this.Refresh();
		}

		private void rB3Clicked(object sender, System.EventArgs e)
		{
			dvy = 4;
			this.Refresh();
		}

		private void rB4Clicked(object sender, System.EventArgs e)
		{
			dvy = 8;
			this.Refresh();
		}

		private void rB5Clicked(object sender, System.EventArgs e)
		{
			dvy = 16;
			this.Refresh();
		}

		private void vmItem_Click(object sender, System.EventArgs e)
		{
			About dlg = new About();
			dlg.ShowDialog(this);
			dlg.Dispose();
		}

		private void menuCSV_Click(object sender, System.EventArgs e)
		{
			// The menu is enabled only after a file has loaded, so cForm is set. start is the
			// scroll offset and len is the visible width, capped by the samples left after it:
			// 3000 samples scrolled by 1000 in a 520-pixel panel give start -1000 and len 520.
			// Full exports all samples from 0.
			int start = this.Wave.AutoScrollPosition.X;
			int len = Math.Min(this.Wave.ClientSize.Width, cForm.sequence * cForm.block + start);
			if(fullLen.Checked){
				start = 0;
				len = cForm.sequence * cForm.block;
			}
			CSV dlg = new CSV(wQueue, cForm.channel, cForm.frm, dispCHN,
				start, this.Wave.Size.Width, len);
			dlg.ShowDialog(this);
			dlg.Dispose();
		}
	}
}
