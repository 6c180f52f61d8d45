// Stand-in for Managed DirectX: reads the header of a RIFF/WAVE file (format chunk and data
// length) for the DirectSound buffer and the AudioVideoPlayback stand-ins. No sample is decoded.
using System;
using System.IO;
using System.Text;
using Microsoft.DirectX.DirectSound;

namespace Microsoft.DirectX
{
	internal static class WaveFile
	{
		/// <summary>
		/// Reads the "fmt " chunk and the length of the "data" chunk; throws InvalidDataException
		/// when the file is not a WAVE file.
		/// </summary>
		internal static WaveFormat Read(string fileName, out int dataBytes)
		{
			using(BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
			{
				if(r.BaseStream.Length < 12 || ReadId(r) != "RIFF")
					throw new InvalidDataException(fileName + " is not a RIFF file.");
				r.ReadInt32();
				if(ReadId(r) != "WAVE")
					throw new InvalidDataException(fileName + " is not a WAVE file.");

				WaveFormat format = new WaveFormat();
				bool hasFormat = false;
				while(r.BaseStream.Position + 8 <= r.BaseStream.Length)
				{
					string id = ReadId(r);
					int size = r.ReadInt32();
					long next = r.BaseStream.Position + size + (size & 1);
					if(id == "fmt ")
					{
						r.ReadInt16(); // format tag
						format.Channels = r.ReadInt16();
						format.SamplesPerSecond = r.ReadInt32();
						format.AverageBytesPerSecond = r.ReadInt32();
						format.BlockAlign = r.ReadInt16();
						hasFormat = true;
					}
					else if(id == "data")
					{
						if(!hasFormat || format.Channels < 1 || format.BlockAlign < 1 || format.SamplesPerSecond < 1 || format.AverageBytesPerSecond < 1)
							throw new InvalidDataException(fileName + " has no usable format chunk before its data.");
						// A data chunk cut short by the end of the file holds only what is there.
						dataBytes = (int)Math.Min(size, r.BaseStream.Length - r.BaseStream.Position);
						dataBytes -= dataBytes % format.BlockAlign;
						return format;
					}
					r.BaseStream.Position = next;
				}
				throw new InvalidDataException(fileName + " has no data chunk.");
			}
		}

		private static string ReadId(BinaryReader r)
		{
			return Encoding.ASCII.GetString(r.ReadBytes(4));
		}
	}
}
