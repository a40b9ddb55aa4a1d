/*
 * A frame is a list of RGBWDistributor objects. Imports read a 16-bit distributor count and let
 * each distributor read itself from the stream. Exports write that count followed by each
 * distributor's data into one shared buffer. ExportToLN2LFRM wraps the raw RGBW export in a
 * command built by LEC3Crypter with UseCrypt off, and prefixes an LN2Section sized to that
 * command. RGBWFrameTools.MakeBlack sets every pixel of every strip to 0, 0, 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ValneVio.LEDNET3.LNTFiles.LN2;
using static ValneVio.LEDNET3.LNTFiles.LN2.LN2Structs;
using ValneVio.Performance;
using ValneVio.SystemUtils;


namespace ValneVio.LEDNET3.FrameConstruct
{
	public class RGBWFrame
	{
		List<RGBWDistributor> Ldis = new List<RGBWDistributor>();
		public RGBWFrame()
		{

		}
		
		/// <summary>
		/// Empties both the distributor list and the export buffer.
		/// </summary>
		public void Clear()
		{
			Ldis.Clear();
			resultData.Clear();
		}
		/// <summary>
		/// Distributors, který obsahují množinu Strips
		/// </summary>
		public List<RGBWDistributor> Distributors
		{
			get { return Ldis; }
			set { Ldis = value; }
		}


		public void AddDistributor(RGBWDistributor distr)
		{
			Ldis.Add(distr);
		}



		/// <summary>
		/// Načte rámec formátu LN2
		/// </summary>
		public void ImportFromLN2(Stream s)
		{
			// BinaryReader reads the count as little-endian. The reader is not disposed, so the
			// stream stays open for the distributor reads that follow.
			BinaryReader sr = new BinaryReader(s);
			ushort numOfDistributors = sr.ReadUInt16();
			// More than 32 distributors are rejected before any distributor is read. A count of 0
			// gives an empty frame.
			if (numOfDistributors > 32)
			{
				throw new Exception("Too mach distributors, many of them are not rendered yet");
			}
			for (int d = 0; d < numOfDistributors; d++)
			{
				RGBWDistributor distr = new RGBWDistributor();
				distr.ImportFromLN2(s);

				// Appends to any distributors already held, so call Clear first to replace them.
				Ldis.Add(distr);
			}
		}

		public void ImportFromLNT(Stream s)
		{
			BinaryReader sr = new BinaryReader(s);
			ushort numOfDistributors = sr.ReadUInt16();
			if (numOfDistributors > 32)
			{
				throw new Exception("Too mach distributors, many of them are not rendered yet");
			}
			for (int d = 0; d < numOfDistributors; d++)
			{
				RGBWDistributor distr = new RGBWDistributor();
				distr.ImportFromLNT(s);

				Ldis.Add(distr);
			}
		}
		/// <summary>
		/// Vytvoří ze třídy RGBWFrame výstupní data formátu LN2
		/// </summary>
		public ByteArray ExportToLN2LFRM()
		{
			ByteArray rgbData = ExportRawRGBW();

            LEC3Crypter crpt = new LEC3Crypter() { UseCrypt = false };

			ByteArray crptData = crpt.CreateCRPTCmd(rgbData.ToArray());
			LN2Section ln2Section = new LN2Section();
			// The section length is the size of the command alone and does not include the section
			// header.
			ln2Section.Init(0x4D52464C, (uint)(crptData.UsedLength));
			ByteArray allData = new ByteArray();
			allData.Append(MarshalUtils.ConvertStructureToByte(ln2Section), 0, 0);
			allData.Append(crptData);
			return allData;
		}
		/// <summary>
		/// Vytvoří ze třídy RGBWFrame výstupní surová data formátu LN2
		/// </summary>
		public ByteArray ExportRawRGBW()
		{
			// Every raw export rebuilds the same shared buffer and returns it, so each call
			// overwrites the previous result. ExportToLN2LFRM copies it with ToArray before using
			// it.
			resultData.Clear();
			ushort numOfDistributors = (ushort)Ldis.Count;
			// BitConverter uses host byte order, which matches the little-endian count read by
			// BinaryReader on little-endian machines.
			resultData.Append(BitConverter.GetBytes(numOfDistributors), 0, 0);
			Ldis.ForEach(distr => resultData.Append(distr.ExportToLN2()));
			return resultData;
		}
		/// <summary>
		/// Vytvoří ze třídy RGBWFrame výstupní data formátu LNT
		/// </summary>
		public ByteArray ExportRawRGB()
		{
			resultData.Clear();
			ushort numOfDistributors = (ushort)Ldis.Count;
			resultData.Append(BitConverter.GetBytes(numOfDistributors), 0, 0);
			Ldis.ForEach(distr => resultData.Append(distr.ExportToLNT()));
			return resultData;
		}
		ByteArray resultData = new ByteArray();
	}
	public class RGBWFrameTools
	{
		/// <summary>
		/// Nastaví všechny pixely rámce na černou
		/// </summary>
		public static void MakeBlack(RGBWFrame frame)
		{
			frame.Distributors.ForEach(distr => distr.Strips.ForEach(strip =>
			{
				// Strips with null Pixels are skipped.
				if (strip.Pixels == null)
				{
					return;
				}
				for (int i = 0; i < strip.Pixels.Length; i++)
				{
					strip.Pixels[i].Set(0, 0, 0);
				}
			}));
		}
	}
}
