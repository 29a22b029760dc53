/*
 * Dialog that asks for an event count limit. The caller seeds the spin box with evMaxSet, shows
 * the dialog, and reads evMaxGet after OK. Abort is the other possible result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MFER
{
	/// <summary>
	/// イベント数の上限を入力する画面です。
	/// </summary>
	public class EventOver : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelMax;
		private System.Windows.Forms.NumericUpDown evMax;
		private System.Windows.Forms.Button okBt;
		private System.Windows.Forms.Button abortBt;

		public EventOver()
		{
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();
		}

		public void evMaxSet(int max)
		{
			// Values below 0 or above Int32.MaxValue throw ArgumentOutOfRangeException.
			evMax.Value = max;
		}

		public int evMaxGet
		{
			// The cast cannot overflow, because Maximum is Int32.MaxValue and no decimal places
			// are set.
			get { return (int)evMax.Value; }
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMax = new System.Windows.Forms.Label();
			this.evMax = new System.Windows.Forms.NumericUpDown();
			this.okBt = new System.Windows.Forms.Button();
			this.abortBt = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.evMax)).BeginInit();
			this.SuspendLayout();
			// 
			// labelMax
			// 
			this.labelMax.Location = new System.Drawing.Point(16, 16);
			this.labelMax.Name = "labelMax";
			this.labelMax.Size = new System.Drawing.Size(96, 24);
			this.labelMax.TabIndex = 0;
			this.labelMax.Text = "イベント数";
			// 
			// evMax
			// 
			this.evMax.Location = new System.Drawing.Point(112, 16);
			this.evMax.Maximum = new decimal(new int[] {
				2147483647, 0, 0, 0});
			this.evMax.Name = "evMax";
			this.evMax.Size = new System.Drawing.Size(96, 19);
			this.evMax.TabIndex = 1;
			// 
			// okBt
			// 
			this.okBt.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okBt.Location = new System.Drawing.Point(128, 56);
			this.okBt.Name = "okBt";
			this.okBt.Size = new System.Drawing.Size(80, 24);
			this.okBt.TabIndex = 2;
			this.okBt.Text = "OK";
			// 
			// abortBt
			// 
			this.abortBt.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.abortBt.Location = new System.Drawing.Point(40, 56);
			this.abortBt.Name = "abortBt";
			this.abortBt.Size = new System.Drawing.Size(80, 24);
			this.abortBt.TabIndex = 3;
			this.abortBt.Text = "中止";
			// 
			// EventOver
			// 
			this.AcceptButton = this.okBt;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(224, 94);
			this.Controls.Add(this.abortBt);
			this.Controls.Add(this.okBt);
			this.Controls.Add(this.evMax);
			this.Controls.Add(this.labelMax);
			this.Name = "EventOver";
			this.Text = "イベント数";
			((System.ComponentModel.ISupportInitialize)(this.evMax)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
