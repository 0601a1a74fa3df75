/*
 * Exercises the registrar helpers. Values are written under subkeys of Software\RegistrarTests and
 * read back with RegQueryValueExA. Other facts cover the replacement map, hex digits, path
 * splitting and character search. Text arguments are passed as ANSI copies in unmanaged memory.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

public unsafe class RegistrarTests
{
  [DllImport("winstub", CallingConvention = CallingConvention.StdCall)]
  static extern int RegQueryValueExA(HKEY__* key, sbyte* name, uint* reserved, uint* type, byte* data, uint* size);

  static sbyte* A(string text) => (sbyte*) Marshal.StringToHGlobalAnsi(text);

  static ATL.CRegKey Open(string name)
  {
    ATL.CRegKey key;
    uint disposition;
    // The new key's handle is written into the 4-byte CRegKey, which Read later reads back as the
    // handle.
    Assert.Equal(0, Module1.RegCreateKeyExA((HKEY__*) 0x80000001, A("Software\\RegistrarTests\\" + name), 0, null, 0, 0, null, (HKEY__**) &key, &disposition));
    return key;
  }

  static byte[] Read(ATL.CRegKey key, string name, uint type)
  {
    // size goes in as the buffer length and comes back as the number of bytes stored, which is
    // used to trim the result.
    uint found, size = 64;
    var data = new byte[size];
    fixed (byte* p = data)
      Assert.Equal(0, RegQueryValueExA(*(HKEY__**) &key, A(name), null, &found, p, &size));
    Assert.Equal(type, found);
    return data.Take((int) size).ToArray();
  }

  /// <summary>
  /// This returns the HRESULT of the COMException the action must throw.
  /// </summary>
  static int Fails(Action action) => Assert.Throws<COMException>(action).HResult;

  [Fact]
  public void StringValueKeepsItsTypeAndTerminatingNull()
  {
    ATL.CRegKey key = Open("String");
    var k = &key;
    // The last argument is the value type, which Read checks; the stored data includes the
    // terminating null, so "abc" takes four bytes.
    Assert.Equal(0, Module1.SetRegStringValue(k, A("s"), A("abc"), 1));
    Assert.Equal(0, Module1.SetRegStringValue(k, A("e"), A("%x%"), 2));
    Assert.Equal("abc\0", string.Concat(Read(key, "s", 1).Select(b => (char) b)));
    Assert.Equal("%x%\0", string.Concat(Read(key, "e", 2).Select(b => (char) b)));
    // A null value throws instead of returning a code.
    Assert.Equal(-2147467259, Fails(() => Module1.SetRegStringValue(k, A("s"), null, 1)));
  }

  [Fact]
  public void MultiStringValueCountsEachStringAndTheFinalNull()
  {
    ATL.CRegKey key = Open("Multi");
    var k = &key;
    // This list holds "a", "bc" and then an empty string; storage ends at that double null, so six
    // bytes are kept and "d" is dropped.
    sbyte* list = stackalloc sbyte[] { 97, 0, 98, 99, 0, 0, 100, 0 };
    Assert.Equal(0, Module1.SetRegMultiStringValue(k, A("m"), list));
    Assert.Equal(new byte[] { 97, 0, 98, 99, 0, 0 }, Read(key, "m", 7));
    Assert.Equal(-2147467259, Fails(() => Module1.SetRegMultiStringValue(k, A("m"), null)));
  }

  [Fact]
  public void BinaryValueKeepsItsBytes()
  {
    ATL.CRegKey key = Open("Binary");
    byte* bytes = stackalloc byte[] { 1, 0, 2, 0 };
    // Exactly the given length is stored: the zero inside is kept and the fourth byte is dropped.
    Assert.Equal(0, Module1.SetRegBinaryValue(&key, A("b"), bytes, 3));
    Assert.Equal(new byte[] { 1, 0, 2 }, Read(key, "b", 3));
  }

  [Fact]
  public void ClosingAKeyClearsItsHandleAndSkipsAClearedOne()
  {
    ATL.CRegKey key = Open("Close");
    Assert.Equal(0, Module1.CloseRegKey(&key));
    Assert.Equal(0, *(int*) &key);
    // A cleared handle is skipped and reports 0. The made-up handle 4 gives the nonzero result 6,
    // and DestroyRegKey clears the handle as well.
    Assert.Equal(0, Module1.CloseRegKey(&key));
    *(int*) &key = 4;
    Assert.Equal(6, Module1.CloseRegKey(&key));
    key = Open("Close");
    Module1.DestroyRegKey(&key);
    Assert.Equal(0, *(int*) &key);
  }

  [Fact]
  public void ClearingReplacementsEmptiesTheMapAddedTo()
  {
    ATL.CRegObject registrar = default;
    // The replacement map starts at +4 of CRegObject as three ints: key array, value array and
    // count.
    int* map = (int*) ((byte*) &registrar + 4);
    var keys = new[] { (IntPtr) Module1.@new(4), (IntPtr) Module1.@new(4) };
    var values = new[] { (IntPtr) Module1.@new(8), (IntPtr) Module1.@new(8) };
    for (int i = 0; i < 2; i++)
    {
      sbyte* key = (sbyte*) keys[i];
      char* value = (char*) values[i];
      // Each successful add returns 1 and stores its key and value at the same index of the two
      // arrays.
      Assert.Equal(1, Module1.AddReplacement((ATL.ReplacementMap*) map, &key, &value));
    }
    Assert.Equal(2, map[2]);
    Assert.Equal(keys, new[] { ((IntPtr*) map[0])[0], ((IntPtr*) map[0])[1] });
    Assert.Equal(values, new[] { ((IntPtr*) map[1])[0], ((IntPtr*) map[1])[1] });
    Assert.Equal(0, Module1.RegObjectClearReplacements(&registrar));
    Assert.Equal(new[] { 0, 0, 0 }, new[] { map[0], map[1], map[2] });
  }

  [Fact]
  public void HexDigitsMapToTheirValuesAndOtherCharactersToZero()
  {
    // The range covers every sbyte, including negative high bytes. Upper- and lower-case hex
    // digits map to 0–15 and every other character maps to 0, the same value as '0'.
    for (int c = -128; c < 128; c++)
    {
      int expected = Math.Max(0, "0123456789ABCDEF".IndexOf(char.ToUpperInvariant((char) c)));
      Assert.Equal(expected, Module1.HexDigitValue((sbyte) c));
      Assert.Equal(expected, Module1.MachineHexDigitValue(null, (sbyte) c));
    }
  }

  [Fact]
  public void ExtensionIsTheLastDotAfterTheLastBackslash()
  {
    // The dot must come after the last backslash. For "d.x\\name" the result is the terminating
    // null (extension length 0), and for "n.tar.gz" only ".gz" counts.
    foreach (var (path, extension) in new[] { ("d.x\\n.tar.gz", ".gz"), ("d.x\\name", ""), ("a.b", ".b") })
    {
      sbyte* p = A(path);
      sbyte* found = Module1.FindFileExtension(p);
      Assert.Equal(path.Length - extension.Length, (int) (found - p));
    }
    Assert.True(Module1.FindFileExtension(null) == null);
  }

  [Fact]
  public void DirectoryRunsThroughTheLastSeparator()
  {
    // The length runs through the last backslash, slash or colon: "C:\\dir\\" is 7, "a/b/" is 4
    // and "C:" is 2; with no separator it is 0.
    foreach (var (path, length) in new[] { ("C:\\dir\\f.txt", 7), ("a/b/c", 4), ("C:f", 2), ("file", 0) })
      fixed (char* p = path)
        Assert.Equal((uint) length, Module1.GetDirectoryLength(p));
    Assert.Equal(0U, Module1.GetDirectoryLength(null));
  }

  [Fact]
  public void CharacterIsFoundAtItsFirstWholeCharacter()
  {
    sbyte* text = A("a=b=c");
    Assert.True(Module1.FindCharacter(text, (sbyte) '=') == text + 1);
    Assert.True(Module1.FindCharacter(text, (sbyte) 'x') == null);
    Assert.True(Module1.FindCharacter(null, (sbyte) '=') == null);
    sbyte* accented = stackalloc sbyte[] { unchecked((sbyte) 0xC3), unchecked((sbyte) 0xA9), 0 };
    // 0xA9 appears only as the second byte after 0xC3, and the search is expected to step over it
    // as part of that character.
    Assert.True(Module1.FindCharacter(accented, unchecked((sbyte) 0xA9)) == null);
  }
}
