using System;
using System.Collections;
using System.Text;

namespace SolnoVex
{
  /// <summary>
  /// Used to access the data bit by bit.
  /// </summary>
  internal class DecodeBitArray
  {
    /// <summary>
    /// Convert the bit index into an index in a byte array ((bit 7 = bit 0), (bit 0 = bit 7)). Which bit in which byte.
    /// </summary>
    private static int ConvertIndex(int i)
    {
      // Mirrors the bit order inside each byte: logical bit 0 is the top bit of byte 0, as
      // BitArray numbers bits from the lowest. Example: i = 10 gives 8 + 7 - 2 = 13, bit 5 of byte
      // 1 in BitArray order.
      return i / 8 * 8 + 7 - (i % 8);
    }

    /// <summary>
    /// Initialize with the given static data.
    /// </summary>
    public DecodeBitArray(byte[] data)
    {
      _barr = new BitArray(data.Length * 8);
      CopyBits(data, 0, _barr.Length);
    }

    /// <summary>
    /// Initialize with the given static data. First byte array, then the second one at the given bit number.
    /// </summary>
    /// <param name="data1">Byte array at start.</param>
    /// <param name="nbBits1">Number of bits from first array.</param>
    /// <param name="data2">Byte array at position given.</param>
    /// <param name="nbBits2">Number of bits from second array.</param>
    public DecodeBitArray(byte[] data1, int nbBits1, byte[] data2, int nbBits2)
    {
      // The second array starts right after nbBits1, not at a byte boundary. Each nbBits must not
      // exceed its array's length in bits, or the read throws.
      _barr = new BitArray(nbBits1 + nbBits2);
      CopyBits(data1, 0, nbBits1);
      CopyBits(data2, nbBits1, nbBits2);
    }

    private void CopyBits(byte[] data, int startBit, int nbBits)
    {
      BitArray barr = new BitArray(data);
      for (int i = 0; i < nbBits; i++)
      {
        // Source bits are read in mirrored order, so reading from bit 0 upward goes through each
        // byte from its most significant bit down.
        _barr[startBit + i] = barr[DecodeBitArray.ConvertIndex(i)];
      }
    }

    /// <summary>
    /// Return the number of bits in the array.
    /// </summary>
    public int Length
    {
      get { return _barr.Length; }
    }

    /// <summary>
    /// Return the given number of bits, starting at the given logical bit index.
    /// Bit index is such (bit 0 = bit 0, ..., bit 7=bit 7), (bit 8 = next byte, bit 0).
    /// </summary>
    public uint GetUInt32(int startBit, int nbBits)
    {
      // Bits are packed most significant first, so the first bit read becomes the top bit of the
      // result. More than 32 bits push the earlier ones out of the result.
      uint ui = 0;
      for (int i = 0; i < nbBits; i++)
      {
        // shift current value one bit left (nop in iteration 0)
        ui <<= 1;
        // add one if needed
        if (_barr[startBit + i])
        {
          ui |= 1;
        }
      }
      return ui;
    }

    /// <summary>
    /// A 32-bit value with its top bit set comes back negative. Narrower fields never carry a sign.
    /// </summary>
    public int GetInt32(int startBit, int nbBits) => (int) GetUInt32(startBit, nbBits);

    /// <summary>
    /// Return the index of the next bit to get with GetNextInt32.
    /// </summary>
    public int StartBitIndex
    {
      get { return _nStartBitIndex; }
    }

    /// <summary>
    /// Set the index of the first bit to be returned by the next call to GetNextInt32.
    /// </summary>
    public void SetStartBitIndex(int startBitIndex)
    {
      _nStartBitIndex = startBitIndex;
    }

    /// <summary>
    /// Assuming that the next value to read is at the _nStartBitIndex returned
    /// by StartBitIndex (read in the logical order (bit 0 = bit 0), (bit 7 = bit 7)),
    /// return this value and advance _nStartBitIndex past it.
    /// </summary>
    public uint GetNextUInt32(int nbBits)
    {
      uint ui = GetUInt32(_nStartBitIndex, nbBits);
      _nStartBitIndex += nbBits;
      return ui;
    }

