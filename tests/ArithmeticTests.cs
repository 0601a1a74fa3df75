/*
 * Checks the overflow-checked int multiply and uint add, GUID equality, and the Win32-to-HRESULT
 * mapping. On overflow each checked operation returns a failure code and leaves its output
 * untouched.
 */
using System;
using Xunit;

public unsafe class ArithmeticTests
{
  [Fact]
  public void ProductMustFitAnInt()
  {
    // Worked cases: -65536×32768 is exactly int.MinValue and fits, 65536×32768 = 2^31 is one past
    // MaxValue, and -65537×32768 = -2147516416 is below MinValue; the preset 5 shows whether
    // anything was written.
    foreach (var (left, right, product) in new[] { (-65536, 32768, (long) int.MinValue), (int.MaxValue, 1, int.MaxValue), (-3, 7, -21), (65536, 32768, 1L << 31), (-65537, 32768, -2147516416L) })
    {
      int result = 5;
      bool fits = product >= int.MinValue && product <= int.MaxValue;
      Assert.Equal(fits ? 0 : -2147024809, Module1.MultiplyIntChecked(&result, left, right));
      Assert.Equal(fits ? product : 5, result);
    }
  }

  [Fact]
  public void SumMustFitAUint()
  {
    uint result = 5;
    Assert.Equal(0, Module1.AddUintChecked(&result, uint.MaxValue - 1, 1));
    Assert.Equal(uint.MaxValue, result);
    result = 5;
    Assert.Equal(-2147024809, Module1.AddUintChecked(&result, uint.MaxValue, 1));
    // Overflow is refused in either operand order, and the result keeps its preset 5.
    Assert.Equal(-2147024809, Module1.AddUintChecked(&result, 1, uint.MaxValue));
    Assert.Equal(5U, result);
  }

  [Fact]
  public void GuidsAreEqualOnlyInAllSixteenBytes()
  {
    Guid unknown = new Guid("00000000-0000-0000-C000-000000000046");
    Guid other = unknown;
    var a = (_GUID*) &unknown;
    var b = (_GUID*) &other;
    Assert.Equal(new[] { 1, 1, 1 }, new[] { Module1.IsEqualGUID(a, b), Module1.InlineIsEqualGUID(a, b), Module1.IsIUnknownGuid(b) });
    // Flipping each byte in turn shows that all sixteen bytes are compared.
    for (int i = 0; i < 16; i++)
    {
      ((byte*) b)[i] ^= 1;
      Assert.Equal(new[] { 0, 0, 0 }, new[] { Module1.IsEqualGUID(a, b), Module1.InlineIsEqualGUID(a, b), Module1.IsIUnknownGuid(b) });
      ((byte*) b)[i] ^= 1;
    }
  }

  [Fact]
  public void Win32ErrorsGetTheFailureBitAndWin32FacilityWhileHResultsPassThrough()
  {
    Assert.Equal(unchecked((int) 0x80070005), Module1.HResultFromWin32(5));
    // Only the low 16 bits (0x5678) are kept, with facility 7 and the failure bit added; 0 stays
    // 0, and a value that already has the failure bit passes through unchanged.
    Assert.Equal(unchecked((int) 0x80075678), Module1.HResultFromWin32(0x12345678));
    Assert.Equal(0, Module1.HResultFromWin32(0));
    Assert.Equal(unchecked((int) 0x80004005), Module1.HResultFromWin32(0x80004005));
  }
}
