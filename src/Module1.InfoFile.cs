using System;
using System.Xml;

// Reading the info file into the object. The file is XML:
//   <infoFile>
//     <library><field>...</field> (up to six)</library>
//     <locale name="...">
//       <library>...</library>
//       <function> five <field>s </function>, <operation> four, <constant>, <variable>, <exception> two
//     </locale> ...
//   </infoFile>
// The file's library sets the six library strings in order, empty where it has fewer; a locale's
// replaces those it gives. Missing entry fields are empty.
internal partial class Module1
{
  /// <summary>
  /// Reads the info file: the locale list, and the library strings it gives for all its locales;
  /// no locale is chosen yet, so the entry lists are empty. E_FAIL when it cannot be read or holds
  /// no locale.
  /// </summary>
  internal static unsafe int LoadInfoFile(CATLMTParserInfoFile* p, char* fileName)
  {
    XmlElement file = Module1.ReadInfoFile(new string(fileName));
    if (file == null || file.SelectSingleNode("locale") == null)
      return -2147467259;
    // The absolute name the file was read under, so that SetLocale reads the same file after the
    // working directory changes.
    fixed (char* fullName = file.BaseURI)
      Module1.WideStringAssign((std.wstring*) ((IntPtr) p + 44), fullName);
    Module1.AssignEntries(p, 100, file.SelectNodes("locale"), "@name");
    Module1.TidyFuncInfoVector((std.vector<CATLMTParserInfoFile.sFuncInfo>*) ((IntPtr) p + 116));
    Module1.TidyOpInfoVector((std.vector<CATLMTParserInfoFile.sOpInfo>*) ((IntPtr) p + 132));
    Module1.TidyConstInfoVector((std.vector<CATLMTParserInfoFile.sConstInfo>*) ((IntPtr) p + 148));
    Module1.TidyVarInfoVector((std.vector<CATLMTParserInfoFile.sVarInfo>*) ((IntPtr) p + 164));
    Module1.TidyExcepInfoVector((std.vector<CATLMTParserInfoFile.sExcepInfo>*) ((IntPtr) p + 180));
    Module1.AssignLibrary(p, file);
    return 0;
  }