    public int GetNextInt32(int nbBits) => (int) GetNextUInt32(nbBits);

    /// <summary>
    /// Return the given number of bits, starting at the given physical bit index
    /// (bit 7 = bit 0), (bit 0 = bit 7)).
    /// </summary>
    public int GetInt32(int startByte, int startBit, int nbBits)
    {
      int i = MakeLogicalBitIndex(startByte, startBit);
      return GetInt32(i, nbBits);
    }

    /// <summary>
    /// Return the specified range of bit values (logical order: (bit 0 = bit 0) (bit 7 = bit 7)), as a string.
    /// </summary>
    public string ToString(int startBit, int nbBits, bool insertSpaceSeparator)
    {
      StringBuilder builder = new StringBuilder();
      for (int i = 0; i < nbBits; i++)
      {
        if (insertSpaceSeparator && i > 0 && i % 8 == 0)
        {
          builder.Append(' ');
        }
        builder.Append(_barr[startBit + i] ? '1' : '0');
      }
      return builder.ToString();
    }

    /// <summary>
    /// Return the specified range of bit values (logical order: (bit 0 = bit 0) (bit 7 = bit 7)), as a string.
    /// </summary>
    public override string ToString() => ToString(0, _barr.Length, false);

    #region Utilities

    /// <summary>
    /// Convert the given physical bit addressing to a logical bit addressing.
    /// </summary>
    public static int MakeLogicalBitIndex(int startByte, int startBit)
    {
      // Turns a byte number and a bit number counted from the lowest bit into the logical index.
      // Example: byte 2, bit 0 gives 16 + 7 = 23. Only the low three bits of startBit count.
      return startByte * 8 + 7 - (startBit % 8);
    }

    #endregion

    // member variables

    protected BitArray _barr;
    private int _nStartBitIndex;
  }

  internal class DecodeBitArrayWithChecksum
  {
    public DecodeBitArrayWithChecksum(DecodeBitArray bitData)
    {
      _bitData = bitData;
      // Sized to the whole source so the checksum bits can never run past it, even if every read
      // is included.
      _bitChecksum = new CodeBitArray(bitData.Length);
    }

    /// <summary>
    /// Set the starting point for GetInt32. Bit 0 (b: 0, B: 7) denote the logical bit addressing.
    /// </summary>
    public void SetStart(int startByte, int startBit)
    {
      _iStart = DecodeBitArray.MakeLogicalBitIndex(startByte, startBit);
    }

    /// <summary>
    /// Skip the given number of bits, changing the starting point of the next
    /// call to GetInt32.
    /// </summary>
    public void SkipBits(int nbBits)
    {
      _iStart += nbBits;
    }

    /// <summary>
    /// Return one int of nbBits bits starting at current position.
    /// As a side effect, increase position by nbBits.
    /// </summary>
    public int GetInt32(int nbBits, bool withChecksum)
    {
      int i = _bitData.GetInt32(_iStart, nbBits);

      // The position advances whether or not the bits go into the checksum, so skipped fields keep
      // their place in the data.
      _iStart += nbBits;
      if (withChecksum)
      {
        // Checksum bits are packed one after another, with no gaps for fields left out, so the
        // checksum layout depends on the order of the reads.
        _bitChecksum.SetBits(_iChecksum, nbBits, i);
        _iChecksum += nbBits;
      }
      return i;
    }

    /// <summary>
    /// Return the calculated checksum for the entire byte array (zeros if not calculated).
    /// Calculated if GetInt32 is called with withChecksum = true.
    /// </summary>
    public byte[] ChecksumByteArray => _bitChecksum.ToByteArray();

    /// <summary>
    /// Return the exact number of bits used by the checksum.
    /// </summary>
    public int CountBitChecksum => _iChecksum;

    // member variables.
    private int _iStart;
    private int _iChecksum;
    private DecodeBitArray _bitData;
    // The bit array to hold the checksum bits; _iChecksum bits are used.
    private CodeBitArray _bitChecksum;
  }
}
