using System;
using System.Drawing;

namespace MFER
{
	/// <summary>
	/// チャネル・フレーム毎の波形レコードです。チャネル 0 はフレームのヘッダです。
	/// </summary>
	public class Waveview
	{
		public int chn;				// チャネル
		public int frm;				// フレーム
		public int pID;
		public int block = 1;			// ブロック長
		public int channel = 1;			// チャネル数
		public int sequence = 1;		// シーケンス数
		public int wave_lead;			// 誘導コード
		public int dType;			// データ型
		public int nil;				// 欠損値
		public int pData;			// 差分データの累積値
		public double sampling;			// サンプリング間隔 (sec)
		public double resolution;		// 分解能 (uV)
		public short[] wave;			// 波形データ
		public Waveview wLink;			// 次のレコード

		private int sPoint;			// 描画開始サンプル

		public Waveview(int chn)
		{
			this.chn = chn;
		}

		public void ViewInit(int sp)
		{
			sPoint = sp;
		}

		/// <summary>
		/// 波形を 1 サンプル 1 ドットの線で描画します。ofs, hP は横の位置、vP は中心線、dvy は縦の縮小値です。
		/// </summary>
		public void Waveform(int ofs, Graphics g, int hP, int vP, int dvy)
		{
			if(wave == null)return;
			RectangleF r = g.VisibleClipBounds;
			int x0 = ofs + hP - sPoint;
			int k = Math.Max(sPoint, (int)r.Left - x0 - 1);
			int end = Math.Min(wave.Length - 1, (int)r.Right - x0 + 1);
			for(; k<end; k++){
				g.DrawLine(Pens.Lime, x0 + k, vP - wave[k] / dvy, x0 + k + 1, vP - wave[k+1] / dvy);
			}
		}
	}
}
