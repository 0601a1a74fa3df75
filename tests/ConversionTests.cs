/*
 * Checks CW2A conversion. The buffer's first field points either at its inline bytes, which start
 * at +4, or at a heap block. Each fact first points that field at the inline bytes, then converts
 * with code page 65001 and releases with FreeConversionBuffer.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class ConversionTests
{
  [Fact]
  public void WideTextBecomesAnsiInTheInlineBuffer()
  {
    ATL.CW2A buffer;
    ATL.CW2A* p = &buffer;
    *(byte**) p = (byte*) p + 4;
    fixed (char* text = "héllo")
      Module1.ConvertWideToAnsi(p, text, 65001U);
    Assert.Equal((long) p + 4, (long) *(byte**) p);
    Assert.Equal("héllo", Marshal.PtrToStringAnsi((System.IntPtr) (*(byte**) p)));
    Module1.FreeConversionBuffer(p);
  }

  [Fact]
  public void LongTextTakesAHeapBufferThatGrowsAndGivesWayToTheInlineOne()
  {
    ATL.CW2A buffer;
    ATL.CW2A* p = &buffer;
    *(byte**) p = (byte*) p + 4;
    // In this order the result must move to the heap, stay there for a longer text, return to the
    // inline bytes for "hi", and leave them again.
    foreach (var (text, inline) in new[] { (new string('é', 32), false), (new string('x', 200), false), ("hi", true), (new string('y', 32), false) })
    {
      fixed (char* chars = text)
        Module1.ConvertWideToAnsi(p, chars, 65001U);
      Assert.Equal(inline, (long) p + 4 == (long) *(byte**) p);
      Assert.Equal(text, Marshal.PtrToStringAnsi((System.IntPtr) (*(byte**) p)));
    }
    Module1.FreeConversionBuffer(p);
  }

  [Fact]
  public void NullTextGivesANullResult()
  {
    ATL.CW2A buffer;
    ATL.CW2A* p = &buffer;
    *(byte**) p = (byte*) p + 4;
    // Null input leaves a null pointer, and FreeConversionBuffer must still accept that state.
    Module1.ConvertWideToAnsi(p, null, 65001U);
    Assert.True(*(byte**) p == null);
    Module1.FreeConversionBuffer(p);
  }

  [Fact]
  public void ConversionBufferRefusesANullBufferANegativeLengthAndANullFixedBuffer()
  {
    sbyte* fixedBuffer = stackalloc sbyte[4];
    sbyte* current = fixedBuffer;
    sbyte** p = &current;
    // Each invalid call throws a COMException with the same HRESULT, and current keeps pointing at
    // the fixed buffer.
    foreach (var bad in new System.Action[]
    {
      () => Module1.ReallocateConversionBuffer(null, 1, fixedBuffer, 4),
      () => Module1.ReallocateConversionBuffer(p, -1, fixedBuffer, 4),
      () => Module1.ReallocateConversionBuffer(p, 1, null, 4),
    })
      Assert.Equal(-2147024809, Assert.Throws<COMException>(bad).HResult);
    Assert.True(current == fixedBuffer);
  }
}
