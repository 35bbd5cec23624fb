using System;

internal sealed class DeflateTables
{
	internal static HuffmanCode[] FixedLiteralNodes;

	internal static HuffmanCode[] FixedDistanceNodes;

	internal static HuffmanTreePair FixedTrees;

	internal static readonly int[] CodeLengthOrder;

	internal static readonly int[] LengthBases;

	internal static readonly int[] LengthExtraBits;

	internal static readonly int[] DistanceBases;

	internal static readonly int[] DistanceExtraBits;

	static DeflateTables()
	{
		FixedLiteralNodes = new HuffmanCode[288];
		FixedDistanceNodes = new HuffmanCode[32];

		CodeLengthOrder = new int[19] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

		LengthBases = new int[29]
		{
			3, 4, 5, 6, 7, 8, 9, 10, 11, 13,
			15, 17, 19, 23, 27, 31, 35, 43, 51, 59,
			67, 83, 99, 115, 131, 163, 195, 227, 258
		};

		LengthExtraBits = new int[29];
		int extra = 0;
		for (int i = 8; i < 28; i++)
		{
			if (i % 4 == 0)
			{
				extra++;
			}
			LengthExtraBits[i] = extra;
		}

		DistanceBases = new int[30]
		{
			1, 2, 3, 4, 5, 7, 9, 13, 17, 25,
			33, 49, 65, 97, 129, 193, 257, 385, 513, 769,
			1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
		};

		DistanceExtraBits = new int[30];
		extra = 0;
		for (int i = 4; i < 30; i++)
		{
			if (i % 2 == 0)
			{
				extra++;
			}
			DistanceExtraBits[i] = extra;
		}

		for (int i = 0; i <= 143; i++)
		{
			FixedLiteralNodes[i].Code = 48 + i;
			FixedLiteralNodes[i].Length = 8;
		}
		for (int i = 144; i <= 255; i++)
		{
			FixedLiteralNodes[i].Code = 400 + i - 144;
			FixedLiteralNodes[i].Length = 9;
		}
		for (int i = 256; i <= 279; i++)
		{
			FixedLiteralNodes[i].Code = i - 256;
			FixedLiteralNodes[i].Length = 7;
		}
		for (int i = 280; i <= 287; i++)
		{
			FixedLiteralNodes[i].Code = 192 + i - 280;
			FixedLiteralNodes[i].Length = 8;
		}
		for (int i = 0; i <= 31; i++)
		{
			FixedDistanceNodes[i].Code = i;
			FixedDistanceNodes[i].Length = 5;
		}

		FixedTrees = CreateTreePair(FixedLiteralNodes, FixedDistanceNodes);
	}

	internal static int DotProduct(int[] a, int[] b)
	{
		int result = 0;
		for (int i = 0; i < a.Length; i++)
		{
			result += a[i] * b[i];
		}
		return result;
	}

	internal static int WeightedCost(int[] a, int[] b)
	{
		int result = 0;
		for (int i = 0; i < a.Length; i++)
		{
			result += a[i] * FixedLiteralNodes[i].Length;
		}
		for (int i = 0; i < b.Length; i++)
		{
			result += b[i] * FixedDistanceNodes[i].Length;
		}
		return result;
	}

	internal static HuffmanCode[] BuildNodes(int[] lengths)
	{
		HuffmanCode[] array = new HuffmanCode[lengths.Length];
		for (int i = 0; i < lengths.Length; i++)
		{
			array[i].Length = lengths[i];
		}
		AssignCodeLengths(array);
		return array;
	}

	internal static void AssignCodeLengths(HuffmanCode[] nodes)
	{
		int maxLength = nodes[0].Length;
		for (int i = 1; i < nodes.Length; i++)
		{
			if (maxLength < nodes[i].Length)
			{
				maxLength = nodes[i].Length;
			}
		}

		int[] lengthCounts = new int[maxLength + 1];
		for (int i = 0; i < nodes.Length; i++)
		{
			lengthCounts[nodes[i].Length]++;
		}

		int[] nextCode = new int[maxLength + 1];
		int code = 0;
		lengthCounts[0] = 0;
		for (int bits = 1; bits <= maxLength; bits++)
		{
			code = (code + lengthCounts[bits - 1]) << 1;
			nextCode[bits] = code;
		}

		for (int i = 0; i < nodes.Length; i++)
		{
			int length = nodes[i].Length;
			if (length != 0)
			{
				nodes[i].Code = nextCode[length];
				nextCode[length]++;
			}
		}
	}

