using System;

// The module's start and the entry points a COM host calls.
internal partial class Module1
{
  internal static readonly Guid CLSID_ATLMTParserInfoFile = new Guid("3450B2D3-7649-4F5D-ADFD-DC244B0BE892");

  // What C++/CLI runs when the module is loaded: the start-up under a handle for its messages.
  static unsafe Module1()
  {
    CrtImplementationDetails.LanguageSupport languageSupport;
    Module1.CreateHandleAndReturn(&languageSupport);
    try
    {
      Module1.StartLanguageSupport(&languageSupport);
    }
    finally
    {
      Module1.FreeHandleOf(&languageSupport);
    }
  }

  /// <summary>Hands out a class factory for the info-file object, with one reference.</summary>
  internal static unsafe int DllGetClassObject(_GUID* rclsid, _GUID* riid, void** ppv)
  {
    *ppv = null;
    Guid clsid = Module1.CLSID_ATLMTParserInfoFile;
    if (Module1.IsEqualGUID(rclsid, (_GUID*) &clsid) == 0)
      return -2147221231;
    ATL.CComClassFactory* factory = (ATL.CComClassFactory*) Module1.calloc(1U, (uint) sizeof(ATL.CComClassFactory));
    if (factory == null)
      return -2147024882;
    Module1.AddRefClassFactory(factory);
    *ppv = factory;
    return 0;
  }

  /// <summary>
  /// The factory's CreateInstance: an object that is part of an outer one may only be asked for
  /// IUnknown.
  /// </summary>
  internal static unsafe int CreateInstance(ATL.CComClassFactory* p, void* pUnkOuter, _GUID* riid, void** ppv)
  {
    *ppv = null;
    if (pUnkOuter != null && Module1.IsIUnknownGuid(riid) == 0)
      return -2147221232;
    return Module1.CreateInstanceDispatch(pUnkOuter, riid, ppv);
  }

  internal static unsafe uint ReleaseClassFactory(ATL.CComClassFactory* p)
  {
    uint count = (uint) Module1.InterlockedDecrement((int*) ((IntPtr) p + 4));
    if (count == 0U)
      Module1.free(p);
    return count;
  }

  internal static unsafe uint ReleaseObject(ATL.CComObject* p)
  {
    uint count = (uint) Module1.InterlockedDecrement((int*) ((IntPtr) p + 12));
    if (count == 0U)
      Module1.ReleaseInfoFileObject((ATL.bg*) p);
    return count;
  }

  /// <summary>S_OK when no object or lock holds the module, else S_FALSE.</summary>
  internal static unsafe int DllCanUnloadNow()
  {
    return Module1.GetModuleLockCount((ATL.CAtlModule*) Module1.infoFileModule) == 0 ? 0 : 1;
  }
}
