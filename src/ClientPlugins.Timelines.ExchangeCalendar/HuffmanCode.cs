// A code of the Huffman tables in DeflateTables.cs: its bits and its length in bits.
internal struct HuffmanCode
{
    internal int Code;
    internal int Length;
}
