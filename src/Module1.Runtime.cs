/*
 * Runs the native side of the module. It creates and frees the info-file COM object, which is laid
 * out at fixed byte offsets, and it copies and destroys that object's entries as runs of 28-byte
 * wide strings. It also grows or forks reference-counted ATL string blocks and keeps exit lists of
 * callbacks. InitializeDefaultDomain makes the module object once per process, while
 * InitializeLanguageSupport moves four progress states from Started to Finished around each
 * start-up stage. AppendExitEntry locks on exitListLock, so CreateExitListLock must run before any
 * callback is added, since locking on null throws; RunExitList calls the callbacks newest first
 * and then frees the list.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
  // uint.MaxValue: the module is not being loaded or unloaded by the native loader.
  internal static uint __native_dllmain_reason = uint.MaxValue;
  internal static uint __native_vcclrit_reason = uint.MaxValue;
  /// <summary>
  /// Moves from uninitialized through initializing to initialized in InitializeDefaultDomain, which
  /// builds the module object only while this is uninitialized.
  /// </summary>
  internal static __enative_startup_state __native_startup_state;
  // Whether the per-process part, the native part, and the native part from this module's own start
  // are initialised, and how many domains are.
  internal static bool initializedPerProcess;
  internal static bool initializedNative;
  internal static bool initializedNativeFromStart;
  internal static int initializedDomainCount;
  // The process exit list: first entry, next free entry, capacity.
  internal static unsafe void** __onexitbegin_m;
  internal static unsafe void** __onexitend_m;
  /// <summary>
  /// Counted in entries; when the list is full, AppendExitEntry doubles it.
  /// </summary>
  internal static uint __exit_list_size;
  // Guards the exit lists.
  internal static object exitListLock;
  // The module object, made by the native initialiser.
  internal static unsafe CMTParserInfoFileModule* infoFileModule;

  /// <summary>
  /// The object's own interface, one of the three that CreateInfoFileObject hands out.
  /// </summary>
  internal static readonly Guid IID_IATLMTParserInfoFile = new Guid("7382A90A-BF02-4E4D-8453-633333AF004A");
  internal static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");

  /// <summary>
  /// An sFuncInfo is five strings 28 bytes apart (140 bytes), and each one is copy-constructed from
  /// the matching string of _Src.
  /// </summary>
  internal static unsafe void CopyConstructFuncInfo(CATLMTParserInfoFile.sFuncInfo* _Dest, CATLMTParserInfoFile.sFuncInfo* _Src)
  {
    for (int field = 0; field < 5; ++field)
      Module1.WideStringConstruct((std.wstring*) ((IntPtr) _Dest + field * 28), (std.wstring*) ((IntPtr) _Src + field * 28));
  }

  /// <summary>
  /// Does the same as the function entry, but for four strings, which is 112 bytes.
  /// </summary>
  internal static unsafe void CopyConstructOpInfo(CATLMTParserInfoFile.sOpInfo* _Dest, CATLMTParserInfoFile.sOpInfo* _Src)
  {
    for (int field = 0; field < 4; ++field)
      Module1.WideStringConstruct((std.wstring*) ((IntPtr) _Dest + field * 28), (std.wstring*) ((IntPtr) _Src + field * 28));
  }

  // An entry is its strings side by side, so destroying it destroys that range of strings.
  internal static unsafe void DestroyFuncInfo(CATLMTParserInfoFile.sFuncInfo* p)
  {
    Module1.DestroyWideStringRange(null, (std.wstring*) p, (std.wstring*) ((IntPtr) p + 140));
  }

  internal static unsafe void DestroyConstInfo(std.allocator<CATLMTParserInfoFile.sConstInfo>* p, CATLMTParserInfoFile.sConstInfo* _Ptr)
  {
    // 56 bytes is two strings, and the variable and exception entries below use the same size.
    Module1.DestroyWideStringRange(null, (std.wstring*) _Ptr, (std.wstring*) ((IntPtr) _Ptr + 56));
  }

  internal static unsafe void DestroyVarInfo(std.allocator<CATLMTParserInfoFile.sVarInfo>* p, CATLMTParserInfoFile.sVarInfo* _Ptr)
  {
    Module1.DestroyWideStringRange(null, (std.wstring*) _Ptr, (std.wstring*) ((IntPtr) _Ptr + 56));
  }

  internal static unsafe void DestroyExcepInfo(std.allocator<CATLMTParserInfoFile.sExcepInfo>* p, CATLMTParserInfoFile.sExcepInfo* _Ptr)
  {
    Module1.DestroyWideStringRange(null, (std.wstring*) _Ptr, (std.wstring*) ((IntPtr) _Ptr + 56));
  }

  // Its callers pass the end as int and as uint, so it is taken as long.
  internal static unsafe void DestroyOpInfos(uint _First, long _Last, std.allocator<CATLMTParserInfoFile.sOpInfo>* p, std._Nonscalar_ptr_iterator_tag tag)
  {
    // Casting back to uint keeps the end a 32-bit address, matching _First.
    Module1.DestroyWideStringRange(null, (std.wstring*) _First, (std.wstring*) (uint) _Last);
  }

  /// <summary>
  /// Makes an info-file object and hands out the interface riid. The object: +8 the outer object
  /// it is part of (null for one of its own), +12 the reference count, +16 its critical section
  /// with the section's flag at +40, +44 the info file's name, +100 the locale list, +116
  /// functions, +132 operators, +148 constants, +164 variables, +180 exceptions, +196 to +336 the
  /// six library strings.
  /// </summary>
  internal static unsafe int CreateInfoFileObject(void* pv, _GUID* riid, void** ppv)
  {
    *ppv = null;
    // calloc zeroes the block, so every vector starts with null first, last and end pointers and
    // the reference count starts at zero.
    CATLMTParserInfoFile* p = (CATLMTParserInfoFile*) Module1.calloc(1U, (uint) sizeof(CATLMTParserInfoFile));
    // E_OUTOFMEMORY.
    if (p == null)
      return -2147024882;
    *(IntPtr*) ((IntPtr) p + 8) = (IntPtr) pv;
    Module1.WideStringConstruct((std.wstring*) ((IntPtr) p + 44));
    // Constructs the six library strings at 196, 224, and so on up to 336; 364 is the end of the
    // object.
    for (int offset = 196; offset < 364; offset += 28)
      Module1.WideStringConstruct((std.wstring*) ((IntPtr) p + offset));
    // The module is locked before anything can fail, because the failure path through
    // DestroyInfoFileObject unlocks it.
    Module1.LockModule((ATL.CAtlModule*) Module1.infoFileModule);
    int hr = Module1.InitializeCriticalSectionSafe((ATL.CComCriticalSection*) ((IntPtr) p + 16));
    if (hr == 0)
    {
      *((byte*) p + 40) = 1;
      // Any interface other than IUnknown, IDispatch or the info-file interface gives
      // E_NOINTERFACE.
      if (Module1.IsIUnknownGuid(riid) == 0 && !Module1.IsGuid(riid, Module1.IID_IDispatch) && !Module1.IsGuid(riid, Module1.IID_IATLMTParserInfoFile))
        hr = -2147467262;
    }
    if (hr != 0)
    {
      // Because the vectors are still zeroed, destroying them here has no entries to free.
      Module1.DestroyInfoFileObject(p);
      return hr;
    }
    *ppv = p;
    // The reference is taken only after success; ReleaseObject frees the object when the count
    // falls back to zero.
    Module1.AddRefObject((ATL.CComObject*) p);
    return 0;
  }

  /// <summary>
  /// The outer object pv is stored at +8 just as it is for a standalone object.
  /// </summary>
  internal static unsafe int CreateAggregatedInfoFileObject(void* pv, _GUID* riid, void** ppv)
  {
    return Module1.CreateInfoFileObject(pv, riid, ppv);
  }

  internal static unsafe bool IsGuid(_GUID* riid, Guid id)
  {
    // id is a local copy, so its address can be passed as a _GUID pointer.
    return Module1.InlineIsEqualGUID(riid, (_GUID*) &id) != 0;
  }

  internal static unsafe void DestroyInfoFileObject(CATLMTParserInfoFile* p)
  {
    Module1.DestroyWideStringVector((std.vector<std.wstring>*) ((IntPtr) p + 100));
    Module1.DestroyFuncInfoVector((std.vector<CATLMTParserInfoFile.sFuncInfo>*) ((IntPtr) p + 116));
    Module1.TidyOpInfoVector((std.vector<CATLMTParserInfoFile.sOpInfo>*) ((IntPtr) p + 132));
    Module1.DestroyConstInfoVector((std.vector<CATLMTParserInfoFile.sConstInfo>*) ((IntPtr) p + 148));
    Module1.DestroyVarInfoVector((std.vector<CATLMTParserInfoFile.sVarInfo>*) ((IntPtr) p + 164));
    Module1.DestroyExcepInfoVector((std.vector<CATLMTParserInfoFile.sExcepInfo>*) ((IntPtr) p + 180));
    // Destroys the six library strings from +196 up to the object's end at +364.
    Module1.DestroyWideStringRange(null, (std.wstring*) ((IntPtr) p + 196), (std.wstring*) ((IntPtr) p + 364));
    Module1.WideStringDestroy((std.wstring*) ((IntPtr) p + 44));
    Module1.DeleteModuleCriticalSection((ATL.CComObjectRootEx*) ((IntPtr) p + 12));
    // The memory is freed before the module is unlocked, so the module's lock count reaches zero
    // only after the object is gone.
    Module1.free(p);
    Module1.UnlockModule((ATL.CAtlModule*) Module1.infoFileModule);
  }

  internal static void AtlThrow(int hr)
  {
    throw new COMException(null, hr);
  }

  // A string's block is its CStringData header, then its characters and a terminating null.
  internal static unsafe void ForkString(ATL.CSimpleStringT* p, int nLength)
  {
    // The string pointer points at the characters, so the shared header starts 16 bytes before it.
    ATL.CStringData* shared = (ATL.CStringData*) (*(int*) p - 16);
    // Sized for the header plus nLength characters and a null; for nLength 10 this is 16 + 11 × 2
    // = 38 bytes.
    ATL.CStringData* own = (ATL.CStringData*) Module1.malloc((uint) (16 + (nLength + 1) * 2));
    if (own == null)
      Module1.ThrowOutOfMemory();
    // The new block keeps the old length and first header word but records nLength characters
    // allocated and a single reference.
    int length = *(int*) ((IntPtr) shared + 4);
    *(int*) own = *(int*) shared;
    *(int*) ((IntPtr) own + 4) = length;
    *(int*) ((IntPtr) own + 8) = nLength;
    *(int*) ((IntPtr) own + 12) = 1;
    // Copies length + 1 characters, so the terminating null comes across too.
    Module1.CopyWideChars((char*) ((IntPtr) own + 16), nLength + 1, *(char**) p, length + 1);
    // Drops this string's share of the old block, which other strings may still hold.
    Module1.InterlockedDecrement((int*) ((IntPtr) shared + 12));
    *(IntPtr*) p = (IntPtr) own + 16;
  }

  internal static unsafe void ReallocateString(ATL.CSimpleStringT* p, int nLength)
  {
    // Grows the block in place or moves it; only the allocated count changes, and the length stays
    // as it was.
    ATL.CStringData* data = (ATL.CStringData*) Module1._recalloc((void*) (*(int*) p - 16), (uint) (16 + (nLength + 1) * 2), 1U);
    if (data == null)
      Module1.ThrowOutOfMemory();
    *(int*) ((IntPtr) data + 8) = nLength;
    *(IntPtr*) p = (IntPtr) data + 16;
  }

  // What the module object holds is its critical section; DeleteModuleCriticalSection's flag makes
  // a second end do nothing.
  internal static unsafe void DestroyDllModule(ATL.CAtlDllModuleT* p)
  {
    Module1.DeleteModuleCriticalSection((ATL.CComObjectRootEx*) ((IntPtr) p + 12));
  }

  internal static unsafe int ClearExpansionVector(ATL.CExpansionVector* p)
  {
    // Offsets +0 and +4 hold two parallel pointer arrays and +8 holds their count; each element of
    // both arrays is deleted, then the same object is cleared as a replacement map.
    for (int index = 0; index < *(int*) ((IntPtr) p + 8); ++index)
    {
      Module1.delete(*(void**) (*(int*) p + index * 4));
      Module1.delete(*(void**) (*(int*) ((IntPtr) p + 4) + index * 4));
    }
    Module1.ClearReplacementMap((ATL.ReplacementMap*) p);
    return 0;
  }

  internal static unsafe void _atexit_m(delegate*<void> func)
  {
    // Adds to the process list, while _atexit_m_appdomain adds to the domain's list.
    Module1.AppendExitEntry(ref Module1.__onexitbegin_m, ref Module1.__onexitend_m, ref Module1.__exit_list_size, func);
  }

  internal static unsafe void _atexit_m_appdomain(delegate*<void> func)
  {
    Module1.AppendExitEntry(ref Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain, ref Module1.__exit_list_size_app_domain, func);
  }

  internal static unsafe void _exit_callback()
  {
    Module1.RunExitList(ref Module1.__onexitbegin_m, ref Module1.__onexitend_m);
  }

  internal static unsafe void _app_exit_callback()
  {
    Module1.RunExitList(ref Module1.__onexitbegin_app_domain, ref Module1.__onexitend_app_domain);
  }

  internal static unsafe void AppendExitEntry(ref void** first, ref void** next, ref uint size, delegate*<void> func)
  {
    lock (Module1.exitListLock)
    {
      // A full list doubles.
      uint count = (uint) (next - first);
      if (count == size)
      {
        // ReAllocHGlobal takes bytes: with 4-byte entries, size × 8 bytes holds twice as many; for
        // example, size 4 becomes 32 bytes, or 8 entries.
        first = (void**) Marshal.ReAllocHGlobal((IntPtr) first, (IntPtr) (size * 8U)).ToPointer();
        next = first + count;
        size *= 2U;
      }
      *next++ = func;
    }
  }

  internal static unsafe void RunExitList(ref void** first, ref void** next)
  {
    void** begin = first;
    if (begin == null)
      return;
    // The list is taken first, so it runs only once.
    first = null;
    // Walks back from next, so callbacks run in reverse order of registration.
    for (void** entry = next; entry != begin;)
      ((delegate*<void>) *--entry)();
    next = null;
    Marshal.FreeHGlobal((IntPtr) begin);
  }

  internal static bool ExitListLockExists()
  {
    return Module1.exitListLock != null;
  }

  internal static void CreateExitListLock()
  {
    // When callers race, only the first object to arrive is kept as the lock.
    Interlocked.CompareExchange(ref Module1.exitListLock, new object(), null);
  }

  // This module has both per-process and native initialisers.
  internal static bool HasPerProcessInitializers()
  {
    // Both of these always answer true, so what InitializeDefaultDomain does depends only on its
    // flags and the startup state.
    return true;
  }

  internal static bool HasNativeInitializers()
  {
    return true;
  }

  internal static unsafe void InitializeDefaultDomain()
  {
    if (!Module1.DefaultDomainNeedsInitialization())
      return;
    // The native part runs at most once, guarded both by initializedNative and by the state.
    if (Module1.HasNativeInitializers() && !Module1.initializedNative && Module1.__native_startup_state == __enative_startup_state.uninitialized)
    {
      Module1.__native_startup_state = __enative_startup_state.initializing;
      // The native initialiser makes the module object: no locks, and its critical section.
      Module1.infoFileModule = (CMTParserInfoFileModule*) Module1.calloc(1U, (uint) sizeof(CMTParserInfoFileModule));
      // The flag at +40 is set only when the section was actually created.
      if (Module1.InitializeCriticalSectionSafe((ATL.CComCriticalSection*) ((IntPtr) Module1.infoFileModule + 16)) == 0)
        *((byte*) Module1.infoFileModule + 40) = 1;
      Module1.__native_startup_state = __enative_startup_state.initialized;
      Module1.initializedNative = true;
      Module1.initializedNativeFromStart = true;
    }
    if (Module1.HasPerProcessInitializers() && !Module1.initializedPerProcess)
    {
      // The process exit list is made before the callback is registered, and initializedPerProcess
      // stops a second run.
      Module1._initatexit_m();
      Module1.RegisterAtexitCallback();
      Module1.initializedPerProcess = true;
    }
  }

  internal static unsafe void InitializeLanguageSupport(CrtImplementationDetails.LanguageSupport* p)
  {
    // The handle's message is set before each stage, so a failure names the stage it happened in.
    Module1.SetHandleTarget((gcroot*) p, "The C++ module failed to load during vtable initialization.\n");
    // The domain's own data takes its first values, the four states starting from NotStarted.
    Module1.ResetProgressStateA();
    Module1.progressStateA = CrtImplementationDetails.Progress.State.Started;
    Module1.ResetAppDomainRegistered();
    Module1.ResetExitHandled();
    Module1.ResetStartupFlag();
    Module1.ResetProgressStateC();
    Module1.ResetProgressStateB();
    Module1.ResetProgressStateD();
    Module1.progressStateA = CrtImplementationDetails.Progress.State.Finished;
    // Each later stage is marked Started before its work and Finished after it.
    Module1.progressStateB = CrtImplementationDetails.Progress.State.Started;
    Module1.InitializeDefaultAppDomain(p);
    Module1.progressStateB = CrtImplementationDetails.Progress.State.Finished;
    Module1.SetHandleTarget((gcroot*) p, "The C++ module failed to load during appdomain initialization.\n");
    Module1.progressStateC = CrtImplementationDetails.Progress.State.Started;
    Module1._initatexit_app_domain();
    Module1.RegisterAppDomainAtexit();
    Module1.progressStateC = CrtImplementationDetails.Progress.State.Finished;
    Module1.progressStateD = CrtImplementationDetails.Progress.State.Started;
    Module1.RegisterUnloadEvents(p);
    Module1.progressStateD = CrtImplementationDetails.Progress.State.Finished;
    // Set last, only after every stage has finished.
    Module1.appDomainRegistered = 1;
  }

  internal static unsafe void UninitializeDefaultDomain()
  {
    Module1.RunExitCallbacks(null);
  }

  internal static unsafe void TermInfoFileModuleAtExit()
  {
    // Ends the module object that InitializeDefaultDomain created.
    Module1.TermInfoFileModule(Module1.infoFileModule);
  }

  internal static unsafe void FreeLanguageHandle()
  {
    // Pins the static slot so that its address can be passed; the handle is freed only if it is
    // set.
    fixed (CrtImplementationDetails.GCHandleSlot* handle = &Module1.languageHandle)
    {
      if (Module1.GetHandleValue(handle) != null)
        Module1.FreeHandle((gcroot*) handle);
    }
  }
}
