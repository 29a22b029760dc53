/*
 * A Windows Forms dialog that exports a window of waveform samples to a CSV file. The constructor
 * walks a chain of Waveview nodes linked by wLink and keeps the nodes of the last frame in wTable.
 * It then relabels some checkboxes by lead code, shows one checkbox per channel and pre-checks the
 * one given by dispCHN. When Save is confirmed, fileSave writes a header line, a row of the
 * checked labels and one row per sample, then closes the form. The parameterless constructor fills
 * no wTable slot, so saving needs the other constructor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MFER
{
	/// <summary>
	/// CSVの概要の説明です。
	/// </summary>
	public class CSV : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox CSVbox;
		private System.Windows.Forms.CheckBox CH1;
		private System.Windows.Forms.CheckBox CH2;
		private System.Windows.Forms.CheckBox CH3;
		private System.Windows.Forms.CheckBox CH4;
		private System.Windows.Forms.CheckBox CH8;
		private System.Windows.Forms.CheckBox CH7;
		private System.Windows.Forms.CheckBox CH6;
		private System.Windows.Forms.CheckBox CH5;
		private System.Windows.Forms.CheckBox CH12;
		private System.Windows.Forms.CheckBox CH11;
		private System.Windows.Forms.CheckBox CH10;
		private System.Windows.Forms.CheckBox CH9;
		private System.Windows.Forms.CheckBox CH16;
		private System.Windows.Forms.CheckBox CH15;
		private System.Windows.Forms.CheckBox CH14;
		private System.Windows.Forms.CheckBox CH13;
		private System.Windows.Forms.Button saveBt;
		/// <summary>
		/// Offset added to each row index when reading samples; set to -start, so start=-200 makes
		/// row 0 read sample 200.
		/// </summary>
		private int sPoint;
		/// <summary>
		/// Number of sample rows fileSave writes, taken from len2.
		/// </summary>
		private int length;
		private int channel;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		/// <summary>
		/// Slots are indexed by each node's own chn value; fileSave reads slot 0 for the header and
		/// slots 1 to 16 for the columns of CH1 to CH16.
		/// </summary>
		private Waveview[] wTable = new Waveview[18];
		/// <summary>
		/// Indexed by lead code minus one, so lead code 3 gives "V1".
		/// </summary>
		private string[] wvLead = {"I","II","V1","V2","V3","V4","V5","V6"};
		private System.Windows.Forms.Button cansel;

		/// <summary>
		/// Cursor through the node chain; once the constructor finishes it points at the node after
		/// the last one read.
		/// </summary>
		private Waveview wTop;
		
		public CSV()
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
		}
		/// <summary>
		/// wQueue is the head of the chain and chn+1 is the number of nodes per frame. The
		/// constructor keeps frame frm, sets checkbox labels, visibility and check state, and
		/// stores start and len2 for fileSave.
		/// </summary>
		public CSV(Waveview wQueue,int chn,int frm,int dispCHN,int start,int len,int len2)
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
			channel=chn;
			wTop=wQueue;
			//ワークテーブルの作成
			for(int j=0;j<=frm;j++){
				// The chain is read in groups of chn+1 nodes. The first frm groups are only
				// stepped over, and each node of the last group is stored. For example, chn=2 and
				// frm=1 step past nodes 1 to 3 and store nodes 4 to 6, so the chain must hold at
				// least (frm+1)*(chn+1) nodes.
				for(int i=0;i<=chn;i++){
					if(j==frm){
						// The slot comes from the node's chn field, not from the loop index i.
						wTable[wTop.chn]=wTop;
					}
					// The advance runs on every pass, stored or not, so the skipped frames are
					// consumed.
					wTop= wTop.wLink;
					if(j!=frm)continue;
					// This reads the slot at loop index i. Lead code k from 1 to 8 renames
					// checkbox CHk to wvLead[k-1]. Other codes leave the designer label such as
					// "CH-9".
					switch(wTable[i].wave_lead){
						case 1:
							CH1.Text=wvLead[0];
							break;
						case 2:
							CH2.Text=wvLead[1];
							break;
						case 3:
							CH3.Text=wvLead[2];
							break;
						case 4:
							CH4.Text=wvLead[3];
							break;
						case 5:
							CH5.Text=wvLead[4];
							break;
						case 6:
							CH6.Text=wvLead[5];
							break;
						case 7:
							CH7.Text=wvLead[6];
							break;
						case 8:
							CH8.Text=wvLead[7];
							break;
						
					}
				}
			}
			//スタート位置は
			sPoint=-start;
			//ウィンドウ区間とデータの長さが違うので
			length=len2;
			//チャネル表示
			//1チャネルあるはず
			if(chn>=1){
				// Checkboxes CH1 to CHk are shown for chn=k. For example, chn=12 shows CH1 to CH12
				// and hides CH13 to CH16, while chn=0 hides all of them.
				CH1.Visible=true;
			}
			else{
				CH1.Visible=false;
			}
			//2
			if(chn>=2){
				CH2.Visible=true;
			}
			else{
				CH2.Visible=false;
			}
			//3
			if(chn>=3){
				CH3.Visible=true;
			}
			else{
				CH3.Visible=false;
			}
			//4
			if(chn>=4){
				CH4.Visible=true;
			}
			else{
				CH4.Visible=false;
			}
			//5
			if(chn>=5){
				CH5.Visible=true;
			}
			else{
				CH5.Visible=false;
			}
			//6
			if(chn>=6){
				CH6.Visible=true;
			}
			else{
				CH6.Visible=false;
			}
			//7
			if(chn>=7){
				CH7.Visible=true;
			}
			else{
				CH7.Visible=false;
			}
			//8
			if(chn>=8){
				CH8.Visible=true;
			}
			else{
				CH8.Visible=false;
			}
			//9
			if(chn>=9){
				CH9.Visible=true;
			}
			else{
				CH9.Visible=false;
			}
			//10
			if(chn>=10){
				CH10.Visible=true;
			}
			else{
				CH10.Visible=false;
			}
			//11
			if(chn>=11){
				CH11.Visible=true;
			}
			else{
				CH11.Visible=false;
			}
			//12
			if(chn>=12){
				CH12.Visible=true;
			}
			else{
				CH12.Visible=false;
			}
			//13
			if(chn>=13){
				CH13.Visible=true;
			}
			else{
				CH13.Visible=false;
			}
			//14
			if(chn>=14){
				CH14.Visible=true;
			}
			else{
				CH14.Visible=false;
			}
			//15
			if(chn>=15){
				CH15.Visible=true;
			}
			else{
				CH15.Visible=false;
			}
			//16
			if(chn>=16){
				CH16.Visible=true;
			}
			else{
				CH16.Visible=false;
			}
			//表示するチャネルを指定
			if(dispCHN==1){
				// Only the box numbered dispCHN starts checked. A dispCHN outside 1 to 16 leaves
				// every box unchecked until the user checks one.
				CH1.Checked=true;
			}else{
				CH1.Checked=false;
			}
			if(dispCHN==2){
				CH2.Checked=true;
			}else{
				CH2.Checked=false;
			}
			if(dispCHN==3){
				CH3.Checked=true;
			}else{
				CH3.Checked=false;
			}
			if(dispCHN==4){
				CH4.Checked=true;
			}else{
				CH4.Checked=false;
			}
			if(dispCHN==5){
				CH5.Checked=true;
			}else{
				CH5.Checked=false;
			}
			if(dispCHN==6){
				CH6.Checked=true;
			}else{
				CH6.Checked=false;
			}
			if(dispCHN==7){
				CH7.Checked=true;
			}else{
				CH7.Checked=false;
			}
			if(dispCHN==8){
				CH8.Checked=true;
			}else{
				CH8.Checked=false;
			}
			if(dispCHN==9){
				CH9.Checked=true;
			}else{
				CH9.Checked=false;
			}
			if(dispCHN==10){
				CH10.Checked=true;
			}else{
				CH10.Checked=false;
			}
			if(dispCHN==11){
				CH11.Checked=true;
			}else{
				CH11.Checked=false;
			}
			if(dispCHN==12){
				CH12.Checked=true;
			}else{
				CH12.Checked=false;
			}
			if(dispCHN==13){
				CH13.Checked=true;
			}else{
				CH13.Checked=false;
			}
			if(dispCHN==14){
				CH14.Checked=true;
			}else{
				CH14.Checked=false;
			}
			if(dispCHN==15){
				CH15.Checked=true;
			}else{
				CH15.Checked=false;
			}
			if(dispCHN==16){
				CH16.Checked=true;
			}else{
				CH16.Checked=false;
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The container is disposed only on an explicit Dispose, not when called from the
			// finalizer.
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.CSVbox = new System.Windows.Forms.GroupBox();
			this.CH14 = new System.Windows.Forms.CheckBox();
			this.CH16 = new System.Windows.Forms.CheckBox();
			this.CH15 = new System.Windows.Forms.CheckBox();
			this.CH13 = new System.Windows.Forms.CheckBox();
			this.CH12 = new System.Windows.Forms.CheckBox();
			this.CH11 = new System.Windows.Forms.CheckBox();
			this.CH10 = new System.Windows.Forms.CheckBox();
			this.CH9 = new System.Windows.Forms.CheckBox();
			this.CH8 = new System.Windows.Forms.CheckBox();
			this.CH7 = new System.Windows.Forms.CheckBox();
			this.CH6 = new System.Windows.Forms.CheckBox();
			this.CH5 = new System.Windows.Forms.CheckBox();
			this.CH4 = new System.Windows.Forms.CheckBox();
			this.CH3 = new System.Windows.Forms.CheckBox();
			this.CH2 = new System.Windows.Forms.CheckBox();
			this.CH1 = new System.Windows.Forms.CheckBox();
			this.saveBt = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.cansel = new System.Windows.Forms.Button();
			this.CSVbox.SuspendLayout();
			this.SuspendLayout();
			// 
			// CSVbox
			// 
			this.CSVbox.Controls.Add(this.CH14);
			this.CSVbox.Controls.Add(this.CH16);
			this.CSVbox.Controls.Add(this.CH15);
			this.CSVbox.Controls.Add(this.CH13);
			this.CSVbox.Controls.Add(this.CH12);
			this.CSVbox.Controls.Add(this.CH11);
			this.CSVbox.Controls.Add(this.CH10);
			this.CSVbox.Controls.Add(this.CH9);
			this.CSVbox.Controls.Add(this.CH8);
			this.CSVbox.Controls.Add(this.CH7);
			this.CSVbox.Controls.Add(this.CH6);
			this.CSVbox.Controls.Add(this.CH5);
			this.CSVbox.Controls.Add(this.CH4);
			this.CSVbox.Controls.Add(this.CH3);
			this.CSVbox.Controls.Add(this.CH2);
			this.CSVbox.Controls.Add(this.CH1);
			this.CSVbox.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CSVbox.Location = new System.Drawing.Point(16, 16);
			this.CSVbox.Name = "CSVbox";
			this.CSVbox.Size = new System.Drawing.Size(304, 144);
			this.CSVbox.TabIndex = 1;
			this.CSVbox.TabStop = false;
			this.CSVbox.Text = "CSV保存";
			// 
			// CH14
			// 
			this.CH14.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH14.Location = new System.Drawing.Point(232, 48);
			this.CH14.Name = "CH14";
			this.CH14.Size = new System.Drawing.Size(64, 24);
			this.CH14.TabIndex = 16;
			this.CH14.Text = "CH-14";
			// 
			// CH16
			// 
			this.CH16.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH16.Location = new System.Drawing.Point(232, 96);
			this.CH16.Name = "CH16";
			this.CH16.Size = new System.Drawing.Size(64, 24);
			this.CH16.TabIndex = 15;
			this.CH16.Text = "CH-16";
			// 
			// CH15
			// 
			this.CH15.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH15.Location = new System.Drawing.Point(232, 72);
			this.CH15.Name = "CH15";
			this.CH15.Size = new System.Drawing.Size(64, 24);
			this.CH15.TabIndex = 14;
			this.CH15.Text = "CH-15";
			// 
			// CH13
			// 
			this.CH13.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH13.Location = new System.Drawing.Point(232, 24);
			this.CH13.Name = "CH13";
			this.CH13.Size = new System.Drawing.Size(64, 24);
			this.CH13.TabIndex = 12;
			this.CH13.Text = "CH-13";
			// 
			// CH12
			// 
			this.CH12.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH12.Location = new System.Drawing.Point(160, 96);
			this.CH12.Name = "CH12";
			this.CH12.Size = new System.Drawing.Size(64, 24);
			this.CH12.TabIndex = 11;
			this.CH12.Text = "CH-12";
			// 
			// CH11
			// 
			this.CH11.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH11.Location = new System.Drawing.Point(160, 72);
			this.CH11.Name = "CH11";
			this.CH11.Size = new System.Drawing.Size(64, 24);
			this.CH11.TabIndex = 10;
			this.CH11.Text = "CH-11";
			// 
			// CH10
			// 
			this.CH10.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH10.Location = new System.Drawing.Point(160, 48);
			this.CH10.Name = "CH10";
			this.CH10.Size = new System.Drawing.Size(64, 24);
			this.CH10.TabIndex = 9;
			this.CH10.Text = "CH-10";
			// 
			// CH9
			// 
			this.CH9.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH9.Location = new System.Drawing.Point(160, 24);
			this.CH9.Name = "CH9";
			this.CH9.Size = new System.Drawing.Size(56, 24);
			this.CH9.TabIndex = 8;
			this.CH9.Text = "CH-9";
			// 
			// CH8
			// 
			this.CH8.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH8.Location = new System.Drawing.Point(88, 96);
			this.CH8.Name = "CH8";
			this.CH8.Size = new System.Drawing.Size(56, 24);
			this.CH8.TabIndex = 7;
			this.CH8.Text = "CH-8";
			// 
			// CH7
			// 
			this.CH7.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH7.Location = new System.Drawing.Point(88, 72);
			this.CH7.Name = "CH7";
			this.CH7.Size = new System.Drawing.Size(56, 24);
			this.CH7.TabIndex = 6;
			this.CH7.Text = "CH-7";
			// 
			// CH6
			// 
			this.CH6.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH6.Location = new System.Drawing.Point(88, 48);
			this.CH6.Name = "CH6";
			this.CH6.Size = new System.Drawing.Size(56, 24);
			this.CH6.TabIndex = 5;
			this.CH6.Text = "CH-6";
			// 
			// CH5
			// 
			this.CH5.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH5.Location = new System.Drawing.Point(88, 24);
			this.CH5.Name = "CH5";
			this.CH5.Size = new System.Drawing.Size(56, 24);
			this.CH5.TabIndex = 4;
			this.CH5.Text = "CH-5";
			// 
			// CH4
			// 
			this.CH4.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH4.Location = new System.Drawing.Point(16, 96);
			this.CH4.Name = "CH4";
			this.CH4.Size = new System.Drawing.Size(56, 24);
			this.CH4.TabIndex = 3;
			this.CH4.Text = "CH-4";
			// 
			// CH3
			// 
			this.CH3.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH3.Location = new System.Drawing.Point(16, 72);
			this.CH3.Name = "CH3";
			this.CH3.Size = new System.Drawing.Size(56, 24);
			this.CH3.TabIndex = 2;
			this.CH3.Text = "CH-3";
			// 
			// CH2
			// 
			this.CH2.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH2.Location = new System.Drawing.Point(16, 48);
			this.CH2.Name = "CH2";
			this.CH2.Size = new System.Drawing.Size(56, 24);
			this.CH2.TabIndex = 1;
			this.CH2.Text = "CH-2";
			// 
			// CH1
			// 
			this.CH1.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.CH1.Location = new System.Drawing.Point(16, 24);
			this.CH1.Name = "CH1";
			this.CH1.Size = new System.Drawing.Size(56, 24);
			this.CH1.TabIndex = 0;
			this.CH1.Text = "CH-1";
			// 
			// saveBt
			// 
			this.saveBt.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.saveBt.Location = new System.Drawing.Point(232, 176);
			this.saveBt.Name = "saveBt";
			this.saveBt.Size = new System.Drawing.Size(80, 24);
			this.saveBt.TabIndex = 2;
			this.saveBt.Text = "保 存";
			this.saveBt.Click += new System.EventHandler(this.saveBt_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "CSVファイル(*.csv)|*.csv";
			// 
			// cansel
			// 
			this.cansel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cansel.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.cansel.Location = new System.Drawing.Point(152, 176);
			this.cansel.Name = "cansel";
			this.cansel.TabIndex = 3;
			this.cansel.Text = "キャンセル";
			// 
			// CSV
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(336, 214);
			this.Controls.Add(this.cansel);
			this.Controls.Add(this.saveBt);
			this.Controls.Add(this.CSVbox);
			this.Name = "CSV";
			this.Text = "CSV 保存";
			this.CSVbox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Nothing is written if the user cancels the dialog, and the form stays open.
		/// </summary>
		private void saveBt_Click(object sender, System.EventArgs e)
		{
			if(saveFileDialog.ShowDialog()==DialogResult.OK){
				fileSave(saveFileDialog.FileName);
			}
		}
		/// <summary>
		/// Writes to the chosen file, creating or overwriting it. It uses the check state of CH1 to
		/// CH16 at the moment of the click.
		/// </summary>
		private void fileSave(string fileName)
		{
			//書込み用ファイルオープン
			System.IO.FileStream fs=new System.IO.FileStream(fileName, System.IO.FileMode.Create,System.IO.FileAccess.Write);
			System.IO.StreamWriter sw=new System.IO.StreamWriter(fs);
			//サンプリング周波数とスケールの記載
			string tmpV="Sampling,"+wTable[0].sampling+",sec,Resolution,"+wTable[0].resolution+",uV";
			// The header always uses slot 0. For example, sampling 0.001 and resolution 5 give
			// "Sampling,0.001,sec,Resolution,5,uV".
			sw.WriteLine(tmpV);
			tmpV="";
			//チャネルリード名の書込み
			bool first=false;
			// first marks that a field is already on the line, so every later field gets a leading
			// comma and the first does not. With only CH2 and CH5 checked and unrenamed, this
			// yields "CH-2,CH-5".
			if(CH1.Checked){
				tmpV+=CH1.Text;
				first=true;
			}
			if(CH2.Checked){
				if(first)tmpV+=",";
				tmpV+=CH2.Text;
				first=true;
			}
			if(CH3.Checked){
				if(first)tmpV+=",";
				tmpV+=CH3.Text;
				first=true;
			}
			if(CH4.Checked){
				if(first)tmpV+=",";
				tmpV+=CH4.Text;
				first=true;
			}
			if(CH5.Checked){
				if(first)tmpV+=",";
				tmpV+=CH5.Text;
				first=true;
			}
			if(CH6.Checked){
				if(first)tmpV+=",";
				tmpV+=CH6.Text;
				first=true;
			}
			if(CH7.Checked){
				if(first)tmpV+=",";
				tmpV+=CH7.Text;
				first=true;
			}
			if(CH8.Checked){
				if(first)tmpV+=",";
				tmpV+=CH8.Text;
				first=true;
			}
			if(CH9.Checked){
				if(first)tmpV+=",";
				tmpV+=CH9.Text;
				first=true;
			}
			if(CH10.Checked){
				if(first)tmpV+=",";
				tmpV+=CH10.Text;
				first=true;
			}
			if(CH11.Checked){
				if(first)tmpV+=",";
				tmpV+=CH11.Text;
				first=true;
			}
			if(CH12.Checked){
				if(first)tmpV+=",";
				tmpV+=CH12.Text;
				first=true;
			}
			if(CH13.Checked){
				if(first)tmpV+=",";
				tmpV+=CH13.Text;
				first=true;
			}
			if(CH14.Checked){
				if(first)tmpV+=",";
				tmpV+=CH14.Text;
				first=true;
			}
			if(CH15.Checked){
				if(first)tmpV+=",";
				tmpV+=CH15.Text;
				first=true;
			}
			if(CH16.Checked){
				if(first)tmpV+=",";
				tmpV+=CH16.Text;
				first=true;
			}
			// If no box is checked, the file holds only the header line, and the form still
			// closes.
			if(first==true){
				sw.WriteLine(tmpV);
				//波形レベルの書込み
				for(int i=0;i<length;i++){
					// Row i reads sample i+sPoint of each checked channel. With start=-200 and
					// len2=3, the rows read samples 200, 201 and 202, so every such index must lie
					// inside each wave array.
					tmpV="";
					first=false;
					if(CH1.Checked){
						// Column k always comes from wTable[k], the node whose chn was k. The
						// order of columns matches the order of labels in the row above.
						tmpV+=wTable[1].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH2.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[2].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH3.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[3].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH4.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[4].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH5.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[5].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH6.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[6].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH7.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[7].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH8.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[8].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH9.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[9].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH10.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[10].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH11.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[11].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH12.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[12].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH13.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[13].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH14.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[14].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH15.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[15].wave[i+sPoint].ToString();
						first=true;
					}
					if(CH16.Checked){
						if(first)tmpV+=",";
						tmpV+=wTable[16].wave[i+sPoint].ToString();
						first=true;
					}
					sw.WriteLine(tmpV);
				}
			}
			//ファイルクローズ
			sw.Close();
			// The writer is closed first so its buffered text reaches the stream before the stream
			// is closed.
			fs.Close();
			// The form closes once the file is written.
			this.Close();
		}
	}
}