  /// <summary>
  /// Replaces the five entry lists and the library strings with those of the locale; E_FAIL for a
  /// locale the file does not have.
  /// </summary>
  internal static unsafe int SetLocale(CATLMTParserInfoFile* p, char* locale)
  {
    XmlElement file = Module1.ReadInfoFile(new string(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 44))));
    XmlElement chosen = null;
    if (file != null)
    {
      foreach (XmlElement candidate in file.SelectNodes("locale"))
      {
        if (candidate.GetAttribute("name") == new string(locale))
        {
          chosen = candidate;
          break;
        }
      }
    }
    if (chosen == null)
      return -2147467259;
    Module1.AssignLibrary(p, file);
    Module1.AssignLibrary(p, chosen);
    Module1.AssignEntries(p, 116, chosen.SelectNodes("function"), "field");
    Module1.AssignEntries(p, 132, chosen.SelectNodes("operation"), "field");
    Module1.AssignEntries(p, 148, chosen.SelectNodes("constant"), "field");
    Module1.AssignEntries(p, 164, chosen.SelectNodes("variable"), "field");
    Module1.AssignEntries(p, 180, chosen.SelectNodes("exception"), "field");
    return 0;
  }

  internal static XmlElement ReadInfoFile(string fileName)
  {
    XmlDocument document = new XmlDocument();
    try
    {
      document.Load(fileName);
    }
    catch (Exception)
    {
      return null;
    }
    return document.DocumentElement.Name == "infoFile" ? document.DocumentElement : null;
  }

  internal static unsafe void AssignLibrary(CATLMTParserInfoFile* p, XmlElement owner)
  {
    XmlNodeList given = owner.SelectNodes("library/field");
    for (int field = 0; field < (owner == owner.OwnerDocument.DocumentElement ? 6 : given.Count) && field < 6; ++field)
    {
      fixed (char* text = field < given.Count ? given[field].InnerText : "")
        Module1.WideStringAssign((std.wstring*) ((IntPtr) p + 196 + field * 28), text);
    }
  }

  /// <summary>
  /// Replaces the vector at the object's offset with one entry for each element of entries, its
  /// strings the text of the element's first fields (empty where it has fewer): the old entries
  /// are destroyed, and each new one is constructed from a temporary entry in a block of their size.
  /// </summary>
  internal static unsafe void AssignEntries(CATLMTParserInfoFile* p, int offset, XmlNodeList entries, string field)
  {
    IntPtr vector = (IntPtr) p + offset;
    int fields = offset == 100 ? 1 : (offset == 116 ? 5 : (offset == 132 ? 4 : 2));
    switch (offset)
    {
      case 100: Module1.TidyWideStringVector((std.vector<std.wstring>*) vector); break;
      case 116: Module1.TidyFuncInfoVector((std.vector<CATLMTParserInfoFile.sFuncInfo>*) vector); break;
      case 132: Module1.TidyOpInfoVector((std.vector<CATLMTParserInfoFile.sOpInfo>*) vector); break;
      case 148: Module1.TidyConstInfoVector((std.vector<CATLMTParserInfoFile.sConstInfo>*) vector); break;
      case 164: Module1.TidyVarInfoVector((std.vector<CATLMTParserInfoFile.sVarInfo>*) vector); break;
      default: Module1.TidyExcepInfoVector((std.vector<CATLMTParserInfoFile.sExcepInfo>*) vector); break;
    }
    if (entries.Count == 0)
      return;
    byte* first = (byte*) Module1.@new((uint) (entries.Count * fields * 28));
    if (first == null)
      Module1.ThrowOutOfMemory();
    *(IntPtr*) (vector + 4) = (IntPtr) first;
    *(IntPtr*) (vector + 8) = (IntPtr) first;
    *(IntPtr*) (vector + 12) = (IntPtr) (first + entries.Count * fields * 28);
    std.wstring* entry = stackalloc std.wstring[fields];
    foreach (XmlNode source in entries)
    {
      XmlNodeList given = source.SelectNodes(field);
      for (int column = 0; column < fields; ++column)
      {
        fixed (char* text = column < given.Count ? given[column].InnerText : "")
          Module1.WideStringAssign(Module1.WideStringConstruct(entry + column), text);
      }
      byte* last = *(byte**) (vector + 8);
      switch (offset)
      {
        case 100: Module1.ConstructWideString((std.allocator<std.wstring>*) vector, (std.wstring*) last, entry); break;
        case 116: Module1.ConstructFuncInfo((std.allocator<CATLMTParserInfoFile.sFuncInfo>*) vector, (CATLMTParserInfoFile.sFuncInfo*) last, (CATLMTParserInfoFile.sFuncInfo*) entry); break;
        case 132: Module1.ConstructOpInfo((std.allocator<CATLMTParserInfoFile.sOpInfo>*) vector, (CATLMTParserInfoFile.sOpInfo*) last, (CATLMTParserInfoFile.sOpInfo*) entry); break;
        default:
          // An entry of two strings is made of two empty strings, then filled from the temporary one.
          Module1.WideStringConstruct((std.wstring*) last);
          Module1.WideStringConstruct((std.wstring*) (last + 28));
          if (offset == 148)
            Module1.FillConstInfos((CATLMTParserInfoFile.sConstInfo*) last, (CATLMTParserInfoFile.sConstInfo*) (last + 56), (CATLMTParserInfoFile.sConstInfo*) entry);
          else if (offset == 164)
            Module1.FillVarInfos((CATLMTParserInfoFile.sVarInfo*) last, (CATLMTParserInfoFile.sVarInfo*) (last + 56), (CATLMTParserInfoFile.sVarInfo*) entry);
          else
            Module1.FillExcepInfos((CATLMTParserInfoFile.sExcepInfo*) last, (CATLMTParserInfoFile.sExcepInfo*) (last + 56), (CATLMTParserInfoFile.sExcepInfo*) entry);
          break;
      }
      *(IntPtr*) (vector + 8) = (IntPtr) (last + fields * 28);
      Module1.DestroyWideStringRange((std.vector<std.wstring>*) vector, entry, entry + fields);
    }
  }
}
