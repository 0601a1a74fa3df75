/*
 * Checks the string and buffer helpers by building their memory by hand and reading it back. Text
 * lays out a string block as a 16-byte header of four ints (a first field, length, capacity,
 * reference count) followed by the null-terminated UTF-16 characters. The string value is just a
 * pointer to those characters, and Header steps back 16 bytes from it. The other tests cover
 * temporary buffers with inline storage, the linked safe-alloca list, a growable char array and
 * the secure copy routines. Failures surface as a COMException whose HResult Fails returns.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class StringBufferTests
{
  static ATL.CSimpleStringT Text(string text, int allocated, int references)
  {
    // Room is made for the capacity plus the terminator: a capacity of 3 gives 16 + 4 * 2 = 24
    // bytes.
    int* block = (int*) Module1.malloc((uint) (16 + (allocated + 1) * 2));
    block[0] = 0;
    block[1] = text.Length;
    block[2] = allocated;
    block[3] = references;
    char* chars = (char*) (block + 4);
    for (int i = 0; i <= text.Length; i++)
      chars[i] = i < text.Length ? text[i] : '\0';
    ATL.CSimpleStringT p;
    *(char**) &p = chars;
    return p;
  }

  static int* Header(ATL.CSimpleStringT* p) => (int*) (*(byte**) p - 16);

  static int Fails(Action action) => Assert.Throws<COMException>(action).HResult;

  [Fact]
  public void WritingASharedStringForksItIntoAPrivateBuffer()
  {
    // Request 2 is below the length 3, so the private copy gets capacity 3; request 10 gets
    // exactly 10.
    foreach (var (request, allocated) in new[] { (2, 3), (10, 10) })
    {
      ATL.CSimpleStringT p = Text("abc", 3, 2);
      int* shared = Header(&p);
      // A reference count of 2 marks the block as shared, so preparing to write moves p to a new
      // block with count 1.
      Module1.PrepareStringWrite(&p, request);
      Assert.True(Header(&p) != shared);
      Assert.Equal(new[] { 0, 3, allocated, 1 }, new[] { Header(&p)[0], Header(&p)[1], Header(&p)[2], Header(&p)[3] });
      Assert.Equal("abc", new string(*(char**) &p));
      // The old block only loses one reference and is not freed, so the test frees it itself.
      Assert.Equal(1, shared[3]);
      Module1.free(shared);
      Module1.free(Header(&p));
    }
  }

  [Fact]
  public void WritingAnUnsharedStringGrowsByDoublingUpTo1024CharactersThenBy1024()
  {
    // Worked cases: capacity 8 already covers request 8, so nothing grows. Capacity 600 needs 601
    // and doubles to 1200. Doubling 8 gives 16, which is below 40, so the request 40 is used.
    // Above 1024 the step is 1024, so 1025 becomes 2049.
    foreach (var (before, request, after) in new[] { (8, 8, 8), (600, 601, 1200), (8, 40, 40), (1025, 1026, 2049) })
    {
      ATL.CSimpleStringT p = Text("abc", before, 1);
      Module1.PrepareStringWrite(&p, request);
      Assert.Equal(new[] { 3, after, 1 }, new[] { Header(&p)[1], Header(&p)[2], Header(&p)[3] });
      Assert.Equal("abc", new string(*(char**) &p));
      Module1.free(Header(&p));
    }
  }

  [Fact]
  public void TemporaryBuffersUseTheirInlineStorageUpToItsSizeAndTheHeapBeyond()
  {
    ATL.CTempBuffer1024<sbyte> tempChars;
    ATL.CTempBuffer1024<byte> tempBytes;
    ATL.CTempBuffer256<sbyte> smallChars;
    ATL.CTempBuffer256<byte> smallBytes;
    byte* p;
    foreach (uint n in new[] { 1024U, 1025U })
    {
      p = (byte*) Module1.AllocateTempCharBuffer(&tempChars, n);
      // Inline storage starts 4 bytes into each buffer struct. Up to its size the returned pointer
      // is that storage; past it, the pointer is a heap block.
      Assert.Equal(n <= 1024, p == (byte*) &tempChars + 4);
      // Writing the last byte checks that all n bytes are usable in either case.
      p[n - 1] = 1;
      Module1.DestroyTempCharBuffer(&tempChars);
      p = Module1.AllocateTempByteBuffer(&tempBytes, n);
      Assert.Equal(n <= 1024, p == (byte*) &tempBytes + 4);
      p[n - 1] = 1;
      Module1.DestroyTempByteBuffer(&tempBytes);
    }
    // The 256-byte variants follow the same rule at their own limit.
    foreach (uint n in new[] { 256U, 257U })
    {
      p = (byte*) Module1.AllocateSmallCharBuffer(&smallChars, n);
      Assert.Equal(n <= 256, p == (byte*) &smallChars + 4);
      p[n - 1] = 1;
      Module1.DestroySmallCharBuffer(&smallChars);
      p = Module1.AllocateSmallByteBuffer(&smallBytes, n);
      Assert.Equal(n <= 256, p == (byte*) &smallBytes + 4);
      p[n - 1] = 1;
      Module1.DestroySmallByteBuffer(&smallBytes);
    }
  }

  [Fact]
  public void SafeBuffersAreLinkedBehindAnEightByteHeader()
  {
    byte* list = null;
    // The list head is a single pointer, and the manager is read straight from its address.
    var head = (ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager*) &list;
    byte* first = (byte*) Module1.AllocateSafeBuffer(head, 10);
    byte* second = (byte*) Module1.AllocateSafeBuffer(head, 20);
    // Each block starts with an 8-byte header whose first pointer links to the block allocated
    // before it, and the caller gets the address past that header. The head points at the newest
    // header, and the oldest header links to null.
    Assert.True(list == second - 8 && *(byte**) list == first - 8 && *(byte**) (first - 8) == null);
    // uint.MaxValue - 8 plus the header is exactly uint.MaxValue, and that allocation returns
    // null. uint.MaxValue - 7 would wrap past 32 bits and throws. Neither call changes the list.
    Assert.True(Module1.AllocateSafeBuffer(head, uint.MaxValue - 8) == null);
    Assert.Equal(-2147024809, Fails(() => Module1.AllocateSafeBuffer(head, uint.MaxValue - 7)));
    Assert.True(list == second - 8);
    Module1.free(second - 8);
    Module1.free(first - 8);
  }

  [Fact]
  public void CharArrayStartsWithOneSlotAndDoublesWhenFull()
  {
    ATL.CSimpleArray array;
    // The returned fields are the data pointer, the count and then the capacity.
    int* fields = (int*) Module1.InitCharArray(&array);
    var allocated = new int[5];
    for (int i = 0; i < 5; i++)
    {
      sbyte c = (sbyte) ('a' + i);
      Assert.Equal(1, Module1.AddToCharArray(&array, &c));
      allocated[i] = fields[2];
    }
    // Capacity starts at one slot and doubles when an add finds it full, giving 1, 2, 4, 4, 8 over
    // five adds.
    Assert.Equal(new[] { 1, 2, 4, 4, 8 }, allocated);
    Assert.Equal(5, fields[1]);
    Assert.Equal("abcde", new string(*(sbyte**) fields, 0, 5));
    Module1.ClearCharArray(&array);
  }

  [Fact]
  public void SecureCopiesMapTheRuntimeErrorsToHResults()
  {
    char* wide = stackalloc char[4];
    sbyte* ansi = stackalloc sbyte[4];
    sbyte* text = (sbyte*) Marshal.StringToHGlobalAnsi("abcd");
    fixed (char* chars = "abc")
    {
      char* abc = chars;
      // Length -1 copies through the terminator, so "abc" fills the 4 chars exactly.
      Module1.CopyWideChars(wide, 4, abc, -1);
      Assert.Equal("abc", new string(wide));
      Module1.CopyMemoryChecked(wide, 8, text, 4);
      Assert.Equal("abcd", new string((sbyte*) wide, 0, 4));
      // Copying "d" and then appending "cd" gives "dcd" plus its terminator in 4 bytes.
      Module1.CopyAnsiString(ansi, 4, text + 3);
      Module1.AppendAnsiString(ansi, 4, text + 2);
      Assert.Equal("dcd", new string(ansi));
      Module1.CopyAnsiStringSafe(ansi, 4, text + 2);
      Assert.Equal("cd", new string(ansi));
      Assert.Equal(0, Module1.CopyMultiByteChars(ansi, 4, text, 2));
      Assert.Equal("ab", new string(ansi));
      // A count of uint.MaxValue copies as much as fits, here "abc" plus the terminator, and
      // returns 80 instead of 0.
      Assert.Equal(80, Module1.CopyMultiByteChars(ansi, 4, text, uint.MaxValue));
      Assert.Equal("abc", new string(ansi));
      // Each case is a size too small for the data and its terminator, a zero size or a null
      // pointer, and every one maps to the same HResult.
      foreach (var copy in new Action[]
      {
        () => Module1.CopyWideChars(wide, 3, abc, -1), () => Module1.CopyWideChars(wide, 4, null, 2),
        () => Module1.CopyMemoryChecked(wide, 2, abc, 4), () => Module1.CopyMemoryChecked(null, 2, abc, 4),
        () => Module1.CopyAnsiString(ansi, 4, text), () => Module1.CopyAnsiString(ansi, 4, null),
        () => Module1.CopyAnsiStringSafe(ansi, 4, text), () => Module1.CopyAnsiStringSafe(ansi, 0, text),
        () => Module1.AppendAnsiString(ansi, 4, text), () => Module1.AppendAnsiString(ansi, 4, null),
        () => Module1.CopyMultiByteChars(ansi, 4, text, 4), () => Module1.CopyMultiByteChars(ansi, 4, null, 4),
      })
        Assert.Equal(-2147024809, Fails(copy));
    }
    Marshal.FreeHGlobal((IntPtr) text);
  }
}
