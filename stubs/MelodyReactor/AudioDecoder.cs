// Stand-in for the audio library's file decoding (MelodyReactor): WAV (PCM 8/16/24/32 bit, float) and AIFF/AIFC
// are read directly, OGG Vorbis through NVorbis, MPEG audio layers 1/2/3 through NLayer. Anything else fails with
// the codec error code the game expects.
using System;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace MelodyReactor
{
	internal class AudioFileException : Exception
	{
		public string Code;

		public AudioFileException(string code, string message) : base(message)
		{
			Code = code;
		}
	}

	internal abstract class AudioDecoder : IDisposable
	{
		public int SampleRate;
		public int Channels;
		/// <summary>PCM samples per channel.</summary>
		public long Length;
		public string Title = "";
		public string Artist = "";

		/// <summary>Reads up to count interleaved samples (a multiple of Channels); returns how many were read.</summary>
		public abstract int Read(float[] buffer, int count);

		public abstract void Dispose();

		public static AudioDecoder Open(string path)
		{
			byte[] head = new byte[12];

			try
			{
				using (FileStream fs = File.OpenRead(path))
				{
					fs.Read(head, 0, head.Length);
				}
			}
			catch (Exception e)
			{
				throw new AudioFileException("BASS_ERROR_FILEOPEN", "Can't open the file: " + e.Message);
			}

			string magic = Encoding.ASCII.GetString(head, 0, 4);
			string form = Encoding.ASCII.GetString(head, 8, 4);
			string extension = Path.GetExtension(path).ToLowerInvariant();
			bool isMpeg = magic.StartsWith("ID3") || (head[0] == 0xFF && (head[1] & 0xE0) == 0xE0)
				|| extension == ".mp3" || extension == ".mp2" || extension == ".mp1";
			AudioDecoder decoder = null;

			try
			{
				if (magic == "RIFF" && form == "WAVE")
				{
					decoder = new PcmFileDecoder(path, false);
				}
				else if (magic == "FORM" && (form == "AIFF" || form == "AIFC"))
				{
					decoder = new PcmFileDecoder(path, true);
				}
				else if (magic == "OggS")
				{
					decoder = OpenVorbis(path);
				}
				else if (isMpeg)
				{
					decoder = new MpegDecoder(path);
				}
			}
			catch (AudioFileException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new AudioFileException("BASS_ERROR_FILEFORM", "Unsupported or damaged file: " + e.Message);
			}

			if (decoder == null)
			{
				throw new AudioFileException("BASS_ERROR_CODEC", "No decoder for this file format");
			}

			if (decoder.SampleRate <= 0 || decoder.Channels <= 0 || decoder.Length <= 0)
			{
				decoder.Dispose();
				throw new AudioFileException("BASS_ERROR_FILEFORM", "The file holds no audio");
			}

			return decoder;
		}

		private static AudioDecoder OpenVorbis(string path)
		{
			try
			{
				return new VorbisDecoder(path);
			}
			catch (Exception e)
			{
				// An Ogg stream NVorbis does not read (Opus, FLAC, ...)
				throw new AudioFileException("BASS_ERROR_CODEC", "No decoder for this Ogg stream: " + e.Message);
			}
		}

		/// <summary>
		/// Decodes into mono (channels mixed), up to mono.Length samples; missing ones stay 0. After each block,
		/// decoded gets the count so far and returns false to stop.
		/// </summary>
		public void DecodeMono(float[] mono, Func<long, bool> decoded)
		{
			float[] buffer = new float[4096 * Channels];
			long position = 0;

			while (position < mono.Length)
			{
				int read = Read(buffer, (int)Math.Min(buffer.Length, (mono.Length - position) * Channels));

				if (read <= 0)
				{
					break;
				}

				for (int i = 0; i + Channels <= read; i += Channels)
				{
					float sum = 0;

					for (int c = 0; c < Channels; c++)
					{
						sum += buffer[i + c];
					}

					mono[position++] = sum / Channels;
				}

				if (!decoded(position))
				{
					break;
				}
			}
		}
	}

	internal class VorbisDecoder : AudioDecoder
	{
		private VorbisReader reader;

		public VorbisDecoder(string path)
		{
			reader = new VorbisReader(path);
			SampleRate = reader.SampleRate;
			Channels = reader.Channels;
			Length = reader.TotalSamples;
			Title = reader.Tags.Title ?? "";
			Artist = reader.Tags.Artist ?? "";
		}

		public override int Read(float[] buffer, int count)
		{
			return reader.ReadSamples(buffer, 0, count);
		}

		public override void Dispose()
		{
			reader.Dispose();
		}
	}

	internal class MpegDecoder : AudioDecoder
	{
		private MpegFile file;

		public MpegDecoder(string path)
		{
			file = new MpegFile(path);
			SampleRate = file.SampleRate;
			Channels = file.Channels;
			// NLayer counts its length in bytes of 32-bit float samples
			Length = file.Length / (sizeof(float) * Math.Max(1, Channels));
			ReadTags(path);
		}

		public override int Read(float[] buffer, int count)
		{
			return file.ReadSamples(buffer, 0, count);
		}

		public override void Dispose()
		{
			file.Dispose();
		}

		/// <summary>Title and artist from an ID3v2 tag at the start, else from an ID3v1 tag at the end.</summary>
		private void ReadTags(string path)
		{
			using (FileStream fs = File.OpenRead(path))
			{
				byte[] header = new byte[10];

				if (fs.Read(header, 0, 10) == 10 && header[0] == 'I' && header[1] == 'D' && header[2] == '3')
				{
					int version = header[3];
					int size = (header[6] << 21) | (header[7] << 14) | (header[8] << 7) | header[9];
					byte[] tag = new byte[size];
					size = fs.Read(tag, 0, size);
					int idLength = version == 2 ? 3 : 4;
					int position = 0;

					while (position + idLength * 2 <= size && tag[position] != 0)
					{
						string id = Encoding.ASCII.GetString(tag, position, idLength);
						int frameSize;

						if (version == 2)
						{
							frameSize = (tag[position + 3] << 16) | (tag[position + 4] << 8) | tag[position + 5];
						}
						else if (version == 4)
						{
							frameSize = (tag[position + 4] << 21) | (tag[position + 5] << 14) | (tag[position + 6] << 7) | tag[position + 7];
						}
						else
						{
							frameSize = (tag[position + 4] << 24) | (tag[position + 5] << 16) | (tag[position + 6] << 8) | tag[position + 7];
						}

						int dataStart = position + (version == 2 ? 6 : 10);

						if (frameSize <= 0 || dataStart + frameSize > size)
						{
							break;
						}

						if (id == "TIT2" || id == "TT2")
						{
							Title = ReadId3Text(tag, dataStart, frameSize);
						}
						else if (id == "TPE1" || id == "TP1")
						{
							Artist = ReadId3Text(tag, dataStart, frameSize);
						}

						position = dataStart + frameSize;
					}
				}

				if (Title.Length == 0 && fs.Length >= 128)
				{
					byte[] v1 = new byte[128];
					fs.Seek(-128, SeekOrigin.End);
					fs.Read(v1, 0, 128);

					if (v1[0] == 'T' && v1[1] == 'A' && v1[2] == 'G')
					{
						Title = Encoding.GetEncoding(28591).GetString(v1, 3, 30).TrimEnd('\0', ' ');
						Artist = Encoding.GetEncoding(28591).GetString(v1, 33, 30).TrimEnd('\0', ' ');
					}
				}
			}
		}

		private static string ReadId3Text(byte[] data, int start, int length)
		{
			Encoding encoding;

			switch (data[start])
			{
				case 1: encoding = Encoding.Unicode; break;
				case 2: encoding = Encoding.BigEndianUnicode; break;
				case 3: encoding = Encoding.UTF8; break;
				default: encoding = Encoding.GetEncoding(28591); break;
			}

			start++;
			length--;

			// UTF-16 with a byte order mark
			if (data[start - 1] == 1 && length >= 2)
			{
				if (data[start] == 0xFE && data[start + 1] == 0xFF)
				{
					encoding = Encoding.BigEndianUnicode;
				}

				if ((data[start] == 0xFE && data[start + 1] == 0xFF) || (data[start] == 0xFF && data[start + 1] == 0xFE))
				{
					start += 2;
					length -= 2;
				}
			}

			return encoding.GetString(data, start, length).TrimEnd('\0', ' ');
		}
	}

	/// <summary>Uncompressed WAV (RIFF, little-endian) and AIFF/AIFC (big-endian) files.</summary>
	internal class PcmFileDecoder : AudioDecoder
	{
		private FileStream stream;
		private long dataStart;
		private long position;
		private int bits;
		private bool isFloat;
		private bool bigEndian;
		private bool unsigned8;
		private byte[] bytes = new byte[0];

		public PcmFileDecoder(string path, bool aiff)
		{
			stream = File.OpenRead(path);

			try
			{
				if (aiff)
				{
					ReadAiffHeader();
				}
				else
				{
					ReadWaveHeader();
				}
			}
			catch
			{
				stream.Dispose();
				throw;
			}

			if (bits != 8 && bits != 16 && bits != 24 && bits != 32 && !(isFloat && bits == 64) || (isFloat && bits < 32))
			{
				stream.Dispose();
				throw new AudioFileException("BASS_ERROR_CODEC", "Unsupported sample format (" + bits + " bits)");
			}

			stream.Position = dataStart;
		}

		private void ReadWaveHeader()
		{
			BinaryReader reader = new BinaryReader(stream);
			long dataSize = -1;
			int formatTag = 0;
			stream.Position = 12;

			while (stream.Position + 8 <= stream.Length)
			{
				string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
				long size = reader.ReadUInt32();
				long next = stream.Position + size + (size & 1);

				if (id == "fmt ")
				{
					formatTag = reader.ReadUInt16();
					Channels = reader.ReadUInt16();
					SampleRate = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadUInt16();
					bits = reader.ReadUInt16();

					// WAVE_FORMAT_EXTENSIBLE: the real format is at the start of the sub-format GUID
					if (formatTag == 0xFFFE && size >= 40)
					{
						reader.ReadBytes(8);
						formatTag = reader.ReadUInt16();
					}
				}
				else if (id == "data")
				{
					dataStart = stream.Position;
					dataSize = Math.Min(size, stream.Length - dataStart);
				}
				else if (id == "LIST" && size >= 4 && Encoding.ASCII.GetString(reader.ReadBytes(4)) == "INFO")
				{
					while (stream.Position + 8 <= Math.Min(next, stream.Length))
					{
						string infoID = Encoding.ASCII.GetString(reader.ReadBytes(4));
						int infoSize = reader.ReadInt32();
						string text = Encoding.UTF8.GetString(reader.ReadBytes(infoSize)).TrimEnd('\0', ' ');
						stream.Position += infoSize & 1;

						if (infoID == "INAM")
						{
							Title = text;
						}
						else if (infoID == "IART")
						{
							Artist = text;
						}
					}
				}

				stream.Position = next;
			}

			if (formatTag != 1 && formatTag != 3)
			{
				throw new AudioFileException("BASS_ERROR_CODEC", "Unsupported WAV encoding (format " + formatTag + ")");
			}

			if (dataSize < 0 || Channels <= 0)
			{
				throw new AudioFileException("BASS_ERROR_FILEFORM", "No audio data in the WAV file");
			}

			isFloat = formatTag == 3;
			unsigned8 = true;
			Length = dataSize / Math.Max(1, bits / 8 * Channels);
		}

		private void ReadAiffHeader()
		{
			BinaryReader reader = new BinaryReader(stream);
			long frames = 0;
			string compression = "NONE";
			stream.Position = 8;
			bool aifc = Encoding.ASCII.GetString(reader.ReadBytes(4)) == "AIFC";

			while (stream.Position + 8 <= stream.Length)
			{
				string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
				long size = ReadBigEndian(reader.ReadBytes(4));
				long next = stream.Position + size + (size & 1);

				if (id == "COMM")
				{
					Channels = (int)ReadBigEndian(reader.ReadBytes(2));
					frames = ReadBigEndian(reader.ReadBytes(4));
					bits = (int)ReadBigEndian(reader.ReadBytes(2));
					byte[] rate = reader.ReadBytes(10);
					int exponent = ((rate[0] & 0x7F) << 8) | rate[1];
					ulong mantissa = 0;

					for (int i = 2; i < 10; i++)
					{
						mantissa = (mantissa << 8) | rate[i];
					}

					SampleRate = (int)Math.Round(mantissa * Math.Pow(2, exponent - 16383 - 63));

					if (aifc)
					{
						compression = Encoding.ASCII.GetString(reader.ReadBytes(4));
					}
				}
				else if (id == "SSND")
				{
					long offset = ReadBigEndian(reader.ReadBytes(4));
					reader.ReadBytes(4);
					dataStart = stream.Position + offset;
				}
				else if (id == "NAME" || id == "AUTH")
				{
					string text = Encoding.ASCII.GetString(reader.ReadBytes((int)size)).TrimEnd('\0', ' ');

					if (id == "NAME")
					{
						Title = text;
					}
					else
					{
						Artist = text;
					}
				}

				stream.Position = next;
			}

			switch (compression)
			{
				case "NONE":
				case "twos":
					bigEndian = true;
					break;
				case "sowt":
					break;
				case "fl32":
				case "FL32":
				case "fl64":
				case "FL64":
					bigEndian = true;
					isFloat = true;
					break;
				default:
					throw new AudioFileException("BASS_ERROR_CODEC", "Unsupported AIFC compression \"" + compression + "\"");
			}

			if (dataStart == 0 || Channels <= 0)
			{
				throw new AudioFileException("BASS_ERROR_FILEFORM", "No audio data in the AIFF file");
			}

			Length = Math.Min(frames, (stream.Length - dataStart) / Math.Max(1, bits / 8 * Channels));
		}

		private static long ReadBigEndian(byte[] data)
		{
			long value = 0;

			for (int i = 0; i < data.Length; i++)
			{
				value = (value << 8) | data[i];
			}

			return value;
		}

		public override int Read(float[] buffer, int count)
		{
			int bytesPerSample = bits / 8;
			count = (int)Math.Min(count, (Length - position) * Channels);

			if (bytes.Length < count * bytesPerSample)
			{
				bytes = new byte[count * bytesPerSample];
			}

			int read = 0;

			while (read < count * bytesPerSample)
			{
				int n = stream.Read(bytes, read, count * bytesPerSample - read);

				if (n <= 0)
				{
					break;
				}

				read += n;
			}

			count = read / bytesPerSample / Channels * Channels;

			for (int i = 0; i < count; i++)
			{
				int o = i * bytesPerSample;

				if (isFloat)
				{
					if (bigEndian)
					{
						Array.Reverse(bytes, o, bytesPerSample);
					}

					buffer[i] = bits == 32 ? BitConverter.ToSingle(bytes, o) : (float)BitConverter.ToDouble(bytes, o);
					continue;
				}

				long raw = 0;

				for (int b = 0; b < bytesPerSample; b++)
				{
					raw |= (long)bytes[o + (bigEndian ? bytesPerSample - 1 - b : b)] << (8 * b);
				}

				switch (bits)
				{
					case 8: buffer[i] = (unsigned8 ? raw - 128 : (sbyte)raw) / 128f; break;
					case 16: buffer[i] = (short)raw / 32768f; break;
					case 24: buffer[i] = ((int)(raw << 8) >> 8) / 8388608f; break;
					default: buffer[i] = (int)raw / 2147483648f; break;
				}
			}

			position += count / Channels;

			return count;
		}

		public override void Dispose()
		{
			stream.Dispose();
		}
	}
}
