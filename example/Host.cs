/*
 * Runs as a command-line COM client of the info-file module and exits 1 on any failure, else 0. It
 * gets a class factory, creates one object and drops the factory, then passes copies of both
 * arguments to LoadInfoFile and SetLocale. After SetLocale, one stack buffer is reused for every
 * getter, and each returned string is copied and freed by Take. The argument copies and the object
 * are released on every path past creation, and then the module's unload state is printed.
 */
using System;

// Does a COM host's part: gets the info-file object, loads a file, chooses a locale and prints
// every list with its entries and the library strings.
//   Example.exe <info file> <locale>
internal static unsafe class Host
{
  static int Main(string[] args)
  {
    // Anything other than exactly two arguments returns 1 before any COM call; ExampleTests
    // depends on this.
    if (args.Length != 2)
    {
      Console.WriteLine("usage: Example.exe <info file> <locale>");
      return 1;
    }
    Guid clsid = Module1.CLSID_ATLMTParserInfoFile;
    Guid iid = Module1.IID_IATLMTParserInfoFile;
    void* factory;
    void* obj;
    if (Check("DllGetClassObject", Module1.DllGetClassObject((_GUID*) &clsid, (_GUID*) &iid, &factory)))
      return 1;
    // The outcome is held in failed so that the factory reference from DllGetClassObject is
    // dropped before returning, whether or not CreateInstance succeeded.
    bool failed = Check("CreateInstance", Module1.CreateInstance((ATL.CComClassFactory*) factory, null, (_GUID*) &iid, &obj));
    Module1.ReleaseClassFactory((ATL.CComClassFactory*) factory);
    if (failed)
      return 1;
    CATLMTParserInfoFile* p = (CATLMTParserInfoFile*) obj;
    char* file = Bstr(args[0]);
    char* locale = Bstr(args[1]);
    // If loading fails, the locale list and SetLocale are skipped and failed stays true, so the
    // exit code is 1.
    failed = Check("LoadInfoFile", Module1.LoadInfoFile(p, file));
    if (!failed)
    {
      uint count;
      Module1.GetLocaleCount(p, &count);
      for (uint id = 0; id < count; ++id)
      {
        char* name;
        Module1.GetLocaleName(p, id, &name);
        Console.WriteLine("locale " + Take((IntPtr) name));
      }
      failed = Check("SetLocale", Module1.SetLocale(p, locale));
    }
    if (!failed)
    {
      // Six pointer slots match the widest out-structure, the library's six strings; narrower
      // getters fill only the first slots.
      IntPtr* slots = stackalloc IntPtr[6];
      uint count;
      Module1.GetFunctionCount(p, &count);
      for (uint id = 0; id < count; ++id)
        Print("function", Module1.GetFunctionInfo(p, id, (SATLFuncInfo*) slots), slots, 5);
      Module1.GetOperationCount(p, &count);
      for (uint id = 0; id < count; ++id)
        Print("operation", Module1.GetOperationInfo(p, id, (SATLOpInfo*) slots), slots, 4);
      Module1.GetConstantCount(p, &count);
      for (uint id = 0; id < count; ++id)
        Print("constant", Module1.GetConstantInfo(p, id, (SATLConstInfo*) slots), slots, 2);
      Module1.GetVariableCount(p, &count);
      for (uint id = 0; id < count; ++id)
        Print("variable", Module1.GetVariableInfo(p, id, (SATLVarInfo*) slots), slots, 2);
      Module1.GetExceptionCount(p, &count);
      for (uint id = 0; id < count; ++id)
        Print("exception", Module1.GetExceptionInfo(p, id, (SATLExcepInfo*) slots), slots, 2);
      Print("library", Module1.GetLibraryInfo(p, (SATLLibInfo*) slots), slots, 6);
    }
    // LoadInfoFile and SetLocale copy these strings into managed strings, so they can be freed
    // even when a call failed.
    Module1.SysFreeString(file);
    Module1.SysFreeString(locale);
    Module1.ReleaseObject((ATL.CComObject*) obj);
    // This is checked after the last release, so S_OK means nothing still holds the module; it
    // does not change the exit code.
    Console.WriteLine("DllCanUnloadNow: " + (Module1.DllCanUnloadNow() == 0 ? "S_OK" : "S_FALSE"));
    return failed ? 1 : 0;
  }

  /// <summary>
  /// Negative means the HRESULT failure bit is set; X8 prints its two's-complement form, e.g.
  /// -2147467259 as 0x80004005.
  /// </summary>
  static bool Check(string call, int hr)
  {
    if (hr < 0)
      Console.WriteLine($"{call} failed: 0x{hr:X8}");
    return hr < 0;
  }

  /// <summary>
  /// The string is pinned only while SysAllocString copies it; the BSTR outlives the pin and needs
  /// SysFreeString.
  /// </summary>
  static char* Bstr(string text)
  {
    fixed (char* chars = text)
      return Module1.SysAllocString(chars);
  }

  /// <summary>
  /// This copies up to the first null and then frees the BSTR, so the pointer must not be used
  /// afterwards.
  /// </summary>
  static string Take(IntPtr bstr)
  {
    string text = new string((char*) bstr);
    Module1.SysFreeString((char*) bstr);
    return text;
  }

  static void Print(string kind, int hr, IntPtr* slots, int fields)
  {
    // On failure no slot is read or freed.
    if (Check(kind, hr))
      return;
    string[] texts = new string[fields];
    for (int field = 0; field < fields; ++field)
      texts[field] = Take(slots[field]);
    Console.WriteLine(kind + ": " + string.Join(" | ", texts));
  }
}
