/*
 * Drives the COM server's entry points the way a host process would, and checks three things: the
 * module's start-up and unload bookkeeping, its object reference counting, and the requests it
 * refuses. Create gets a class factory from DllGetClassObject, makes an object through it and
 * releases the factory at once, so each test sees only the object's own references.
 * DllCanUnloadNow reports module-wide state, so the tests check it straight after each create and
 * release.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests share Module1's static state, such as the live-object count behind DllCanUnloadNow and
/// the flags that unload clears, which is why test parallelization is turned off above.
/// </summary>
public unsafe class ServerTests
{
  static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

  // What a host does: the class factory from DllGetClassObject, CreateInstance, the factory's Release.
  internal static int Create(Guid riid, void* outer, out void* obj)
  {
    Guid clsid = Module1.CLSID_ATLMTParserInfoFile;
    void* factory;
    void* created;
    // Getting the factory must succeed. Only CreateInstance's result is handed back, so callers
    // can test refusals through it.
    Assert.Equal(0, Module1.DllGetClassObject((_GUID*) &clsid, (_GUID*) &riid, &factory));
    int hr = Module1.CreateInstance((ATL.CComClassFactory*) factory, outer, (_GUID*) &riid, &created);
    // The factory's count drops to 0 here while the created object keeps its own reference.
    Assert.Equal(0U, Module1.ReleaseClassFactory((ATL.CComClassFactory*) factory));
    obj = created;
    return hr;
  }

  [Fact]
  public void StartRunsOnceAndUnloadEndsItOnce()
  {
    // All four progress states are finished and each counter is 1, so module start-up has
    // completed exactly once before this test looks.
    var finished = CrtImplementationDetails.Progress.State.Finished;
    Assert.Equal(new[] { finished, finished, finished, finished },
      new[] { Module1.progressStateA, Module1.progressStateB, Module1.progressStateC, Module1.progressStateD });
    Assert.Equal(1, Module1.appDomainRegistered);
    Assert.Equal(1, Module1.initializedDomainCount);
    // The difference between end and begin counts entries, not bytes, so each on-exit table holds
    // one entry.
    Assert.Equal(1L, Module1.__onexitend_m - Module1.__onexitbegin_m);
    Assert.Equal(1L, Module1.__onexitend_app_domain - Module1.__onexitbegin_app_domain);
    byte* module = (byte*) Module1.infoFileModule;
    Assert.Equal(1, module[40]);
    fixed (CrtImplementationDetails.GCHandleSlot* handle = &Module1.languageHandle)
    {
      // A handle is allocated into languageHandle so that the unload can be seen clearing it to 0.
      Module1.AllocHandle((gcroot*) handle);
      Module1.OnAppDomainUnload(null, EventArgs.Empty);
      Assert.Equal(0, *(int*) handle);
    }
    // Unload resets the byte at offset 40 of infoFileModule, nulls both on-exit tables and clears
    // the per-process and native init flags.
    Assert.Equal(0, module[40]);
    Assert.True(Module1.__onexitbegin_m == null && Module1.__onexitbegin_app_domain == null);
    Assert.False(Module1.initializedPerProcess || Module1.initializedNative);
    Assert.Equal(0, Module1.initializedDomainCount);
    // A second unload keeps the domain count at 0 rather than letting it fall below.
    Module1.OnAppDomainUnload(null, EventArgs.Empty);
    Assert.Equal(0, Module1.initializedDomainCount);
  }

  [Fact]
  public void ObjectCountsReferencesAndItsLastReleaseDestroysIt()
  {
    // The same lifetime rules hold whichever of the three supported interfaces is asked for.
    foreach (Guid riid in new[] { IID_IUnknown, Module1.IID_IDispatch, Module1.IID_IATLMTParserInfoFile })
    {
      Assert.Equal(0, Create(riid, null, out void* obj));
      // While the object is alive DllCanUnloadNow answers 1; once the final release destroys it,
      // 0.
      Assert.Equal(1, Module1.DllCanUnloadNow());
      // AddRef and Release return the new count, tracing 1 to 2, back to 1, then 0.
      Assert.Equal(2U, Module1.AddRefObject((ATL.CComObject*) obj));
      Assert.Equal(1U, Module1.ReleaseObject((ATL.CComObject*) obj));
      Assert.Equal(1, Module1.DllCanUnloadNow());
      Assert.Equal(0U, Module1.ReleaseObject((ATL.CComObject*) obj));
      Assert.Equal(0, Module1.DllCanUnloadNow());
    }
  }

  [Fact]
  public void UnknownInterfaceAggregationAndClassAreRefused()
  {
    // An interface id the object does not implement is refused, the out pointer stays null and no
    // object remains alive.
    Assert.Equal(-2147467262, Create(Guid.NewGuid(), null, out void* obj));
    Assert.True(obj == null);
    Assert.Equal(0, Module1.DllCanUnloadNow());
    int outer;
    // With an outer object passed, only IUnknown may be requested; any other interface gets its
    // own refusal code.
    Assert.Equal(-2147221232, Create(Module1.IID_IATLMTParserInfoFile, &outer, out obj));
    Assert.Equal(0, Create(IID_IUnknown, &outer, out obj));
    Assert.Equal(0U, Module1.ReleaseObject((ATL.CComObject*) obj));
    Guid other = Guid.NewGuid();
    void* factory;
    // A class id the module does not serve is refused by DllGetClassObject itself, before any
    // factory exists.
    Assert.Equal(-2147221231, Module1.DllGetClassObject((_GUID*) &other, (_GUID*) &other, &factory));
  }
}
