namespace MFER
{
	/// <summary>
	/// MFER の符号表です。
	/// </summary>
	public class MFERdef
	{
		// 波形種別 (0:不明, 1:標準12誘導心電図, 2:長時間心電図, 3:ベクトル心電図)
		public static int[] WaveformCode = {0, 1, 2, 3};
		// 誘導 (1:I, 2:II, 3〜8:V1〜V6, 61:III, 62:aVR, 63:aVL, 64:aVF)
		public static int[] ECGleadCode = {1, 2, 3, 4, 5, 6, 7, 8, 61, 62, 63, 64};
		// データ型 (0:16ビット符号付き … 9:8ビット差分)
		public static int[] dTypeCode = {0, 1, 2, 3, 4, 5, 6, 7, 8, 9};
	}
}
