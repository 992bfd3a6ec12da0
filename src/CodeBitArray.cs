using System.Collections;

namespace SolnoVex
{
  /// <summary>
  /// Used to write data bit by bit: the writing twin of DecodeBitArray, in the same logical bit
  /// order (logical bit 0 = top bit of byte 0), so that whatever it writes reads back through
  /// DecodeBitArray.
  /// </summary>
  internal class CodeBitArray
  {
    /// <summary>
    /// Initialize with nbBits zero bits.
    /// </summary>
    public CodeBitArray(int nbBits)
    {
      _barr = new BitArray(nbBits);
    }

    /// <summary>
    /// Initialize with the first nbBits bits of the given data.
    /// </summary>
    public CodeBitArray(byte[] data, int nbBits)
    {
      _barr = new BitArray(nbBits);
      DecodeBitArray source = new DecodeBitArray(data);
      for (int i = 0; i < nbBits; i++)
      {
        _barr[i] = source.GetUInt32(i, 1) != 0;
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
    /// Write the low nbBits bits of value, most significant first, from the given logical bit index.
    /// </summary>
    public void SetBits(int startBit, int nbBits, long value)
    {
      for (int i = 0; i < nbBits; i++)
      {
        _barr[startBit + i] = ((value >> (nbBits - 1 - i)) & 1) != 0;
      }
    }

    /// <summary>
    /// Write the low nbBits bits of value from the given physical bit index
    /// (bit 7 = bit 0), (bit 0 = bit 7)).
    /// </summary>
    public void SetBits(int startByte, int startBit, int nbBits, long value)
    {
      SetBits(MakeLogicalBitIndex(startByte, startBit), nbBits, value);
    }

    /// <summary>
    /// Write the low nbBits bits of value at the inner position, which starts at 0, and advance the
    /// position past them.
    /// </summary>
    public void SetNextBits(int nbBits, long value)
    {
      SetBits(_nStartBitIndex, nbBits, value);
      _nStartBitIndex += nbBits;
    }

    /// <summary>
    /// Return all the bits as bytes, the last byte padded with zero bits.
    /// </summary>
    public byte[] ToByteArray() => ToByteArray(0, _barr.Length);

    /// <summary>
    /// Return nbBits bits from the given logical bit index as bytes, the first of them at the top of
    /// byte 0 and the last byte padded with zero bits.
    /// </summary>
    public byte[] ToByteArray(int startBit, int nbBits)
    {
      byte[] data = new byte[(nbBits + 7) / 8];
      for (int i = 0; i < nbBits; i++)
      {
        if (_barr[startBit + i])
        {
          data[i / 8] |= (byte)(0x80 >> (i % 8));
        }
      }
      return data;
    }

    /// <summary>
    /// Convert the given physical bit addressing to a logical bit addressing.
    /// </summary>
    public static int MakeLogicalBitIndex(int startByte, int startBit) => DecodeBitArray.MakeLogicalBitIndex(startByte, startBit);

    // member variables

    private BitArray _barr;
    private int _nStartBitIndex;
  }

  internal class CodeBitArrayWithChecksum
  {
    public CodeBitArrayWithChecksum(CodeBitArray bitData)
    {
      _bitData = bitData;
      _bitChecksum = new CodeBitArray(bitData.Length);
    }

    /// <summary>
    /// Set the starting point for SetBits. Bit 0 (b: 0, B: 7) denote the logical bit addressing.
    /// </summary>
    public void SetStart(int startByte, int startBit)
    {
      _iStart = DecodeBitArray.MakeLogicalBitIndex(startByte, startBit);
    }

    /// <summary>
    /// Skip the given number of bits, changing the starting point of the next call to SetBits.
    /// </summary>
    public void SkipBits(int nbBits)
    {
      _iStart += nbBits;
    }

    /// <summary>
    /// Write nbBits bits of value at the current position and advance past them; with useChecksum,
    /// also append them to the checksum bits.
    /// </summary>
    public void SetBits(int nbBits, bool useChecksum, int value)
    {
      _bitData.SetBits(_iStart, nbBits, value);
      _iStart += nbBits;
      if (useChecksum)
      {
        _bitChecksum.SetBits(_iChecksum, nbBits, value);
        _iChecksum += nbBits;
      }
    }

    /// <summary>
    /// Keep an 8-bit slot for the checksum at the current position and advance past it.
    /// </summary>
    public void ReserveChecksum()
    {
      _iChecksumSlot = _iStart;
      _iStart += 8;
    }

    /// <summary>
    /// Write the checksum into the slot kept by ReserveChecksum.
    /// </summary>
    public void StoreChecksum(byte checksum)
    {
      _bitData.SetBits(_iChecksumSlot, 8, checksum);
    }

    /// <summary>
    /// Return the bits gathered for the checksum (zeros past CountBitChecksum).
    /// </summary>
    public byte[] ChecksumByteArray => _bitChecksum.ToByteArray();

    /// <summary>
    /// Return the exact number of bits used by the checksum.
    /// </summary>
    public int CountBitChecksum => _iChecksum;

    // member variables.
    private int _iStart;
    private int _iChecksum;
    private int _iChecksumSlot;
    private CodeBitArray _bitData;
    // The bit array to hold the checksum bits; _iChecksum bits are used.
    private CodeBitArray _bitChecksum;
  }
}
