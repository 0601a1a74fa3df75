/*
 * Each fact gets a new temporary XML info file and a new object, and Dispose releases both. The
 * file has locales en and fr with two entries of every kind. Every field's text is "locale kind id
 * field", so a returned entry shows exactly where it came from. The helpers wrap LoadInfoFile,
 * SetLocale and the getters, and free each returned BSTR.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public unsafe class InfoFileTests : IDisposable
{
  /// <summary>
  /// These are parallel arrays indexed by kind 0–4, in the same order as the switches in Count and
  /// Entry; a width is the number of strings in one entry.
  /// </summary>
  static readonly string[] Kinds = { "function", "operation", "constant", "variable", "exception" };
  static readonly int[] Widths = { 5, 4, 2, 2, 2 };
  readonly string file = Path.GetTempFileName();
  readonly CATLMTParserInfoFile* p;

  // Two locales with two entries of every kind; fr gives its own first library string.
  public InfoFileTests()
  {
    // The file-level library gives "library 0" to "library 5"; only fr overrides a field, and only
    // field 0.
    var xml = new StringBuilder("<infoFile><library>" + Fields("library", 6) + "</library>");
    foreach (string locale in new[] { "en", "fr" })
    {
      xml.Append($"<locale name='{locale}'>" + (locale == "fr" ? "<library><field>fr library 0</field></library>" : ""));
      for (int kind = 0; kind < 5; ++kind)
        for (int id = 0; id < 2; ++id)
          xml.Append($"<{Kinds[kind]}>{Fields($"{locale} {Kinds[kind]} {id}", Widths[kind])}</{Kinds[kind]}>");
      xml.Append("</locale>");
    }
    File.WriteAllText(file, xml + "</infoFile>");
    Assert.Equal(0, ServerTests.Create(Module1.IID_IATLMTParserInfoFile, null, out void* obj));
    p = (CATLMTParserInfoFile*) obj;
  }

  public void Dispose()
  {
    Module1.ReleaseObject((ATL.CComObject*) p);
    File.Delete(file);
  }

  static string Fields(string prefix, int count) => string.Concat(Enumerable.Range(0, count).Select(i => $"<field>{prefix} {i}</field>"));

  static string Take(IntPtr bstr)
  {
    string text = new string((char*) bstr);
    Module1.SysFreeString((char*) bstr);
    return text;
  }

  int Load(string name)
  {
    fixed (char* chars = name)
      return Module1.LoadInfoFile(p, chars);
  }

  int SetLocale(string name)
  {
    fixed (char* chars = name)
      return Module1.SetLocale(p, chars);
  }

  uint Count(int kind)
  {
    uint count = 0;
    switch (kind)
    {
      case 0: Module1.GetFunctionCount(p, &count); break;
      case 1: Module1.GetOperationCount(p, &count); break;
      case 2: Module1.GetConstantCount(p, &count); break;
      case 3: Module1.GetVariableCount(p, &count); break;
      default: Module1.GetExceptionCount(p, &count); break;
    }
    return count;
  }

  string[] Entry(int kind, uint id)
  {
    // Five slots cover the widest kind, function; only Widths[kind] of them are read and freed.
    IntPtr* slots = stackalloc IntPtr[5];
    switch (kind)
    {
      case 0: Module1.GetFunctionInfo(p, id, (SATLFuncInfo*) slots); break;
      case 1: Module1.GetOperationInfo(p, id, (SATLOpInfo*) slots); break;
      case 2: Module1.GetConstantInfo(p, id, (SATLConstInfo*) slots); break;
      case 3: Module1.GetVariableInfo(p, id, (SATLVarInfo*) slots); break;
      default: Module1.GetExceptionInfo(p, id, (SATLExcepInfo*) slots); break;
    }
    string[] fields = new string[Widths[kind]];
    for (int field = 0; field < fields.Length; ++field)
      fields[field] = Take(slots[field]);
    return fields;
  }

  void AssertLocale(string locale, string firstLibrary)
  {
    for (int kind = 0; kind < 5; ++kind)
    {
      Assert.Equal(2U, Count(kind));
      for (uint id = 0; id < 2; ++id)
        Assert.Equal(Enumerable.Range(0, Widths[kind]).Select(i => $"{locale} {Kinds[kind]} {id} {i}"), Entry(kind, id));
    }
    // Field 0 depends on the locale; the rest always come from the file's own library.
    Assert.Equal(new[] { firstLibrary, "library 1", "library 2", "library 3", "library 4", "library 5" }, Library());
  }

  string[] Library()
  {
    IntPtr* library = stackalloc IntPtr[6];
    Module1.GetLibraryInfo(p, (SATLLibInfo*) library);
    return Enumerable.Range(0, 6).Select(field => Take(library[field])).ToArray();
  }

  [Fact]
  public void LoadListsTheLocalesAndEachLocaleFillsEveryKind()
  {
    Assert.Equal(0, Load(file));
    uint count;
    Module1.GetLocaleCount(p, &count);
    Assert.Equal(2U, count);
    char* name;
    // Locale names keep file order, so index 1 is fr.
    Module1.GetLocaleName(p, 1U, &name);
    Assert.Equal("fr", Take((IntPtr) name));
    Module1.GetLocaleName(p, 0U, &name);
    Assert.Equal("en", Take((IntPtr) name));
    // Going back to en after fr shows that a locale's entries and library string replace the
    // previous ones instead of adding to them.
    foreach (string locale in new[] { "en", "fr", "en" })
    {
      Assert.Equal(0, SetLocale(locale));
      AssertLocale(locale, locale == "fr" ? "fr library 0" : "library 0");
    }
  }

  [Fact]
  public void UnreadableFilesAndUnknownLocalesFailAndLeaveTheObjectAsItWas()
  {
    // Before any load there is no stored file for SetLocale to read, so it fails.
    Assert.Equal(-2147467259, SetLocale("en"));
    Assert.Equal(0, Load(file));
    Assert.Equal(0, SetLocale("en"));
    // A file with no locale element is refused in the same way as a missing file.
    File.WriteAllText(file + ".empty", "<infoFile><library><field>other</field></library></infoFile>");
    Assert.Equal(-2147467259, Load(file + ".empty"));
    Assert.Equal(-2147467259, Load(file + ".missing"));
    File.Delete(file + ".empty");
    // After the failed loads and the unknown locale, the object still has the first file's locales
    // and en's data. The final SetLocale("fr") succeeds because the stored file name was not
    // overwritten.
    Assert.Equal(-2147467259, SetLocale("de"));
    uint count;
    Module1.GetLocaleCount(p, &count);
    Assert.Equal(2U, count);
    AssertLocale("en", "library 0");
    Assert.Equal(0, SetLocale("fr"));
  }

  [Fact]
  public void ANewFileOrLocaleKeepsNothingOfTheLastOne()
  {
    Assert.Equal(0, Load(file));
    Assert.Equal(0, SetLocale("fr"));
    string other = file + ".other";
    // This file-level library gives only field 0, so fields 1–5 become empty; fr gives two fields
    // and en gives none.
    File.WriteAllText(other, "<infoFile><library><field>other 0</field></library><locale name='en'/>"
      + "<locale name='fr'><library><field>fr 0</field><field>fr 1</field></library></locale></infoFile>");
    Assert.Equal(0, Load(other));
    // A new load empties all five entry lists until a locale is chosen.
    Assert.Equal(new uint[5], Enumerable.Range(0, 5).Select(Count).ToArray());
    Assert.Equal(new[] { "other 0", "", "", "", "", "" }, Library());
    Assert.Equal(0, SetLocale("fr"));
    Assert.Equal(new[] { "fr 0", "fr 1", "", "", "", "" }, Library());
    Assert.Equal(0, SetLocale("en"));
    // en gives no library, so its library falls back to the file-level strings and fr's two fields
    // are gone.
    Assert.Equal(new[] { "other 0", "", "", "", "", "" }, Library());
    File.Delete(other);
  }

  [Fact]
  public void ARelativeNameStillServesAfterTheDirectoryChanges()
  {
    string directory = Environment.CurrentDirectory;
    try
    {
      // The file is loaded by bare name from its own directory. LoadInfoFile stores the absolute
      // BaseURI, so SetLocale still finds the file after the directory is restored. The finally
      // block restores the directory even if an assertion throws.
      Environment.CurrentDirectory = Path.GetDirectoryName(file);
      Assert.Equal(0, Load(Path.GetFileName(file)));
      Environment.CurrentDirectory = directory;
      Assert.Equal(0, SetLocale("en"));
    }
    finally
    {
      Environment.CurrentDirectory = directory;
    }
  }
}
