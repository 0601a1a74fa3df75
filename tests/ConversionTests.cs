using System.Runtime.InteropServices;
using Xunit;

public unsafe class ConversionTests
{
  [Fact]
  public void WideTextBecomesAnsiInTheInlineBuffer()
  {
    ATL.di buffer;
    ATL.di* p = &buffer;
    *(byte**) p = (byte*) p + 4;
    fixed (char* text = "héllo")
      Module1.ConvertWideToAnsi(p, text, 65001U);
    Assert.Equal((long) p + 4, (long) *(byte**) p);
    Assert.Equal("héllo", Marshal.PtrToStringAnsi((System.IntPtr) (*(byte**) p)));
  }
}