	internal static HuffmanTreePair CreateTreePair(HuffmanCode[] literals, HuffmanCode[] distances)
	{
		return new HuffmanTreePair
		{
			Literal = BuildSymbolTree(literals),
			Distance = BuildSymbolTree(distances)
		};
	}

	internal static HuffmanNode BuildSymbolTree(HuffmanCode[] nodes)
	{
		SymbolEntry[] entries = new SymbolEntry[nodes.Length];
		int count = 0;
		for (int i = 0; i < nodes.Length; i++)
		{
			if (nodes[i].Length > 0)
			{
				SymbolEntry entry = default(SymbolEntry);
				entry.Node = nodes[i];
				entry.Code = (ushort)i;
				entries[count++] = entry;
			}
		}
		return BuildSubtree(entries, count, 0, 0);
	}

	private static HuffmanNode BuildSubtree(SymbolEntry[] entries, int count, int prefix, int depth)
	{
		SymbolEntry[] zeros = new SymbolEntry[count];
		SymbolEntry[] ones = new SymbolEntry[count];
		HuffmanNode node = new HuffmanNode();
		node.IsLeaf = false;
		int onesCount = 0;
		int zerosCount = 0;
		for (int i = 0; i < count; i++)
		{
			SymbolEntry entry = entries[i];
			if (entry.Node.Length == depth && entry.Node.Code == prefix)
			{
				node.IsLeaf = true;
				node.Symbol = entry.Code;
				continue;
			}
			if (((entry.Node.Code >> (entry.Node.Length - depth - 1)) & 1) != 0)
			{
				ones[onesCount++] = entry;
			}
			else
			{
				zeros[zerosCount++] = entry;
			}
		}
		if (!node.IsLeaf)
		{
			if (zerosCount > 0)
			{
				node.Left = BuildSubtree(zeros, zerosCount, prefix << 1, depth + 1);
			}
			if (onesCount > 0)
			{
				node.Right = BuildSubtree(ones, onesCount, (prefix << 1) | 1, depth + 1);
			}
		}
		return node;
	}

	internal static void GetLengthSymbolInfo(int symbol, out int baseLength, out int extraBits)
	{
		baseLength = LengthBases[symbol - 257];
		extraBits = LengthExtraBits[symbol - 257];
	}

	internal static void GetLengthCode(int length, out int symbol, out int extraValue, out int extraBits)
	{
		int index = Array.BinarySearch(LengthBases, length);
		if (index < 0)
		{
			index = ~index - 1;
		}
		symbol = index + 257;
		extraValue = length - LengthBases[index];
		extraBits = LengthExtraBits[index];
	}

	internal static void GetDistanceCode(int distance, out int symbol, out int extraValue, out int extraBits)
	{
		int index = Array.BinarySearch(DistanceBases, distance);
		if (index < 0)
		{
			index = ~index - 1;
		}
		symbol = index;
		extraValue = distance - DistanceBases[index];
		extraBits = DistanceExtraBits[index];
	}

	internal static int[] LimitLengths(int[] frequencies, int maxBits)
	{
		return DeflateTables.HuffmanBuilder.BuildLimitedLengths(frequencies, maxBits);
	}

	internal static int[] LimitLengths15(int[] frequencies)
	{
		return DeflateTables.HuffmanBuilder.BuildLimitedLengths(frequencies, 15);
	}

	internal static int CodeLengthRepeatBits(int symbol)
	{
		switch (symbol)
		{
		case 16:
			return 2;
		case 17:
			return 3;
		case 18:
			return 7;
		default:
			return 0;
		}
	}

	internal static int[] RunLengthEncode(int[] lengths, int offset, int length)
	{
		IntList list = new IntList();
		int i = 0;
		while (i < length)
		{
			if (lengths[offset + i] == 0)
			{
				int run = 0;
				do
				{
					run++;
				}
				while (i + run < length && run < 138 && lengths[offset + i + run] == 0);

				if (run < 3)
				{
					if (run >= 1)
					{
						list.Add(0);
					}
					if (run >= 2)
					{
						list.Add(0);
					}
				}
				else if (run < 11)
				{
					list.Add(17);
					list.Add(run - 3);
				}
				else
				{
					list.Add(18);
					list.Add(run - 11);
				}
				i += run;
			}
			else
			{
				int value = lengths[offset + i++];
				list.Add(value);
				int repeat = 0;
				while (i + repeat < length && repeat < 6 && lengths[offset + i + repeat] == value)
				{
					repeat++;
				}
				if (repeat >= 3)
				{
					list.Add(16);
					list.Add(repeat - 3);
					i += repeat;
				}
			}
		}
		return list.ToArray();
	}

