// Stand-in for the tar_cs library: TarWriter and TarReader as the mod upload and mod loading code call them,
// handing the tar work to SharpZipLib's tar streams.
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;

namespace tar_cs
{
	/// <summary>Tar entry type flags.</summary>
	public enum EntryType : byte
	{
		File = (byte)'0',
		HardLink = (byte)'1',
		SymLink = (byte)'2',
		CharDevice = (byte)'3',
		BlockDevice = (byte)'4',
		Directory = (byte)'5',
		Fifo = (byte)'6',
	}

	public class TarHeader
	{
		public string FileName;
		public EntryType EntryType;
	}

	/// <summary>Writes entries to a tar stream; disposing writes the end of the archive and leaves the stream open.</summary>
	public class TarWriter : IDisposable
	{
		private readonly TarOutputStream tar;

		public TarWriter(Stream writeStream)
		{
			tar = new TarOutputStream(writeStream, Encoding.UTF8) { IsStreamOwner = false };
		}

		public void Write(Stream data, long dataSizeInBytes, string name)
		{
			TarEntry entry = TarEntry.CreateTarEntry(name);
			entry.Size = dataSizeInBytes;
			tar.PutNextEntry(entry);
			data.CopyTo(tar);
			tar.CloseEntry();
		}

		public void Dispose()
		{
			tar.Dispose();
		}
	}

	/// <summary>Reads a tar stream entry by entry: MoveNext goes to the next entry, Read copies its data out.</summary>
	public class TarReader
	{
		private readonly TarInputStream tar;

		public TarHeader FileInfo { get; private set; }

		public TarReader(Stream tarredData)
		{
			tar = new TarInputStream(tarredData, Encoding.UTF8) { IsStreamOwner = false };
		}

		/// <summary>Moves to the next entry, past the data of this one if it was not read; false at the end.</summary>
		public bool MoveNext(bool skipData)
		{
			TarEntry entry = tar.GetNextEntry();
			if (entry == null)
				return false;
			byte flag = entry.TarHeader.TypeFlag;
			FileInfo = new TarHeader { FileName = entry.Name, EntryType = (EntryType)(flag == 0 ? (byte)'0' : flag) };
			return true;
		}

		public void Read(Stream dataDestination)
		{
			tar.CopyEntryContents(dataDestination);
		}
	}
}
