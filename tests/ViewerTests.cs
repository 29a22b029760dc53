/*
 * Runs the viewer end to end. Small MFER byte streams are built from tag helpers, written to temp
 * files and opened through MFERForm. The tests then check parsed records, drawing, rulers, CSV
 * export and the version dialog. Private members are reached by reflection, and modal dialogs are
 * answered from a WinForms timer that ticks inside their message loop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MFER;
using Xunit;

public class ViewerTests
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	// MFER の TLV: 波形 (0x1E) は 4 バイトのヘッダ、他は 2 バイト
	static byte[] Tag(int tag, params byte[] data)
	{
		// Waves get 0x82 and a two-byte length, so they can exceed 255 bytes; other tags keep
		// their data under 256 bytes.
		byte[] head = tag == 0x1E ? new byte[] { 0x1E, 0x82, (byte)(data.Length >> 8), (byte)data.Length } : new byte[] { (byte)tag, (byte)data.Length };
		return head.Concat(data).ToArray();
	}
	/// <summary>
	/// The channel byte counts from 0, while GetDefInf counts from 1 because record 0 is the frame
	/// header.
	/// </summary>
	static byte[] Lead(int ch, int code) { return new byte[] { 0x3F, (byte)ch, 3, 0x09, 1, (byte)code }; }
	static byte[] Wave(params short[] s) { return Tag(0x1E, s.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray()); }
	static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
	static readonly byte[] End = { 0x80, 0 };

	// ビッグエンディアン、16 ビット、500 Hz、5 uV
	static byte[] Header(int chs, int block)
	{
		// Block is written as two bytes, high byte first, so the 2000-sample test fits.
		return Concat(Tag(1, 0), Tag(4, (byte)(block >> 8), (byte)block), Tag(5, (byte)chs), Tag(6, 1), Tag(0x0B, 0, 0, 1, 0xF4), Tag(0x0C, 0, 0xFA, 5));
	}

	static string Write(byte[] mfer)
	{
		string path = Path.GetTempFileName();
		File.WriteAllBytes(path, mfer);
		return path;
	}

	// Main と同じく argFile を設定してからフォームを作る
	static MFERForm Open(byte[] mfer)
	{
		typeof(MFERForm).GetField("argFile", Any).SetValue(null, Write(mfer));
		return new MFERForm();
	}
	static object Get(object o, string name) { return o.GetType().GetField(name, Any).GetValue(o); }
	static void Call(object o, string name, params object[] args) { o.GetType().GetMethod(name, Any).Invoke(o, args); }
	static void Drop(MFERForm f, string path) { Call(f, "MFERFormat_DragDrop", f, new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All)); }

	// open がモーダルで開いた T に act を行い、閉じてから返る
	static void OnDialog<T>(Action open, Action<T> act) where T : Form
	{
		// Exceptions from act are caught inside the tick and rethrown once open returns, so the
		// test fails on the caller's stack.
		Exception error = null;
		T dlg = null;
		var timer = new System.Windows.Forms.Timer { Interval = 50 };
		// 閉じるまで刻み続ける (刻みごとにモーダルループを起こす)
		timer.Tick += (s, e) => {
			if(dlg == null){
				// MFERForm is excluded, or OnDialog<Form> would match the main window.
				dlg = Application.OpenForms.OfType<T>().FirstOrDefault(d => !(d is MFERForm) && d.Visible);
				if(dlg == null) return;
				try { act(dlg); }
				catch(Exception ex) { error = ex; }
			}
			// This also runs on later ticks: a dialog that act already closed is skipped, and one
			// still open is closed, which ends the modal call.
			if(!dlg.IsDisposed && dlg.Visible) dlg.Close();
		};
		timer.Start();
		try { open(); }
		finally { timer.Dispose(); }
		if(error != null) throw error;
	}
	static string[] Export(MFERForm f, Action<CSV> act)
	{
		string path = Path.GetTempFileName();
		// fileSave writes straight to the temp path, and the timer then closes the dialog.
		OnDialog<CSV>(() => Call(f, "menuCSV_Click", f, EventArgs.Empty), dlg => { act(dlg); Call(dlg, "fileSave", path); });
		return File.ReadAllLines(path);
	}

	[Fact]
	public void OpenReadsHeaderLeadsAndEveryChannelToItsLastSample()
	{
		// One frame of three channels with block 2 splits in channel order into {1,2}, {-3,4} and
		// {5,-6}.
		using(MFERForm f = Open(Concat(Header(3, 2), Lead(0, 1), Lead(1, 2), Lead(2, 3), Wave(1, 2, -3, 4, 5, -6), End))){
			Waveview h = f.GetDefInf(0, 0);
			Assert.Equal(3, h.channel);
			Assert.Equal(2, h.block * h.sequence);
			Assert.Equal(0.002, h.sampling, 9);
			Assert.Equal(5, h.resolution, 9);
			short[][] want = { new short[] { 1, 2 }, new short[] { -3, 4 }, new short[] { 5, -6 } };
			for(int c = 1; c <= 3; c++){
				Assert.Equal(c, f.GetDefInf(c, 0).wave_lead);
				Assert.Equal(want[c - 1], f.GetDefInf(c, 0).wave);
			}
		}
	}

	[Fact]
	public void DroppedTwoFrameFileIsShownByFrameAndChannelBox()
	{
		using(MFERForm f = Open(Concat(Header(1, 1), Wave(9), End))){
			// Block 2 with two channels gives channel 2 the values {3,4} in frame 1 and {7,8} in
			// frame 2.
			string two = Write(Concat(Header(2, 2), Wave(1, 2, 3, 4), Wave(5, 6, 7, 8), End));
			Drop(f, two);
			Assert.Equal(new short[] { 3, 4 }, f.GetDefInf(2, 0).wave);
			((ComboBox)Get(f, "frameBox")).SelectedIndex = 1;
			((ComboBox)Get(f, "waveBox")).SelectedIndex = 1;
			Assert.Equal(new short[] { 7, 8 }, ((Waveview)Get(f, "cForm")).wave);
			// 開けないもの (フォルダ) は知らせるだけで、表示中のファイルは残る
			string caption = null;
			OnDialog<Form>(() => Drop(f, Path.GetTempPath()), dlg => caption = dlg.Text);
			Assert.Equal("MFER Format", caption);
			Assert.EndsWith(two + "]", f.Text);
			Assert.Equal(new short[] { 7, 8 }, ((Waveview)Get(f, "cForm")).wave);
		}
	}

	[Fact]
	public void LittleEndianDifferenceDataIsSummedInEveryFrame()
	{
		byte[] mfer = Concat(Tag(1, 1), Tag(4, 4, 0), Tag(5, 1), Tag(0x0B, 0, 0, 0xF4, 1), Tag(0x0E, 1, 0), Tag(0x1E, 10, 0xFD, 5, 0x80), Tag(0x1E, 1, 2, 3, 4), End);
		using(MFERForm f = Open(mfer)){
			Waveview w = f.GetDefInf(1, 0);
			Assert.Equal(0.002, w.sampling, 9);
			// The wave bytes are signed 8-bit steps that are summed: 10, then 10-3=7, then 7+5=12,
			// then 12-128=-116.
			Assert.Equal(new short[] { 10, 7, 12, -116 }, w.wave);
			// The second frame restarts the sum at zero, giving 1, 3, 6, 10 rather than continuing
			// from -116.
			Assert.Equal(new short[] { 1, 3, 6, 10 }, f.GetDefInf(1, 1).wave);
		}
	}

	[Fact]
	public void WaveformDrawsSampleKAtKPlusScrollAndHeightOverDvy()
	{
		// With vP 50 and dvy 1, samples 0 to 2 sit at y 10 and samples 3 to 5 at y 90, each at an
		// x equal to its index.
		Waveview w = new Waveview(1) { wave = new short[] { 40, 40, 40, -40, -40, -40 } };
		w.ViewInit(0);
		Func<int, int, Bitmap> draw = (hP, dvy) => {
			Bitmap b = new Bitmap(8, 100);
			using(Graphics g = Graphics.FromImage(b)) w.Waveform(0, g, hP, 50, dvy);
			return b;
		};
		using(Bitmap b = draw(0, 1)){
			Assert.NotEqual(0, b.GetPixel(1, 10).A);
			Assert.NotEqual(0, b.GetPixel(4, 90).A);
			Assert.Equal(0, b.GetPixel(1, 30).A);
		}
		// hP -1 moves each sample one dot left, and dvy 2 halves the height, so the y values
		// become 30 and 70.
		using(Bitmap b = draw(-1, 2)){
			Assert.NotEqual(0, b.GetPixel(0, 30).A);
			Assert.NotEqual(0, b.GetPixel(3, 70).A);
			Assert.Equal(0, b.GetPixel(0, 10).A);
		}
	}

	[Fact]
	public void RulersTickEveryTwentyUvAndMillisecondsAndLeaveThePaintGraphicsUsable()
	{
		using(MFERForm f = Open(Concat(Header(1, 100), Wave(new short[100]), End)))
		using(Bitmap b = new Bitmap(100, 100))
		using(Graphics g = Graphics.FromImage(b)){
			// 5 uV, 500 Hz: 縦は 4 ドット、横は 10 ドットごとに目盛り
			Call(f, "vSclPaint", f, new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
			Assert.NotEqual(0, b.GetPixel(14, 24).A);
			Assert.Equal(0, b.GetPixel(14, 26).A);
			// Clearing here shows that vSclPaint left the passed Graphics usable.
			g.Clear(Color.Transparent);
			Call(f, "hSclPaint", f, new PaintEventArgs(g, new Rectangle(0, 0, 100, 100)));
			Assert.NotEqual(0, b.GetPixel(10, 13).A);
			Assert.Equal(0, b.GetPixel(15, 13).A);
		}
	}

	[Fact]
	public void CsvWritesTickedChannelsOfFrameTwo()
	{
		using(MFERForm f = Open(Concat(Header(2, 3), Wave(1, 2, 3, 4, 5, 6), Lead(0, 1), Lead(1, 2), Wave(7, 8, 9, -1, -2, -3), End))){
			((ComboBox)Get(f, "frameBox")).SelectedIndex = 1;
			string[] rows = Export(f, dlg => ((CheckBox)Get(dlg, "CH2")).Checked = true);
			Assert.Equal(new[] { "Sampling,0.002,sec,Resolution,5,uV", "I,II", "7,-1", "8,-2", "9,-3" }, rows);
		}
	}

	[Fact]
	public void CsvStopsAtRecordEndAndFullStartsAtFirstSample()
	{
		short[] s = Enumerable.Range(0, 2000).Select(i => (short)i).ToArray();
		using(MFERForm f = Open(Concat(Header(1, 2000), Wave(s), End))){
			f.Show();
			Panel wave = (Panel)Get(f, "Wave");
			// The panel clamps the requested 5000, so the start offset is read back rather than
			// assumed.
			wave.AutoScrollPosition = new Point(5000, 0);
			int start = -wave.AutoScrollPosition.X;
			Assert.True(start > 0);
			string[] rows = Export(f, dlg => { });
			// Each sample's value equals its index, so the first data row shows the start offset.
			Assert.Equal(start.ToString(), rows[2]);
			Assert.Equal("1999", rows.Last());
			((CheckBox)Get(f, "fullLen")).Checked = true;
			rows = Export(f, dlg => { });
			// This is all 2000 samples plus the two heading rows.
			Assert.Equal(2002, rows.Length);
			Assert.Equal("0", rows[2]);
			Assert.True(((ComboBox)Get(f, "waveBox")).Enabled && f.Enabled);
		}
	}

	[Fact]
	public void VersionInformationShowsAssemblyVersionUntilOk()
	{
		using(MFERForm f = Open(Concat(Header(1, 1), Wave(9), End))){
			string text = null;
			// OK is clicked inside act, so later ticks find the dialog already closed.
			OnDialog<About>(() => Call(f, "vmItem_Click", f, EventArgs.Empty), dlg => {
				text = string.Join(" ", dlg.Controls.Cast<Control>().Select(c => c.Text));
				((Button)Get(dlg, "okBt")).PerformClick();
			});
			Assert.Contains(typeof(MFERForm).Assembly.GetName().Version.ToString(), text);
		}
	}
}
