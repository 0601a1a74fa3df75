using System.Runtime.InteropServices;

// The native types that Module1 reaches through pointers. Sizes are those of the 32-bit module;
// where the code reads a field, the comment gives its offset.

/// <summary>The info-file object. See Module1.CreateInfoFileObject for its layout.</summary>
[StructLayout(LayoutKind.Sequential, Size = 364)]
internal struct CATLMTParserInfoFile
{
  [StructLayout(LayoutKind.Sequential, Size = 140)] internal struct sFuncInfo { }
  [StructLayout(LayoutKind.Sequential, Size = 112)] internal struct sOpInfo { }
  [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct sConstInfo { }
  [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct sVarInfo { }
  [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct sExcepInfo { }
}

/// <summary>The module object: lock count at +8, its critical section at +16 and that section's flag at +40.</summary>
[StructLayout(LayoutKind.Sequential, Size = 44)]
internal struct CMTParserInfoFileModule { }

// Out-structures of the getters: one 4-byte string slot a field.
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct SATLFuncInfo { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct SATLOpInfo { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SATLConstInfo { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SATLVarInfo { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct SATLExcepInfo { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct SATLLibInfo { }

[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _RTL_CRITICAL_SECTION { }
internal struct HKEY__ { }
internal struct HINSTANCE__ { }
internal struct HRSRC__ { }
internal struct ITypeLib { }
internal struct IUnknown { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct _FILETIME { }
internal struct _SHFILEINFOA { }
internal struct _s__ThrowInfo { }
internal struct _EXCEPTION_POINTERS { }

/// <summary>A slot holding a GCHandle to a managed object.</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct gcroot { }

internal enum __enative_startup_state
{
  uninitialized,
  initializing,
  initialized,
}

namespace std
{
  // Strings: 28 bytes. Vectors: 16 bytes, first at +4, last at +8, end of storage at +12.
  [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct @string { }
  [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct wstring { }
  [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct vector<T> { }
  /// <summary>The allocator of a vector, passed as the vector itself.</summary>
  internal struct allocator<T> { }
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct exception { }
  /// <summary>Its message string lies at +12.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct logic_error { }
  internal struct _Nonscalar_ptr_iterator_tag { }
  internal struct _Range_checked_iterator_tag { }
  internal struct random_access_iterator_tag { }
  internal struct forward_iterator_tag { }
}

namespace ATL
{
  [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CRegKey { }
  /// <summary>A conversion buffer: pointer, then 128 inline bytes.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 132)] internal struct CW2A { }
  /// <summary>Temporary buffers of T: pointer, then 1024 or 256 inline bytes.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 1028)] internal struct CTempBuffer1024<T> { }
  [StructLayout(LayoutKind.Sequential, Size = 260)] internal struct CTempBuffer256<T> { }
  /// <summary>A string: a pointer to characters that follow a CStringData header.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CSimpleStringT { }
  /// <summary>Length at +4, allocated characters at +8, references at +12.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CStringData { }
  /// <summary>An array: data, size, allocated.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CSimpleArray { }
  /// <summary>Maps: key array, value array, count.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct AnsiMap { internal struct Wrapper { } }
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ReplacementMap { internal struct KeyWrapper { } internal struct ValueWrapper { } }
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CExpansionVector { }
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CVMExpansionVector { }
  [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct RGSDWORD { }
  [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct RGSBinary { }
  internal struct CRegParser { [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CParseBuffer { } }
  internal struct CComTypeInfoHolder { internal struct stringdispid { } }
  internal struct CComBSTR { }
  internal struct HeldBuffer { }
  internal struct HeldWideBuffer { }
  [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComCriticalSection { }
  /// <summary>A critical section pointer, then the owned flag at +4.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CComCritSecLock { }
  internal struct CComObjectRootEx { }
  internal struct CComAutoDeleteCriticalSection { }
  internal struct CAtlModule { }
  internal struct CAtlDllModuleT { }
  /// <summary>The replacement map lies at +4.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CRegObject { }
  internal struct CRegistryVirtualMachine { }
  internal struct CAtlBaseModule { }
  internal struct _ATL_CATMAP_ENTRY { }
  internal struct IDispatchImpl { }
  internal struct CComObject { }
  /// <summary>The class factory: reference count at +4.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CComClassFactory { }
  internal struct bg { }

  namespace _ATL_SAFE_ALLOCA_IMPL
  {
    /// <summary>The head of a list of 8-byte-headed blocks.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct CAtlSafeAllocBufferManager { [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAtlSafeAllocBufferNode { } }
  }
}

namespace CrtImplementationDetails
{
  internal struct Progress
  {
    internal enum State
    {
      NotStarted,
      Started,
      Finished,
    }
  }

  /// <summary>The start-up's handle slot, used through gcroot.</summary>
  [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }
  [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct GCHandleSlot { }
  internal class ThisModule { }
}