	public DeflateTables()
	{
	}

	private sealed class HuffmanBuilder
	{
		internal static int[] BuildLimitedLengths(int[] frequencies, int maxBits)
		{
			int[] indices = new int[frequencies.Length];
			int[] sorted = new int[frequencies.Length];
			for (int i = 0; i < indices.Length; i++)
			{
				indices[i] = i;
			}
			Array.Copy(frequencies, sorted, frequencies.Length);
			Array.Sort(sorted, indices);

			int first = 0;
			while (first < sorted.Length && sorted[first] == 0)
			{
				first++;
			}

			int[] nonZero = new int[sorted.Length - first];
			Array.Copy(sorted, first, nonZero, 0, nonZero.Length);

			int[] lengths;
			if (nonZero.Length == 0)
			{
				lengths = new int[0];
			}
			else if (nonZero.Length == 1)
			{
				lengths = new int[1] { 1 };
			}
			else
			{
				lengths = PackageMerge(nonZero, maxBits);
			}

			int[] result = new int[frequencies.Length];
			for (int i = 0; i < lengths.Length; i++)
			{
				result[indices[i + first]] = lengths[i];
			}
			return result;
		}

		private static int[] PackageMerge(int[] frequencies, int maxBits)
		{
			int symbolCount = frequencies.Length;
			int[][] levels = new int[maxBits][];
			levels[0] = frequencies;

			int[] packages = new int[frequencies.Length / 2];
			for (int i = 0; i < packages.Length; i++)
			{
				packages[i] = frequencies[i * 2] + frequencies[i * 2 + 1];
			}

			for (int level = 1; level < maxBits; level++)
			{
				int[] merged = MergeSorted(packages, frequencies);
				levels[level] = merged;
				packages = new int[merged.Length / 2];
				for (int i = 0; i < packages.Length; i++)
				{
					packages[i] = merged[i * 2] + merged[i * 2 + 1];
				}
			}

			int[] lengths = new int[symbolCount];
			int count = symbolCount - 1;
			for (int level = maxBits - 1; level >= 0; level--)
			{
				int[] current = levels[level];
				int packagesUsed = 0;
				int symbol = 0;
				for (int j = 0; j < count * 2; j++)
				{
					if (symbol < frequencies.Length && frequencies[symbol] == current[j])
					{
						lengths[symbol]++;
						symbol++;
					}
					else
					{
						packagesUsed++;
					}
				}
				count = packagesUsed;
			}
			return lengths;
		}

		private static int[] MergeSorted(int[] a, int[] b)
		{
			int[] result = new int[a.Length + b.Length];
			int i = 0;
			int j = 0;
			int k = 0;
			while (i < a.Length && j < b.Length)
			{
				if (a[i] < b[j])
				{
					result[k++] = a[i++];
				}
				else
				{
					result[k++] = b[j++];
				}
			}
			while (i < a.Length)
			{
				result[k++] = a[i++];
			}
			while (j < b.Length)
			{
				result[k++] = b[j++];
			}
			return result;
		}

		public HuffmanBuilder()
		{
		}
	}

	private struct SymbolEntry
	{
		internal HuffmanCode Node;

		internal ushort Code;
	}
}
internal class IntList
{
	private int[] items;

	private int count;

	public int Count
	{
		get
		{
			return count;
		}
	}

	public int this[int index]
	{
		get
		{
			return items[index];
		}
	}

	public IntList()
	{
		items = new int[16];
	}

	public int Add(int value)
	{
		if (count == items.Length)
		{
			int[] array = new int[count * 2];
			Array.Copy(items, 0, array, 0, count);
			items = array;
		}
		items[count] = value;
		return count++;
	}

	public int[] ToArray()
	{
		int[] array = new int[count];
		Array.Copy(items, 0, array, 0, count);
		return array;
	}
}
internal sealed class HuffmanNode
{
	internal bool IsLeaf;

	internal ushort Symbol;

	internal HuffmanNode Left;

	internal HuffmanNode Right;
}
internal sealed class HuffmanTreePair
{
	internal HuffmanNode Literal;

	internal HuffmanNode Distance;
}
