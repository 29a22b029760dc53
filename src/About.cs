/*
 * Shows a fixed-size dialog with the program name and the version of the running assembly, filled
 * in at construction and closed by OK or Enter.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace MFER
{
	/// <summary>
	/// バージョン情報の画面です。
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Button okBt;

		public About()
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
			// The designer leaves this label empty, so the version is set here after
			// InitializeComponent.
			labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.okBt = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			this.labelName.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelName.Location = new System.Drawing.Point(16, 16);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(208, 24);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "MFER Format";
			// 
			// labelVersion
			// 
			this.labelVersion.Location = new System.Drawing.Point(16, 48);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(208, 24);
			this.labelVersion.TabIndex = 1;
			// 
			// okBt
			// 
			this.okBt.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBt.Location = new System.Drawing.Point(144, 80);
			this.okBt.Name = "okBt";
			this.okBt.Size = new System.Drawing.Size(80, 24);
			this.okBt.TabIndex = 2;
			this.okBt.Text = "OK";
			// 
			// About
			// 
			this.AcceptButton = this.okBt;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(240, 118);
			this.Controls.Add(this.okBt);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.Text = "Version information";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
