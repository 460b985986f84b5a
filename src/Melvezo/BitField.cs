using System;
using Assert = UnityEngine.Assertions.Assert;

namespace Melvezo
{

//============================================================
public class BitField
  {
  /// <summary>
  /// Bit index i lives in element i&gt;&gt;5 at mask 0x80000000&gt;&gt;(i&amp;31), so bit 0 is the
  /// most significant bit of element 0.
  /// </summary>
  public const int BitsPerElementC = sizeof(uint)*8;
  public const int ExponentC = 5;

  /// <summary>
  /// 31; index&amp;31 equals index%32 for non-negative indices.
  /// </summary>
  public const uint ModMask = BitsPerElementC-1;
  public const uint AllOnAsUIntC = (~((uint)0));

  //============================================================
  // Data
  //============================================================
  int              BitCount;
  uint[]           Bits;

  //============================================================
  // API
  //============================================================
  // 생성하게 되면 지정된 비트 필드는 0으로 초기화 됨
  //============================================================
  public BitField()
    {
    BitCount = 0;
    Bits = new uint[0];
    }

  //============================================================
  public BitField(int setCount)
    {
    Resize(setCount);
    }

  //============================================================
  public BitField(BitField other)
    {
    // Copies the whole backing array, so the copy has the same count and contents.
    Resize(other.BitCount);

    other.Bits.CopyTo(Bits, 0);
    }

  //============================================================
  public int    Count           { get { return BitCount; } }
  /// <summary>
  /// Rounds up to whole words: 33 bits need 2 elements.
  /// </summary>
  public int    ElementCount    { get { return (BitCount+BitsPerElementC-1)/BitsPerElementC; } }
  /// <summary>
  /// Reports storage bytes, not bit bytes: 33 bits gives 8.
  /// </summary>
  public int    BytesCount      { get { return ElementCount*BitsPerElementC/8; } }

  //============================================================
  // Get/Set
  //============================================================
  public bool this[int index]
    {
    get { return Get(index); }
    set
      {
      // No range check against BitCount; an index past the last element throws from the array
      // access.
      int element = index>>ExponentC;
      // get the value in the desired position
      var bits = Bits[element];

      // change the bit(position) in mask to '1'
      uint mask = ((uint)0x80000000)>>(int)(index&ModMask);


      // invert the bit mask from (0100) to (1011)
      uint invMask = ~mask;


      // apply AND operation between invert bit mask
      // ((0xDDDD BCEF) & (1011)) => (DDDD B0EF)
      // clear the bit in the pos(index)


      // apply OR operation between resulted mask
      // (MASK & (1010)) => (ZZZZ Z0ZZ)
      // fill the value in the pos(index)
      Bits[element] = (bits&invMask)|(((uint)(value? -1: 0))&mask);
      }
    }


  //============================================================
  public uint[]      Data            { get { return Bits; } }

  //============================================================
  // Index of the first / last set bit; -1 when none is set.
  //============================================================
  public int First
    {
    get
      {
      for( int i=0; i<BitCount; ++i )
        if( Get(i) ) return i;
      return -1;
      }
    }

  public int Last
    {
    get
      {
      for( int i=BitCount-1; i>=0; --i )
        if( Get(i) ) return i;
      return -1;
      }
    }

  //============================================================
  // Resize, Init
  //============================================================
  public void Resize(int newCount)
    {
    BitCount = newCount;
    // Reallocates, so all existing bits are cleared to zero.
    Bits = new uint[ElementCount];
    }

  //============================================================
  public void ResetAll()
    {
    for( int ii=0; ii<Bits.Length; ++ii )
      Bits[ii] = 0;
    }

  //============================================================
  public void SetAll()
    {
    // Also sets the padding bits past BitCount in the last word.
    for( int ii=0; ii<Bits.Length; ++ii )
      Bits[ii] = AllOnAsUIntC;
    }

  //============================================================
  // 각 비트 필드 연산
  //============================================================
  public bool Get(int index)
    {
    var bits = Bits[index>>ExponentC];
    uint mask = ((uint)0x80000000)>>(int)(index&ModMask);

    return ((bits&mask)==0)? false: true;
    }

  //============================================================
  public void Set(int index)
    {
    uint mask = ((uint)0x80000000)>>(int)(index&ModMask);
    Bits[index>>ExponentC] |= mask;
    }

  //============================================================
  public void Reset(int index)
    {
    uint mask = ((uint)0x80000000)>>(int)(index&ModMask);
    Bits[index>>ExponentC] &= ~mask;
    }

  //============================================================
  public bool Toggle(int index)
    {
    int element = index>>ExponentC;
    uint mask = ((uint)0x80000000)>>(int)(index&ModMask);
    Bits[element] ^= mask;

    // Returns the bit's new state after flipping.
    return ((Bits[element]&mask)==0)? false: true;
    }

  //============================================================
  // 다른 BitField와 연산
  //============================================================

  //============================================================
  public bool CopyFrom(BitField another)
    {
    // Fields of different sizes are left untouched and false is returned.
    if( BitCount != another.BitCount )
      return false;

    // memcpy
    another.Bits.CopyTo(Bits, 0);
    return true;
    }

  //============================================================
  // word 단위 연산으로 속도가 높다.
  //============================================================
  public void ResultOfNot(BitField r)
    {
    // Operands are assumed to hold at least ElementCount words; padding bits in the last word get
    // inverted too.
    for( int ii=ElementCount, jj=0; jj<ii; ++jj )
      Bits[jj] = ~r.Bits[jj];
    }

  //============================================================
  public void ResultOfAnd(BitField r, BitField s)
    {
    for( int ii=ElementCount, jj=0; jj<ii; ++jj )
      Bits[jj] = r.Bits[jj] & s.Bits[jj];
    }

  //============================================================
  public void ResultOfOr(BitField r, BitField s)
    {
    for( int ii=ElementCount, jj=0; jj<ii; ++jj )
      Bits[jj] = r.Bits[jj] | s.Bits[jj];
    }

  //============================================================
  public void ResultOfXor(BitField r, BitField s)
    {
    for( int ii=ElementCount, jj=0; jj<ii; ++jj )
      Bits[jj] = r.Bits[jj] ^ s.Bits[jj];
    }

  //============================================================
  // MakeMask는 element안의 각 비트 위치에 따른 bit mask를 생성한다.
  //============================================================
  int MakeMask(int index)
    {
    return (int)(0x80000000>>index);
    }

  //============================================================
  }
}
