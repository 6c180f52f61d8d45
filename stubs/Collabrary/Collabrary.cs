// Stand-in for the Collabrary camera and photo library, written from the calls the camera module
// makes. The camera is a plain stand-in for the device: it delivers the image files of the folder
// named by the environment setting CAMBIENCE_CAMERA, in name order and looping, at FrameRate, on
// the thread that set FrameRate (the UI thread in the program). The photo and JPEG operations do
// the real work on System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Collabrary
{
	public enum PhotoCopyStyle
	{
		styleAsIs
	}

	public delegate void CapturedEventHandler(IPhoto Frame);
	public delegate void DeviceChangedEventHandler(bool Connected);

	public interface IPhoto
	{
		int Width { get; }
		int Height { get; }
		IntPtr Hbitmap { get; }
		IPhoto Copy(int x, int y, int width, int height, PhotoCopyStyle style);
		void Paste(IPhoto source, int x, int y, float alpha);
		void Flip(bool vertical, bool horizontal);
		void Subtract(IPhoto other, object unused1, object unused2);
	}

	public interface Photo : IPhoto
	{
		void Resize(int width, int height, bool smooth);
		void PasteBitmapData(int scan0, int width, int height, int stride);
	}

	/// <summary>
	/// A picture held as a 32 bpp bitmap; a new one is empty (0x0) until something is pasted.
	/// </summary>
	public class PhotoClass : Photo
	{
		internal Bitmap bitmap;
		IntPtr hbitmap = IntPtr.Zero;

		public PhotoClass()
		{
		}

		~PhotoClass()
		{
			Changed();
		}

		internal PhotoClass(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public int Width { get { return bitmap == null ? 0 : bitmap.Width; } }
		public int Height { get { return bitmap == null ? 0 : bitmap.Height; } }

		/// <summary>
		/// The photo's own bitmap handle: made on first use, freed when the picture changes or the
		/// photo goes.
		/// </summary>
		public IntPtr Hbitmap
		{
			get
			{
				if (hbitmap == IntPtr.Zero) hbitmap = bitmap.GetHbitmap();
				return hbitmap;
			}
		}

		void Changed()
		{
			if (hbitmap != IntPtr.Zero) GdipDisposeImage(hbitmap);
			hbitmap = IntPtr.Zero;
		}

		// Under Mono a bitmap handle is a GDI+ image.
		[DllImport("gdiplus.dll")]
		static extern int GdipDisposeImage(IntPtr image);

		public IPhoto Copy(int x, int y, int width, int height, PhotoCopyStyle style)
		{
			if (width <= 0 || height <= 0) return new PhotoClass();
			return new PhotoClass(bitmap.Clone(new Rectangle(x, y, width, height), PixelFormat.Format32bppArgb));
		}

		/// <summary>
		/// Draws source at (x,y) with the given opacity; an empty photo takes the source whole.
		/// </summary>
		public void Paste(IPhoto source, int x, int y, float alpha)
		{
			Bitmap src = ((PhotoClass)source).bitmap;
			if (src == null) return;
			Changed();
			if (bitmap == null)
			{
				bitmap = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
				alpha = 1f;
			}
			ColorMatrix cm = new ColorMatrix();
			cm.Matrix33 = alpha;
			using (ImageAttributes ia = new ImageAttributes())
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				ia.SetColorMatrix(cm);
				g.DrawImage(src, new Rectangle(x, y, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel, ia);
			}
		}

		public void Flip(bool vertical, bool horizontal)
		{
			Changed();
			// libgdiplus leaves a bitmap that has been drawn into unflipped; a copy of it flips.
			bitmap = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format32bppArgb);
			if (vertical && horizontal) bitmap.RotateFlip(RotateFlipType.RotateNoneFlipXY);
			else if (vertical) bitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
			else if (horizontal) bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
		}

		/// <summary>
		/// Replaces each colour channel by its absolute difference from the other photo's.
		/// </summary>
		public void Subtract(IPhoto other, object unused1, object unused2)
		{
			byte[] a = Bits(bitmap), b = Bits(((PhotoClass)other).bitmap);
			if (a.Length != b.Length) throw new ArgumentException("The photos differ in size.");
			Changed();
			for (int i = 0; i < a.Length; i++)
				if (i % 4 != 3) a[i] = (byte)Math.Abs(a[i] - b[i]);
			BitmapData bd = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(a, 0, bd.Scan0, a.Length);
			bitmap.UnlockBits(bd);
		}

		static byte[] Bits(Bitmap b)
		{
			BitmapData bd = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			byte[] bits = new byte[bd.Stride * b.Height];
			Marshal.Copy(bd.Scan0, bits, 0, bits.Length);
			b.UnlockBits(bd);
			return bits;
		}

		public void Resize(int width, int height, bool smooth)
		{
			Changed();
			Bitmap resized = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			if (bitmap != null)
				using (Graphics g = Graphics.FromImage(resized))
					g.DrawImage(bitmap, 0, 0, width, height);
			bitmap = resized;
		}

		public void PasteBitmapData(int scan0, int width, int height, int stride)
		{
			Changed();
			using (Bitmap b = new Bitmap(width, height, stride, PixelFormat.Format24bppRgb, new IntPtr(scan0)))
				bitmap = b.Clone(new Rectangle(0, 0, width, height), PixelFormat.Format32bppArgb);
		}
	}

	/// <summary>
	/// Encoded bytes, as JPEG.Compress returns them.
	/// </summary>
	public class Buffer
	{
		byte[] bytes;

		internal Buffer(byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] Bytes { get { return bytes; } }
	}

	public interface JPEG
	{
		Buffer Compress(IPhoto photo);
	}

	public class JPEGClass : JPEG
	{
		public Buffer Compress(IPhoto photo)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				((PhotoClass)photo).bitmap.Save(ms, ImageFormat.Jpeg);
				return new Buffer(ms.ToArray());
			}
		}
	}

	/// <summary>
	/// The camera device. Connected while the folder named by CAMBIENCE_CAMERA exists; each tick
	/// delivers its next file as a frame.
	/// </summary>
	public class Camera
	{
		public event CapturedEventHandler Captured;
		public event DeviceChangedEventHandler DeviceChanged;

		System.Windows.Forms.Timer timer;
		float framerate;
		int next;
		int width = 160, height = 120;

		static string Folder { get { return Environment.GetEnvironmentVariable("CAMBIENCE_CAMERA"); } }

		public bool Connected { get { return Directory.Exists(Folder); } }
		public int Width { get { return width; } }
		public int Height { get { return height; } }

		/// <summary>
		/// Frames a second; 0 stops capture.
		/// </summary>
		public float FrameRate
		{
			get { return framerate; }
			set
			{
				framerate = value;
				if (timer != null) timer.Dispose();
				timer = null;
				if (value <= 0) return;
				timer = new System.Windows.Forms.Timer();
				timer.Interval = Math.Max(1, (int)(1000 / value));
				timer.Tick += new EventHandler(timer_Tick);
				timer.Start();
			}
		}

		void timer_Tick(object sender, EventArgs e)
		{
			if (!Connected) return;
			string[] files = Directory.GetFiles(Folder);
			if (files.Length == 0) return;
			Array.Sort(files, StringComparer.Ordinal);
			Bitmap frame;
			using (Image image = Image.FromFile(files[next++ % files.Length]))
				frame = new Bitmap(image);
			width = frame.Width;
			height = frame.Height;
			if (Captured != null) Captured(new PhotoClass(frame));
		}
	}
}
