/*
 * Tests the element helpers behind vectors of wide strings and of the parser's info records,
 * working on raw arrays of 28-byte std::wstring objects. Strings builds such an array with one
 * letter per slot, '.' meaning an empty string, and can also point a vector's fields at it. Read
 * turns slots back into that notation, and Free destroys and deletes them. Each record type is
 * handled as k consecutive strings: 5 for function info, 4 for operator info and 2 for the rest. A
 * stride of 28 * k bytes therefore steps one record.
 */
using Xunit;
using F = CATLMTParserInfoFile;

public unsafe class VectorTests
{
  delegate byte* Copy(byte* first, byte* last, byte* dest);
  delegate void Fill(byte* first, byte* last, byte* value);
  delegate void Range(byte* first, byte* last);
  delegate void Tidy(void* vector);

  const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

  static byte* Strings(string text, void* vector = null)
  {
    // Memory comes from the module's own new so that Free can return it through the matching
    // delete.
    byte* b = (byte*) Module1.@new((uint) (28 * text.Length));
    for (int i = 0; i < text.Length; i++)
    {
      // Every slot is constructed, including the '.' ones, because Free destroys all of them.
      Module1.WideStringConstruct((std.wstring*) (b + 28 * i));
      if (text[i] != '.')
        fixed (char* c = text.Substring(i, 1))
          Module1.WideStringAssign((std.wstring*) (b + 28 * i), c);
    }
    if (vector != null)
    {
      ((byte**) vector)[1] = b;
      ((byte**) vector)[2] = ((byte**) vector)[3] = b + 28 * text.Length;
    }
    return b;
  }

  static string Read(byte* b, int count)
  {
    var text = "";
    for (int i = 0; i < count; i++)
    {
      var s = new string(Module1.WideStringCStr((std.wstring*) (b + 28 * i)));
      // Empty strings read back as '.', mirroring the notation Strings accepts.
      text += s == "" ? "." : s;
    }
    return text;
  }

  static void Free(byte* b, int count)
  {
    Module1.DestroyWideStringRange(null, (std.wstring*) b, (std.wstring*) (b + 28 * count));
    Module1.delete(b);
  }

  [Fact]
  public void ConstructionCopiesEachStringOfTheEntry()
  {
    byte* source = Strings("ABCDE");
    byte* target = Strings(".....");
    // The first target string is destroyed so that ConstructWideString can build it again from
    // source. Only that slot changes, giving "A....".
    Module1.WideStringDestroy((std.wstring*) target);
    Module1.ConstructWideString(null, (std.wstring*) target, (std.wstring*) source);
    Assert.Equal("A....", Read(target, 5));
    Module1.DestroyWideStringRange(null, (std.wstring*) target, (std.wstring*) (target + 140));
    // A function-info construct copies all five strings.
    Module1.ConstructFuncInfo(null, (F.sFuncInfo*) target, (F.sFuncInfo*) source);
    Assert.Equal("ABCDE", Read(target, 5));
    Module1.DestroyWideStringRange(null, (std.wstring*) target, (std.wstring*) (target + 140));
    // An operator-info record covers four strings, so the fifth slot reads empty.
    Module1.ConstructOpInfo(null, (F.sOpInfo*) target, (F.sOpInfo*) source);
    Assert.Equal("ABCD.", Read(target, 5));
    // A null destination is accepted and nothing is built.
    Module1.ConstructWideString(null, null, (std.wstring*) source);
    Module1.ConstructFuncInfo(null, null, (F.sFuncInfo*) source);
    Module1.ConstructOpInfo(null, null, (F.sOpInfo*) source);
    Free(target, 5);
    Free(source, 5);
  }

