// A code of the Huffman tables in axc.cs: its bits and its length in bits.
internal struct an
{
    internal int mo;
    internal int mp;
}
