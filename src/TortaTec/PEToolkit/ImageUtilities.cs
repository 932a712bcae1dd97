using System;
using System.IO;

namespace TortaTec.PEToolkit
{
	/// <summary>
	/// Reads facts from the headers of PE images.
	/// </summary>
	public sealed class ImageUtilities
	{
		// Can't instantiate me
		private ImageUtilities(){
		}

		// Optional header magic of a 32-bit image
		const ushort PE32_MAGIC = 0x10B;

		// CLI header flags
		const uint COMIMAGE_FLAGS_ILONLY = 0x1;
		const uint COMIMAGE_FLAGS_32BITREQUIRED = 0x2;

		/// <summary>
		/// Returns true if the image needs a 32-bit process: a PE32 image that is native, mixed
		/// (not IL-only) or marked 32-bit required. AnyCPU and PE32+ images return false.
		/// </summary>
		/// <param name="path">Path to the image</param>
		/// <returns>true if the image must run in a 32-bit process</returns>
		public static bool Is32Bit(string path){
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path))){
				Stream stream = reader.BaseStream;

				// DOS header: "MZ", and the PE header's offset at 0x3C
				if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D) throw new BadImageFormatException("No DOS header", path);
				stream.Position = 0x3C;
				stream.Position = reader.ReadInt32();

				// PE signature "PE\0\0", then the COFF header
				if (reader.ReadUInt32() != 0x4550) throw new BadImageFormatException("No PE signature", path);
				reader.ReadUInt16(); // Machine
				int sectionCount = reader.ReadUInt16();
				stream.Position += 12; // TimeDateStamp, PointerToSymbolTable, NumberOfSymbols
				int optionalHeaderSize = reader.ReadUInt16();
				reader.ReadUInt16(); // Characteristics

				// Optional header: PE32+ images run in a 64-bit process whenever one can be had
				long optionalHeader = stream.Position;
				if (reader.ReadUInt16() != PE32_MAGIC) return false;

				// The CLI header is data directory 14; a native image has none
				stream.Position = optionalHeader + 92;
				if (reader.ReadUInt32() <= 14) return true;
				stream.Position = optionalHeader + 96 + 14 * 8;
				uint cliHeaderRva = reader.ReadUInt32();
				if (cliHeaderRva == 0) return true;

				// Find the section that holds the CLI header, to turn its RVA into a file offset
				long sectionTable = optionalHeader + optionalHeaderSize;
				for (int i = 0; i < sectionCount; i++){
					stream.Position = sectionTable + i * 40 + 8;
					uint virtualSize = reader.ReadUInt32();
					uint virtualAddress = reader.ReadUInt32();
					uint rawSize = reader.ReadUInt32();
					uint rawPointer = reader.ReadUInt32();
					if (cliHeaderRva < virtualAddress || cliHeaderRva >= virtualAddress + Math.Max(virtualSize, rawSize)) continue;

					// The CLI header's Flags follow cb, the runtime version and the metadata directory
					stream.Position = rawPointer + (cliHeaderRva - virtualAddress) + 16;
					uint flags = reader.ReadUInt32();
					return (flags & COMIMAGE_FLAGS_ILONLY) == 0 || (flags & COMIMAGE_FLAGS_32BITREQUIRED) != 0;
				}
				throw new BadImageFormatException("CLI header outside every section", path);
			}
		}
	}
}