  [Fact]
  public void CopiesRunFrontToBackAndReturnTheEndOfTheTarget()
  {
    foreach (var (k, copy) in new (int, Copy)[]
    {
      (5, (f, l, d) => (byte*) Module1.CopyFuncInfos((F.sFuncInfo*) f, (F.sFuncInfo*) l, (F.sFuncInfo*) d, default, default, default)),
      (4, (f, l, d) => (byte*) Module1.CopyOpInfos((F.sOpInfo*) f, (F.sOpInfo*) l, (F.sOpInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyConstInfos((F.sConstInfo*) f, (F.sConstInfo*) l, (F.sConstInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyVarInfos((F.sVarInfo*) f, (F.sVarInfo*) l, (F.sVarInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyExcepInfos((F.sExcepInfo*) f, (F.sExcepInfo*) l, (F.sExcepInfo*) d, default, default, default)),
    })
    {
      string text = Letters.Substring(0, 3 * k);
      byte* b = Strings(text);
      // An empty range copies nothing and returns the destination as given.
      Assert.True(copy(b, b, b + 28) == b + 28);
      // This copy overlaps toward a lower address. With k = 2 and "ABCDEF", records 1 and 2 land
      // on records 0 and 1, giving "CDEFEF". The result b + 56k is the end of the written part.
      Assert.True(copy(b + 28 * k, b + 84 * k, b) == b + 56 * k);
      Assert.Equal(text.Substring(k) + text.Substring(2 * k), Read(b, 3 * k));
      Free(b, 3 * k);
    }
  }

  [Fact]
  public void BackwardCopiesRunBackToFrontAndReturnTheStartOfTheTarget()
  {
    foreach (var (k, copy) in new (int, Copy)[]
    {
      (5, (f, l, d) => (byte*) Module1.CopyFuncInfosBackward((F.sFuncInfo*) f, (F.sFuncInfo*) l, (F.sFuncInfo*) d, default, default, default)),
      (4, (f, l, d) => (byte*) Module1.CopyOpInfosBackward((F.sOpInfo*) f, (F.sOpInfo*) l, (F.sOpInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyConstInfosBackward((F.sConstInfo*) f, (F.sConstInfo*) l, (F.sConstInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyVarInfosBackward((F.sVarInfo*) f, (F.sVarInfo*) l, (F.sVarInfo*) d, default, default, default)),
      (2, (f, l, d) => (byte*) Module1.CopyExcepInfosBackward((F.sExcepInfo*) f, (F.sExcepInfo*) l, (F.sExcepInfo*) d, default, default, default)),
    })
    {
      string text = Letters.Substring(0, 3 * k);
      byte* b = Strings(text);
      Assert.True(copy(b, b, b + 28) == b + 28);
      // Records 0 and 1 are copied so they end where record 2 ends. Going back to front keeps the
      // overlapping source intact, so with k = 2 "ABCDEF" becomes "ABABCD". The result is the
      // start of the target, b + 28k.
      Assert.True(copy(b, b + 56 * k, b + 84 * k) == b + 28 * k);
      Assert.Equal(text.Substring(0, k) + text.Substring(0, 2 * k), Read(b, 3 * k));
      Free(b, 3 * k);
    }
    byte* s = Strings("ABC");
    // Moving "A" and "B" into slots 1 and 2 returns s + 28. The vacated slot 0 ends up holding
    // "C", as the assertion shows.
    Assert.True(Module1.MoveWideStringsBackward((std.wstring*) s, (std.wstring*) (s + 56), (std.wstring*) (s + 84)) == s + 28);
    Assert.Equal("CAB", Read(s, 3));
    Free(s, 3);
  }

  [Fact]
  public void FillGivesEachEntryOfTheRangeTheValue()
  {
    foreach (var (k, fill) in new (int, Fill)[]
    {
      (5, (f, l, v) => Module1.FillFuncInfos((F.sFuncInfo*) f, (F.sFuncInfo*) l, (F.sFuncInfo*) v)),
      (4, (f, l, v) => Module1.FillOpInfos((F.sOpInfo*) f, (F.sOpInfo*) l, (F.sOpInfo*) v)),
      (2, (f, l, v) => Module1.FillConstInfos((F.sConstInfo*) f, (F.sConstInfo*) l, (F.sConstInfo*) v)),
      (2, (f, l, v) => Module1.FillVarInfos((F.sVarInfo*) f, (F.sVarInfo*) l, (F.sVarInfo*) v)),
      (2, (f, l, v) => Module1.FillExcepInfos((F.sExcepInfo*) f, (F.sExcepInfo*) l, (F.sExcepInfo*) v)),
    })
    {
      // The value is the last record. With k = 2 and "ABCDEFGH" it is "GH", and filling records 0
      // and 1 gives "GHGHEFGH"; the empty fill before it changes nothing.
      string text = Letters.Substring(0, 4 * k), value = text.Substring(3 * k);
      byte* b = Strings(text);
      fill(b, b, b + 84 * k);
      fill(b, b + 56 * k, b + 84 * k);
      Assert.Equal(value + value + text.Substring(2 * k), Read(b, 4 * k));
      Free(b, 4 * k);
    }
  }

  [Fact]
  public void DestroyingARangeEmptiesOnlyItsEntries()
  {
    foreach (var (k, destroy) in new (int, Range)[]
    {
      (1, (f, l) => Module1.DestroyWideStringRange(null, (std.wstring*) f, (std.wstring*) l)),
      (5, (f, l) => Module1.DestroyFuncInfoRange(null, (F.sFuncInfo*) f, (F.sFuncInfo*) l)),
      (4, (f, l) => Module1.DestroyOpInfoRange(null, (F.sOpInfo*) f, (F.sOpInfo*) l)),
      (2, (f, l) => Module1.DestroyConstInfoRange(null, (F.sConstInfo*) f, (F.sConstInfo*) l)),
      (2, (f, l) => Module1.DestroyVarInfoRange(null, (F.sVarInfo*) f, (F.sVarInfo*) l)),
      (2, (f, l) => Module1.DestroyExcepInfoRange(null, (F.sExcepInfo*) f, (F.sExcepInfo*) l)),
    })
    {
      string text = Letters.Substring(0, 3 * k);
      byte* b = Strings(text);
      // Only the middle record is destroyed. Its strings read back empty while the records on
      // either side keep their letters.
      destroy(b + 28 * k, b + 56 * k);
      Assert.Equal(text.Substring(0, k) + new string('.', k) + text.Substring(2 * k), Read(b, 3 * k));
      Free(b, 3 * k);
    }
  }

  [Fact]
  public void TidyingEmptiesTheVector()
  {
    // Four ints hold the vector; Strings and the assertions use slots 1 to 3.
    int* vector = stackalloc int[4];
    foreach (var (k, tidy) in new (int, Tidy)[]
    {
      (1, v => Module1.TidyWideStringVector((std.vector<std.wstring>*) v)),
      (5, v => Module1.TidyFuncInfoVector((std.vector<CATLMTParserInfoFile.sFuncInfo>*) v)),
      (4, v => Module1.TidyOpInfoVector((std.vector<CATLMTParserInfoFile.sOpInfo>*) v)),
      (2, v => Module1.TidyConstInfoVector((std.vector<CATLMTParserInfoFile.sConstInfo>*) v)),
      (2, v => Module1.TidyVarInfoVector((std.vector<CATLMTParserInfoFile.sVarInfo>*) v)),
      (2, v => Module1.TidyExcepInfoVector((std.vector<CATLMTParserInfoFile.sExcepInfo>*) v)),
    })
    {
      Strings(Letters.Substring(0, 2 * k), vector);
      // Tidying destroys the strings, gives back the block and zeroes all three pointers.
      tidy(vector);
      Assert.Equal(new[] { 0, 0, 0 }, new[] { vector[1], vector[2], vector[3] });
      // A second tidy runs on the zeroed vector, where there is nothing left to release.
      tidy(vector);
    }
  }
}
