/*
 * Lets managed code read and build the native objects of a COM component that describes a parser:
 * its locales, functions, operations, constants, variables, exceptions and library fields.
 * P/Invoke declarations reach native string, registry, resource, COM and C runtime routines, and
 * unsafe helpers read those objects at fixed byte offsets. Query methods take a
 * CATLMTParserInfoFile pointer, count a vector by dividing the distance from its begin word to its
 * end word by the element size, and hand each string out as a new BSTR. Another group reproduces
 * ATL helpers: temporary buffers with inline storage, growable arrays and maps, registry key
 * wrappers, and checked copies that turn C runtime error codes into thrown HRESULTs. The last part
 * runs module startup and teardown through a GCHandle that holds the current failure message, a
 * shared domain counter, unload handlers that act at most once, and exit lists kept in
 * fixed-address statics.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
  /// <summary>
  /// Once-flag for OnAppDomainUnload: Interlocked.Exchange sets it to 1, and only the caller that
  /// saw 0 runs the exit work. ResetExitHandled puts it back to 0. FixedAddressValueType keeps each
  /// of these statics at one address, so native code can hold pointers to them.
  /// </summary>
  [FixedAddressValueType]
  internal static int exitHandled = 0;
  /// <summary>
  /// One of four progress states; in this class only its Reset method touches it, restoring the
  /// default value.
  /// </summary>
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State progressStateA;
  /// <summary>
  /// Cleared by ResetStartupFlag; no method shown here reads it.
  /// </summary>
  [FixedAddressValueType]
  internal static bool startupFlag = false;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State progressStateB;
  /// <summary>
  /// Must be non-zero before OnAppDomainUnload does anything, so unload events that arrive before
  /// registration has finished are ignored. ResetAppDomainRegistered sets it back to 0.
  /// </summary>
  [FixedAddressValueType]
  internal static int appDomainRegistered = 0;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State progressStateC;
  [FixedAddressValueType]
  internal static CrtImplementationDetails.Progress.State progressStateD;
  /// <summary>
  /// Capacity of the per-domain exit list in entries; _initatexit_app_domain sets it to 32 to match
  /// its 128-byte block of 4-byte slots.
  /// </summary>
  [FixedAddressValueType]
  internal static uint __exit_list_size_app_domain = 0;
  /// <summary>
  /// A GCHandleSlot holds a handle as a raw word; GetHandleValue turns such a word back into a
  /// GCHandle, or returns null while the word is 0.
  /// </summary>
  [FixedAddressValueType]
  internal static CrtImplementationDetails.GCHandleSlot languageHandle;
  // The exit lists hold their function pointers as void*: Mono's JIT aborts on any method that
  // names a pointer to a function pointer type.
  [FixedAddressValueType]
  internal static unsafe void** __onexitbegin_app_domain;
  /// <summary>
  /// End of the used part of the per-domain exit list; it starts equal to the begin pointer, which
  /// marks the list as empty.
  /// </summary>
  [FixedAddressValueType]
  internal static unsafe void** __onexitend_app_domain;

  /// <summary>
  /// ThisCall imports take the native object as their first argument, self, the way a member
  /// function receives its object; this overload builds the narrow string at self from another one.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.@string* NarrowStringConstruct(std.@string* self, std.@string* other);

  /// <summary>
  /// Builds the narrow string at self from a zero-terminated byte array.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.@string* NarrowStringConstruct(std.@string* self, sbyte* chars);

  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void NarrowStringDestroy(std.@string* self);

  /// <summary>
  /// Returns the zero-terminated characters of the string; GetLogicErrorMessage uses it to read the
  /// message of a native exception.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* NarrowStringCStr(std.@string* self);

  /// <summary>
  /// Builds an empty wide string in the memory at self.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.wstring* WideStringConstruct(std.wstring* self);

  /// <summary>
  /// Shares its managed name with the default constructor but is bound by EntryPoint to the copy
  /// constructor, so the argument list decides which native routine runs.
  /// </summary>
  [DllImport("winstub", EntryPoint = "WideStringCopyConstruct", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.wstring* WideStringConstruct(std.wstring* self, std.wstring* other);

  /// <summary>
  /// Destroys a wide string in place. The Tidy and DestroyWideStringRange loops call it on each
  /// 28-byte slot before the whole block is deleted.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void WideStringDestroy(std.wstring* self);

  /// <summary>
  /// Assigns other into a string that already exists. The Copy and Fill helpers depend on it, so
  /// the destination slots they write must already hold live strings.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.wstring* WideStringAssign(std.wstring* self, std.wstring* other);

  /// <summary>
  /// Same managed name as the copy assignment, bound to a separate entry point that assigns from a
  /// zero-terminated UTF-16 array.
  /// </summary>
  [DllImport("winstub", EntryPoint = "WideStringAssignChars", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.wstring* WideStringAssign(std.wstring* self, char* chars);

  /// <summary>
  /// MarshalAs U2 passes the char as a 16-bit value, which matches a wide character on the native
  /// side.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.wstring* WideStringAppend(std.wstring* self, [MarshalAs(UnmanagedType.U2)] char ch);

  /// <summary>
  /// Returns the zero-terminated UTF-16 buffer of the string; every Get...Info method passes it to
  /// SysAllocString to hand out a copy.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe char* WideStringCStr(std.wstring* self);

  /// <summary>
  /// Exchanges the contents of two strings; MoveWideStringsBackward moves elements this way instead
  /// of copying them.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void WideStringSwap(std.wstring* self, std.wstring* other);

  /// <summary>
  /// CharNextA steps over one character, which can be two bytes in a multi-byte code page, so
  /// FindFileExtension and FindCharacter use it instead of adding one to the pointer.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe sbyte* CharNextA(sbyte* lpsz);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int InterlockedDecrement(int* lpAddend);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int InterlockedIncrement(int* lpAddend);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* lpCriticalSection);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint GetModuleFileNameA(HINSTANCE__* hModule, sbyte* lpFilename, uint nSize);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int lstrlenA(sbyte* lpString);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int MultiByteToWideChar(uint codePage, uint dwFlags, sbyte* lpMultiByteStr, int cbMultiByte, char* lpWideCharStr, int cchWideChar);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int _resetstkoflw();

  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* malloc(uint size);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int LoadTypeLib(char* szFile, ITypeLib** pptlib);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int LoadRegTypeLib(_GUID* rguid, ushort wVerMajor, ushort wVerMinor, uint lcid, ITypeLib** pptlib);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void SysFreeString(char* bstrString);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint SysStringLen(char* pbstr);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int lstrlenW(char* lpString);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _recalloc(void* memblock, uint num, uint size);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void RaiseException(uint dwExceptionCode, uint dwExceptionFlags, uint nNumberOfArguments, uint* lpArguments);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe char* SysAllocString(char* psz);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void DeleteCriticalSection(
    _RTL_CRITICAL_SECTION* lpCriticalSection);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern uint GetLastError();

  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* calloc(uint num, uint size);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int WideCharToMultiByte(
    uint codePage,
    uint dwFlags,
    char* lpWideCharStr,
    int cchWideChar,
    sbyte* lpMultiByteStr,
    int cbMultiByte,
    sbyte* lpDefaultChar,
    int* lpUsedDefaultChar);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegOpenKeyExA(
    HKEY__* hKey,
    sbyte* lpSubKey,
    uint ulOptions,
    uint samDesired,
    HKEY__** phkResult);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegCloseKey(HKEY__* hKey);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegCreateKeyExA(
    HKEY__* hKey,
    sbyte* lpSubKey,
    uint reserved,
    sbyte* lpClass,
    uint dwOptions,
    uint samDesired,
    _SECURITY_ATTRIBUTES* lpSecurityAttributes,
    HKEY__** phkResult,
    uint* lpdwDisposition);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegEnumKeyExA(
    HKEY__* hKey,
    uint dwIndex,
    sbyte* lpName,
    uint* lpcchName,
    uint* lpReserved,
    sbyte* lpClass,
    uint* lpcchClass,
    _FILETIME* lpftLastWriteTime);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegDeleteKeyA(HKEY__* hKey, sbyte* lpSubKey);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegSetValueExA(
    HKEY__* hKey,
    sbyte* lpValueName,
    uint reserved,
    uint dwType,
    byte* lpData,
    uint cbData);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int IsDBCSLeadByte(byte testChar);

  /// <summary>
  /// Declared without DllImport, unlike most of its neighbours; PreserveSig keeps the return value
  /// exactly as native code produces it.
  /// </summary>
  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe HINSTANCE__* GetResourceInstanceAt(ATL.CAtlBaseModule* self, int i);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe HRSRC__* FindResourceExA(
    HINSTANCE__* hModule,
    sbyte* lpType,
    sbyte* lpName,
    ushort wLanguage);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* LoadResource(HINSTANCE__* hModule, HRSRC__* hResInfo);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* LockResource(void* hResData);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint SizeofResource(
    HINSTANCE__* hModule,
    HRSRC__* hResInfo);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe HRSRC__* FindResourceA(
    HINSTANCE__* hModule,
    sbyte* lpName,
    sbyte* lpType);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int VarUI4FromStr(char* strIn, uint lcid, uint dwFlags, uint* pulOut);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int _mbsnbcpy_s(byte* strDest, uint sizeInBytes, byte* strSource, uint count);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int lstrcmpiA(sbyte* lpString1, sbyte* lpString2);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int strcpy_s(sbyte* dest, uint dest_size, sbyte* src);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe HINSTANCE__* GetModuleHandleA(sbyte* lpModuleName);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int StringFromCLSID(_GUID* rclsid, char** lplpsz);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void CoTaskMemFree(void* pv);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe uint SHGetFileInfoA(
    sbyte* pszPath,
    uint dwFileAttributes,
    _SHFILEINFOA* psfi,
    uint cbFileInfo,
    uint uFlags);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void SetNativeFlag(
    [MarshalAs(UnmanagedType.U1)] bool value);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void _invalid_parameter_noinfo();

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* AllocateNative(uint size);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void __CxxUnregisterExceptionObject(
    void* pStorage,
    int bRethrow);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern int __CxxQueryExceptionSize();

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxDetectRethrow(void* pExcept);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxRegisterExceptionObject(void* pExcept, void* pStorage);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __CxxExceptionFilter(
    void* pExcept,
    void* pType,
    int adjectives,
    void* ppBuildCatchObject);

  /// <summary>
  /// Native allocation entry point; delete further down releases the element blocks of the vectors
  /// that the Tidy methods clear.
  /// </summary>
  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* @new(uint size);

  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* ExceptionConstruct(
    std.exception* self,
    std.exception* other);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void _CxxThrowException(void* pExceptionObject, _s__ThrowInfo* pThrowInfo);

  [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void free(void* memblock);

  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* ExceptionConstruct(std.exception* self);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int memcpy_s(
    void* dest,
    uint destSize,
    void* src,
    uint count);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void ReleaseNative(void* memory);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void delete(void* memory);

  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void ExceptionDestroy(std.exception* self);

  [DllImport("winstub", CallingConvention = CallingConvention.ThisCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe std.exception* ExceptionConstruct(std.exception* self, sbyte** message);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int CoCreateInstance(
    _GUID* rclsid,
    IUnknown* pUnkOuter,
    uint dwClsContext,
    _GUID* riid,
    void** ppv);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int StringFromGUID2(_GUID* rguid, char* lpsz, int cchMax);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int strcat_s(sbyte* strDestination, uint numberOfElements, sbyte* strSource);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegQueryInfoKeyA(
    HKEY__* hKey,
    sbyte* lpClass,
    uint* lpcchClass,
    uint* lpReserved,
    uint* lpcSubKeys,
    uint* lpcbMaxSubKeyLen,
    uint* lpcbMaxClassLen,
    uint* lpcValues,
    uint* lpcbMaxValueNameLen,
    uint* lpcbMaxValueLen,
    uint* lpcbSecurityDescriptor,
    _FILETIME* lpftLastWriteTime);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int UnRegisterTypeLib(
    _GUID* libID,
    ushort wVerMajor,
    ushort wVerMinor,
    uint lcid,
    int syskind);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int wcsncpy_s(
    char* strDest,
    uint numberOfElements,
    char* strSource,
    uint count);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegisterTypeLib(ITypeLib* ptlib, char* szFullPath, char* szHelpDir);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern int SetThreadLocale(uint locale);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern uint GetThreadLocale();

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe HINSTANCE__* LoadLibraryExA(
    sbyte* lpLibFileName,
    void* hFile,
    uint dwFlags);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern unsafe void* CoTaskMemAlloc(uint cb);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* CoTaskMemRealloc(void* pv, uint cb);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int RegDeleteValueA(HKEY__* hKey, sbyte* lpValueName);

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int FreeLibrary(HINSTANCE__* hLibModule);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe void* _getFiberPtrId();

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void _amsg_exit(int rterrnum);

  [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void __security_init_cookie();

  [DllImport("winstub", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void Sleep(uint dwMilliseconds);

  /// <summary>
  /// Wraps a load failure together with its cause. StartLanguageSupport passes the message held in
  /// the language-support handle, so the text names the startup step that failed.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static void ThrowModuleLoadException(string message, Exception innerException)
  {
    throw new Exception(message, innerException);
  }

  [SuppressUnmanagedCodeSecurity]
  public static void ThrowModuleLoadException(
    string message)
  {
    throw new Exception(message);
  }

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void NativeCleanup();

  /// <summary>
  /// Used when cleanup after a failed load throws as well: the AggregateException keeps both the
  /// first failure and the cleanup failure, so neither is lost.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static void ThrowUnloadException(Exception innerException, Exception nestedException)
  {
    throw new AggregateException(innerException, nestedException);
  }

  /// <summary>
  /// Attaches the same handler to both DomainUnload and ProcessExit, so it can be called twice;
  /// OnAppDomainUnload uses exitHandled so that its work runs only once.
  /// </summary>
  [SuppressUnmanagedCodeSecurity]
  public static void RegisterUnloadHandler(EventHandler handler)
  {
    AppDomain.CurrentDomain.DomainUnload += handler;
    AppDomain.CurrentDomain.ProcessExit += handler;
  }

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern void _cexit();

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  [SuppressUnmanagedCodeSecurity]
  public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* pExPtrs);

  [DllImport("winstub", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
  [SuppressUnmanagedCodeSecurity]
  [MethodImpl(MethodImplOptions.Unmanaged)]
  public static extern void terminate();

  /// <summary>
  /// The message string sits 12 bytes into the native exception object. The returned pointer
  /// belongs to that string and stays valid only while the exception object exists.
  /// </summary>
  internal static unsafe sbyte* GetLogicErrorMessage(std.logic_error* p)
  {
    return Module1.NarrowStringCStr((std.@string*) ((IntPtr) p + 12));
  }

  /// <summary>
  /// A native vector keeps begin at +4, end at +8 and capacity at +12 of its own address. The
  /// locale vector starts 100 bytes into the info file and holds 28-byte wide strings, so the count
  /// is (end - begin) / 28: begin 0x1000 and end 0x1054 give 84 / 28 = 3. A null begin means
  /// nothing was ever stored and gives 0. The method always returns 0.
  /// </summary>
  internal static unsafe int GetLocaleCount(CATLMTParserInfoFile* p, uint* pNbLocales)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 100 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 100 + 8) - (int) begin) / 28;
    *pNbLocales = (uint) count;
    return 0;
  }

  /// <summary>
  /// Checks id against the locale count; with an empty vector or an id past the end it calls
  /// _invalid_parameter_noinfo before the element is read. The string is copied with
  /// SysAllocString, so the caller owns the BSTR and frees it with SysFreeString.
  /// </summary>
  internal static unsafe int GetLocaleName(CATLMTParserInfoFile* p, uint id, char** pLocale)
  {
    uint begin = *(uint*) ((IntPtr) p + 100 + 4);
    if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 100 + 8) - (int) begin) / 28))
      Module1._invalid_parameter_noinfo();
    // Element address is begin + id * 28: id 2 with begin 0x1000 gives 0x1038.
    std.wstring* locale = (std.wstring*) ((int) (id * 28U) + *(int*) ((IntPtr) p + 100 + 4));
    *pLocale = Module1.SysAllocString(Module1.WideStringCStr(locale));
    return 0;
  }

  /// <summary>
  /// Same count as GetLocaleCount for the function vector at offset 116. Its elements are 140
  /// bytes, five 28-byte strings, as GetFunctionInfo reads them.
  /// </summary>
  internal static unsafe int GetFunctionCount(CATLMTParserInfoFile* p, uint* pNbFuncs)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 116 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 116 + 8) - (int) begin) / 140;
    *pNbFuncs = (uint) count;
    return 0;
  }

  /// <summary>
  /// Operation vector at offset 132 with 112-byte elements, four strings each. The six vectors sit
  /// 16 bytes apart, from offset 100 to 180.
  /// </summary>
  internal static unsafe int GetOperationCount(CATLMTParserInfoFile* p, uint* pNbOps)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 132 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 132 + 8) - (int) begin) / 112;
    *pNbOps = (uint) count;
    return 0;
  }

  /// <summary>
  /// Constant vector at offset 148; each element is two strings, 56 bytes.
  /// </summary>
  internal static unsafe int GetConstantCount(CATLMTParserInfoFile* p, uint* pNbConsts)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 148 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 148 + 8) - (int) begin) / 56;
    *pNbConsts = (uint) count;
    return 0;
  }

  /// <summary>
  /// Variable vector at offset 164, 56-byte elements.
  /// </summary>
  internal static unsafe int GetVariableCount(CATLMTParserInfoFile* p, uint* pNbVars)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 164 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 164 + 8) - (int) begin) / 56;
    *pNbVars = (uint) count;
    return 0;
  }

  /// <summary>
  /// Exception vector at offset 180, 56-byte elements.
  /// </summary>
  internal static unsafe int GetExceptionCount(CATLMTParserInfoFile* p, uint* pNbExceps)
  {
    int count;
    uint begin = *(uint*) ((IntPtr) p + 180 + 4);
    if (begin == 0U)
      count = 0;
    else
      count = (*(int*) ((IntPtr) p + 180 + 8) - (int) begin) / 56;
    *pNbExceps = (uint) count;
    return 0;
  }

  /// <summary>
  /// Copies the five strings of function id into the five 4-byte slots of pFunc: field f is read at
  /// begin + id * 140 + f * 28 and stored at pFunc + f * 4. For id 2, field 3 is read at begin +
  /// 280 + 84 = begin + 364. The bounds check is repeated for every field, and each slot gets its
  /// own BSTR that the caller must free.
  /// </summary>
  internal static unsafe int GetFunctionInfo(CATLMTParserInfoFile* p, uint id, SATLFuncInfo* pFunc)
  {
    for (int field = 0; field < 5; ++field)
    {
      uint begin = *(uint*) ((IntPtr) p + 116 + 4);
      if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 116 + 8) - (int) begin) / 140))
        Module1._invalid_parameter_noinfo();
      std.wstring* text = (std.wstring*) (*(int*) ((IntPtr) p + 116 + 4) + (int) id * 140 + field * 28);
      *(IntPtr*) ((IntPtr) pFunc + field * 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr(text));
    }
    return 0;
  }

  /// <summary>
  /// Same as GetFunctionInfo for the operation vector: four strings of each 112-byte element go
  /// into four slots of pOp.
  /// </summary>
  internal static unsafe int GetOperationInfo(CATLMTParserInfoFile* p, uint id, SATLOpInfo* pOp)
  {
    for (int field = 0; field < 4; ++field)
    {
      uint begin = *(uint*) ((IntPtr) p + 132 + 4);
      if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 132 + 8) - (int) begin) / 112))
        Module1._invalid_parameter_noinfo();
      std.wstring* text = (std.wstring*) (*(int*) ((IntPtr) p + 132 + 4) + (int) id * 112 + field * 28);
      *(IntPtr*) ((IntPtr) pOp + field * 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr(text));
    }
    return 0;
  }

  /// <summary>
  /// Two strings per 56-byte constant element go into the first two slots of pConst.
  /// </summary>
  internal static unsafe int GetConstantInfo(CATLMTParserInfoFile* p, uint id, SATLConstInfo* pConst)
  {
    for (int field = 0; field < 2; ++field)
    {
      uint begin = *(uint*) ((IntPtr) p + 148 + 4);
      if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 148 + 8) - (int) begin) / 56))
        Module1._invalid_parameter_noinfo();
      std.wstring* text = (std.wstring*) (*(int*) ((IntPtr) p + 148 + 4) + (int) id * 56 + field * 28);
      *(IntPtr*) ((IntPtr) pConst + field * 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr(text));
    }
    return 0;
  }

  /// <summary>
  /// Two strings per 56-byte variable element go into the first two slots of pVar.
  /// </summary>
  internal static unsafe int GetVariableInfo(CATLMTParserInfoFile* p, uint id, SATLVarInfo* pVar)
  {
    for (int field = 0; field < 2; ++field)
    {
      uint begin = *(uint*) ((IntPtr) p + 164 + 4);
      if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 164 + 8) - (int) begin) / 56))
        Module1._invalid_parameter_noinfo();
      std.wstring* text = (std.wstring*) (*(int*) ((IntPtr) p + 164 + 4) + (int) id * 56 + field * 28);
      *(IntPtr*) ((IntPtr) pVar + field * 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr(text));
    }
    return 0;
  }

  /// <summary>
  /// Two strings per 56-byte exception element; the output parameter is named pVar but is filled
  /// the same way.
  /// </summary>
  internal static unsafe int GetExceptionInfo(CATLMTParserInfoFile* p, uint id, SATLExcepInfo* pVar)
  {
    for (int field = 0; field < 2; ++field)
    {
      uint begin = *(uint*) ((IntPtr) p + 180 + 4);
      if (begin == 0U || id >= (uint) ((*(int*) ((IntPtr) p + 180 + 8) - (int) begin) / 56))
        Module1._invalid_parameter_noinfo();
      std.wstring* text = (std.wstring*) (*(int*) ((IntPtr) p + 180 + 4) + (int) id * 56 + field * 28);
      *(IntPtr*) ((IntPtr) pVar + field * 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr(text));
    }
    return 0;
  }

  /// <summary>
  /// Copies six library strings that sit inline in the info file, 28 bytes apart from offset 196 to
  /// 336, into the six pointer slots of pLib. The slot is (source offset - 196) / 28 * 4, so offset
  /// 252 fills slot 8, which is written last, after slots 12, 16 and 20. Each slot receives a new
  /// BSTR owned by the caller.
  /// </summary>
  internal static unsafe int GetLibraryInfo(CATLMTParserInfoFile* p, SATLLibInfo* pLib)
  {
    *(IntPtr*) pLib = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 196)));
    *(IntPtr*) ((IntPtr) pLib + 4) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 224)));
    *(IntPtr*) ((IntPtr) pLib + 12) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 280)));
    *(IntPtr*) ((IntPtr) pLib + 16) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 308)));
    *(IntPtr*) ((IntPtr) pLib + 20) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 336)));
    *(IntPtr*) ((IntPtr) pLib + 8) = (IntPtr) Module1.SysAllocString(Module1.WideStringCStr((std.wstring*) ((IntPtr) p + 252)));
    return 0;
  }

  /// <summary>
  /// Gives no description text: the result is always null.
  /// </summary>
  internal static unsafe sbyte* GetObjectDescription()
  {
    return null;
  }

  /// <summary>
  /// A null out pointer returns a negative error code and nothing is written; otherwise it reports
  /// exactly one type info.
  /// </summary>
  internal static unsafe int GetTypeInfoCount(ATL.IDispatchImpl* p, uint* pctinfo)
  {
    if (pctinfo == null)
      return -2147467261;
    *pctinfo = 1U;
    return 0;
  }

  internal static unsafe void DestroyWideStringVector(std.vector<std.wstring>* p)
  {
    Module1.TidyWideStringVector(p);
  }

  /// <summary>
  /// Counts the 28-byte strings between begin and end; the byte difference is widened to ulong
  /// before the division. A null begin gives 0, and 140 bytes of data give 5.
  /// </summary>
  internal static unsafe uint WideStringVectorSize(std.vector<std.wstring>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 28UL);
    return (uint) count;
  }

  internal static unsafe void DestroyFuncInfoVector(std.vector<CATLMTParserInfoFile.sFuncInfo>* p)
  {
    Module1.TidyFuncInfoVector(p);
  }

  /// <summary>
  /// Same as WideStringVectorSize, with 140-byte elements.
  /// </summary>
  internal static unsafe uint FuncInfoVectorSize(std.vector<CATLMTParserInfoFile.sFuncInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 140UL);
    return (uint) count;
  }

  /// <summary>
  /// Destroys each operation element through DestroyOpInfos, frees the block with delete, then sets
  /// begin, end and capacity to 0. The zeroing also happens when begin was already null, so
  /// afterwards the vector always reads as empty and a second call frees nothing.
  /// </summary>
  internal static unsafe void TidyOpInfoVector(std.vector<CATLMTParserInfoFile.sOpInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    if (begin != 0U)
    {
      Module1.DestroyOpInfos(begin, *(int*) ((IntPtr) p + 8), (std.allocator<CATLMTParserInfoFile.sOpInfo>*) p, new std._Nonscalar_ptr_iterator_tag());
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  /// <summary>
  /// Same count as the other vector sizes, with 112-byte elements.
  /// </summary>
  internal static unsafe uint OpInfoVectorSize(std.vector<CATLMTParserInfoFile.sOpInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 112UL);
    return (uint) count;
  }

  internal static unsafe void DestroyConstInfoVector(std.vector<CATLMTParserInfoFile.sConstInfo>* p)
  {
    Module1.TidyConstInfoVector(p);
  }

  /// <summary>
  /// Counts 56-byte elements; a null begin gives 0.
  /// </summary>
  internal static unsafe uint ConstInfoVectorSize(std.vector<CATLMTParserInfoFile.sConstInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 56UL);
    return (uint) count;
  }

  internal static unsafe void DestroyVarInfoVector(std.vector<CATLMTParserInfoFile.sVarInfo>* p)
  {
    Module1.TidyVarInfoVector(p);
  }

  internal static unsafe uint VarInfoVectorSize(std.vector<CATLMTParserInfoFile.sVarInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 56UL);
    return (uint) count;
  }

  internal static unsafe void DestroyExcepInfoVector(std.vector<CATLMTParserInfoFile.sExcepInfo>* p)
  {
    Module1.TidyExcepInfoVector(p);
  }

  internal static unsafe uint ExcepInfoVectorSize(std.vector<CATLMTParserInfoFile.sExcepInfo>* p)
  {
    uint begin = *(uint*) ((IntPtr) p + 4);
    int count;
    if (begin == 0U)
      count = 0;
    else
      count = (int) ((ulong) (*(int*) ((IntPtr) p + 8) - (int) begin) / 56UL);
    return (uint) count;
  }

  /// <summary>
  /// A null pv creates a standalone object. A non-null pv means the new object is aggregated into
  /// pv, so pv goes to the aggregated creator as the controlling object.
  /// </summary>
  internal static unsafe int CreateInstanceDispatch(void* pv, _GUID* riid, void** ppv)
  {
    if (pv == null)
      return Module1.CreateInfoFileObject(null, riid, ppv);
    return Module1.CreateAggregatedInfoFileObject(pv, riid, ppv);
  }

  /// <summary>
  /// Walks from begin to end in 28-byte steps, destroying each string, deletes the block, then sets
  /// begin, end and capacity to 0 so the vector is empty and can be reused.
  /// </summary>
  internal static unsafe void TidyWideStringVector(std.vector<std.wstring>* p)
  {
    std.wstring* element = (std.wstring*) *(int*) ((IntPtr) p + 4);
    if (element != null)
    {
      std.wstring* last = *(std.wstring**) ((IntPtr) p + 8);
      while (element != last)
      {
        Module1.WideStringDestroy(element);
        element = (std.wstring*) ((IntPtr) element + 28);
      }
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  /// <summary>
  /// Same teardown as TidyWideStringVector, with 140-byte function elements each destroyed by
  /// DestroyFuncInfo.
  /// </summary>
  internal static unsafe void TidyFuncInfoVector(std.vector<CATLMTParserInfoFile.sFuncInfo>* p)
  {
    CATLMTParserInfoFile.sFuncInfo* element = *(CATLMTParserInfoFile.sFuncInfo**) ((IntPtr) p + 4);
    if (element != null)
    {
      CATLMTParserInfoFile.sFuncInfo* last = *(CATLMTParserInfoFile.sFuncInfo**) ((IntPtr) p + 8);
      while (element != last)
      {
        Module1.DestroyFuncInfo(element);
        element = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) element + 140);
      }
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  /// <summary>
  /// Same teardown with 56-byte elements; the vector pointer is passed to DestroyConstInfo as its
  /// allocator.
  /// </summary>
  internal static unsafe void TidyConstInfoVector(std.vector<CATLMTParserInfoFile.sConstInfo>* p)
  {
    CATLMTParserInfoFile.sConstInfo* element = *(CATLMTParserInfoFile.sConstInfo**) ((IntPtr) p + 4);
    if (element != null)
    {
      CATLMTParserInfoFile.sConstInfo* last = *(CATLMTParserInfoFile.sConstInfo**) ((IntPtr) p + 8);
      while (element != last)
      {
        Module1.DestroyConstInfo((std.allocator<CATLMTParserInfoFile.sConstInfo>*) p, element);
        element = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) element + 56);
      }
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  internal static unsafe void TidyVarInfoVector(std.vector<CATLMTParserInfoFile.sVarInfo>* p)
  {
    CATLMTParserInfoFile.sVarInfo* element = *(CATLMTParserInfoFile.sVarInfo**) ((IntPtr) p + 4);
    if (element != null)
    {
      CATLMTParserInfoFile.sVarInfo* last = *(CATLMTParserInfoFile.sVarInfo**) ((IntPtr) p + 8);
      while (element != last)
      {
        Module1.DestroyVarInfo((std.allocator<CATLMTParserInfoFile.sVarInfo>*) p, element);
        element = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) element + 56);
      }
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  internal static unsafe void TidyExcepInfoVector(std.vector<CATLMTParserInfoFile.sExcepInfo>* p)
  {
    CATLMTParserInfoFile.sExcepInfo* element = *(CATLMTParserInfoFile.sExcepInfo**) ((IntPtr) p + 4);
    if (element != null)
    {
      CATLMTParserInfoFile.sExcepInfo* last = *(CATLMTParserInfoFile.sExcepInfo**) ((IntPtr) p + 8);
      while (element != last)
      {
        Module1.DestroyExcepInfo((std.allocator<CATLMTParserInfoFile.sExcepInfo>*) p, element);
        element = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) element + 56);
      }
      Module1.delete(*(void**) ((IntPtr) p + 4));
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    *(int*) ((IntPtr) p + 12) = 0;
  }

  /// <summary>
  /// Destroys the strings in [_First, _Last) but leaves their memory in place. The distance must be
  /// a whole number of 28-byte steps, because the loop ends only when the pointers are equal.
  /// </summary>
  internal static unsafe void DestroyWideStringRange(std.vector<std.wstring>* p, std.wstring* _First, std.wstring* _Last)
  {
    while (_First != _Last)
    {
      Module1.WideStringDestroy(_First);
      _First = (std.wstring*) ((IntPtr) _First + 28);
    }
  }

  /// <summary>
  /// Frees the block; count is ignored because delete needs no size.
  /// </summary>
  internal static unsafe void DeallocateWideStrings(std.allocator<std.wstring>* p, std.wstring* _Ptr, uint count)
  {
    Module1.delete(_Ptr);
  }

  internal static unsafe void DestroyFuncInfoRange(
    std.vector<CATLMTParserInfoFile.sFuncInfo>* p,
    CATLMTParserInfoFile.sFuncInfo* _First,
    CATLMTParserInfoFile.sFuncInfo* _Last)
  {
    while (_First != _Last)
    {
      Module1.DestroyFuncInfo(_First);
      _First = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _First + 140);
    }
  }

  internal static unsafe void DeallocateFuncInfos(
    std.allocator<CATLMTParserInfoFile.sFuncInfo>* p,
    CATLMTParserInfoFile.sFuncInfo* _Ptr,
    uint count)
  {
    Module1.delete(_Ptr);
  }

  /// <summary>
  /// Hands the range to DestroyOpInfos, passing the pointers as uint, instead of looping itself.
  /// </summary>
  internal static unsafe void DestroyOpInfoRange(
    std.vector<CATLMTParserInfoFile.sOpInfo>* p,
    CATLMTParserInfoFile.sOpInfo* _First,
    CATLMTParserInfoFile.sOpInfo* _Last)
  {
    Module1.DestroyOpInfos((uint) _First, (uint) _Last, (std.allocator<CATLMTParserInfoFile.sOpInfo>*) p, new std._Nonscalar_ptr_iterator_tag());
  }

  internal static unsafe void DeallocateOpInfos(std.allocator<CATLMTParserInfoFile.sOpInfo>* p, CATLMTParserInfoFile.sOpInfo* _Ptr, uint count)
  {
    Module1.delete(_Ptr);
  }

  internal static unsafe void DestroyConstInfoRange(
    std.vector<CATLMTParserInfoFile.sConstInfo>* p,
    CATLMTParserInfoFile.sConstInfo* _First,
    CATLMTParserInfoFile.sConstInfo* _Last)
  {
    while (_First != _Last)
    {
      Module1.DestroyConstInfo((std.allocator<CATLMTParserInfoFile.sConstInfo>*) p, _First);
      _First = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) _First + 56);
    }
  }

  internal static unsafe void DeallocateConstInfos(
    std.allocator<CATLMTParserInfoFile.sConstInfo>* p,
    CATLMTParserInfoFile.sConstInfo* _Ptr,
    uint count)
  {
    Module1.delete(_Ptr);
  }

  internal static unsafe void DestroyVarInfoRange(std.vector<CATLMTParserInfoFile.sVarInfo>* p, CATLMTParserInfoFile.sVarInfo* _First, CATLMTParserInfoFile.sVarInfo* _Last)
  {
    while (_First != _Last)
    {
      Module1.DestroyVarInfo((std.allocator<CATLMTParserInfoFile.sVarInfo>*) p, _First);
      _First = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) _First + 56);
    }
  }

  internal static unsafe void DeallocateVarInfos(std.allocator<CATLMTParserInfoFile.sVarInfo>* p, CATLMTParserInfoFile.sVarInfo* _Ptr, uint count)
  {
    Module1.delete(_Ptr);
  }

  internal static unsafe void DestroyExcepInfoRange(
    std.vector<CATLMTParserInfoFile.sExcepInfo>* p,
    CATLMTParserInfoFile.sExcepInfo* _First,
    CATLMTParserInfoFile.sExcepInfo* _Last)
  {
    while (_First != _Last)
    {
      Module1.DestroyExcepInfo((std.allocator<CATLMTParserInfoFile.sExcepInfo>*) p, _First);
      _First = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) _First + 56);
    }
  }

  internal static unsafe void DeallocateExcepInfos(
    std.allocator<CATLMTParserInfoFile.sExcepInfo>* p,
    CATLMTParserInfoFile.sExcepInfo* _Ptr,
    uint count)
  {
    Module1.delete(_Ptr);
  }

  /// <summary>
  /// Increments the reference count held 12 bytes into the object and returns the new value; the
  /// interlocked call stops concurrent AddRefs from losing an update.
  /// </summary>
  internal static unsafe uint AddRefObject(ATL.CComObject* p)
  {
    return (uint) Module1.InterlockedIncrement((int*) ((IntPtr) p + 12));
  }

  /// <summary>
  /// The class factory keeps its reference count 4 bytes in.
  /// </summary>
  internal static unsafe uint AddRefClassFactory(ATL.CComClassFactory* p)
  {
    return (uint) Module1.InterlockedIncrement((int*) ((IntPtr) p + 4));
  }

  internal static unsafe void ReleaseInfoFileObject(ATL.bg* p)
  {
    Module1.DestroyInfoFileObject((CATLMTParserInfoFile*) p);
  }

  /// <summary>
  /// Moves [_First, _Last) so that it ends at _Dest, working from the last element down, which
  /// keeps the move correct when the target overlaps the source further right. Elements are
  /// swapped, not copied. With three strings at F, _Last = F + 84 and _Dest = F + 112: offset is
  /// 28, the swaps are (F+84, F+56), (F+56, F+28) and (F+28, F), and the result is F + 28, the
  /// start of the moved range.
  /// </summary>
  internal static unsafe std.wstring* MoveWideStringsBackward(std.wstring* _First, std.wstring* _Last, std.wstring* _Dest)
  {
    std.wstring* result = (std.wstring*) ((byte*) _Dest - (int) ((byte*) _Last - (byte*) _First) / 28 * 28);
    std.wstring* source = _Last;
    if (_First != _Last)
    {
      // Fixed distance from each source element to its target, taken from the end of both ranges.
      int offset = (int) ((byte*) _Dest - (byte*) _Last);
      do
      {
        source = (std.wstring*) ((IntPtr) source - 28);
        Module1.WideStringSwap((std.wstring*) ((byte*) source + offset), source);
      }
      while (source != _First);
    }
    return result;
  }

  /// <summary>
  /// Assigns the two strings of _Val into every 56-byte element of [_First, _Last). An empty range
  /// returns before _Val is read. Destination elements must already be built, because
  /// WideStringAssign overwrites live strings.
  /// </summary>
  internal static unsafe void FillConstInfos(
    CATLMTParserInfoFile.sConstInfo* _First,
    CATLMTParserInfoFile.sConstInfo* _Last,
    CATLMTParserInfoFile.sConstInfo* _Val)
  {
    if (_First == _Last)
      return;
    CATLMTParserInfoFile.sConstInfo* second = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) _Val + 28);
    do
    {
      Module1.WideStringAssign((std.wstring*) _First, (std.wstring*) _Val);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 28), (std.wstring*) second);
      _First = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) _First + 56);
    }
    while (_First != _Last);
  }

  /// <summary>
  /// Same fill for variable elements.
  /// </summary>
  internal static unsafe void FillVarInfos(
    CATLMTParserInfoFile.sVarInfo* _First,
    CATLMTParserInfoFile.sVarInfo* _Last,
    CATLMTParserInfoFile.sVarInfo* _Val)
  {
    if (_First == _Last)
      return;
    CATLMTParserInfoFile.sVarInfo* second = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) _Val + 28);
    do
    {
      Module1.WideStringAssign((std.wstring*) _First, (std.wstring*) _Val);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 28), (std.wstring*) second);
      _First = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) _First + 56);
    }
    while (_First != _Last);
  }

  /// <summary>
  /// Same fill for exception elements.
  /// </summary>
  internal static unsafe void FillExcepInfos(
    CATLMTParserInfoFile.sExcepInfo* _First,
    CATLMTParserInfoFile.sExcepInfo* _Last,
    CATLMTParserInfoFile.sExcepInfo* _Val)
  {
    if (_First == _Last)
      return;
    CATLMTParserInfoFile.sExcepInfo* second = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) _Val + 28);
    do
    {
      Module1.WideStringAssign((std.wstring*) _First, (std.wstring*) _Val);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 28), (std.wstring*) second);
      _First = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) _First + 56);
    }
    while (_First != _Last);
  }

  /// <summary>
  /// Forward copy of two-string elements to _Dest. offset is the fixed distance from each source to
  /// its target, and the return value, _Dest + count * 56, is the end of the written range: 3
  /// elements copied to 0x2000 return 0x20A8. Copying front to back keeps the result correct when
  /// the target lies before the source, as when a gap is closed.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sConstInfo* CopyConstInfos(
    CATLMTParserInfoFile.sConstInfo* _First,
    CATLMTParserInfoFile.sConstInfo* _Last,
    CATLMTParserInfoFile.sConstInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sConstInfo* result = (CATLMTParserInfoFile.sConstInfo*) ((byte*) _Dest + (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _First);
      do
      {
        Module1.WideStringAssign((std.wstring*) ((byte*) _First + offset), (std.wstring*) _First);
        CATLMTParserInfoFile.sConstInfo* second = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) _First + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
        _First = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) _First + 56);
      }
      while (_First != _Last);
    }
    return result;
  }

  /// <summary>
  /// Same forward copy for variable elements.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sVarInfo* CopyVarInfos(
    CATLMTParserInfoFile.sVarInfo* _First,
    CATLMTParserInfoFile.sVarInfo* _Last,
    CATLMTParserInfoFile.sVarInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sVarInfo* result = (CATLMTParserInfoFile.sVarInfo*) ((byte*) _Dest + (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _First);
      do
      {
        Module1.WideStringAssign((std.wstring*) ((byte*) _First + offset), (std.wstring*) _First);
        CATLMTParserInfoFile.sVarInfo* second = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) _First + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
        _First = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) _First + 56);
      }
      while (_First != _Last);
    }
    return result;
  }

  /// <summary>
  /// Same forward copy for exception elements.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sExcepInfo* CopyExcepInfos(
    CATLMTParserInfoFile.sExcepInfo* _First,
    CATLMTParserInfoFile.sExcepInfo* _Last,
    CATLMTParserInfoFile.sExcepInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sExcepInfo* result = (CATLMTParserInfoFile.sExcepInfo*) ((byte*) _Dest + (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _First);
      do
      {
        Module1.WideStringAssign((std.wstring*) ((byte*) _First + offset), (std.wstring*) _First);
        CATLMTParserInfoFile.sExcepInfo* second = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) _First + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
        _First = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) _First + 56);
      }
      while (_First != _Last);
    }
    return result;
  }

  /// <summary>
  /// Fills every 140-byte function element with the five strings of _Val; the field addresses
  /// inside _Val are computed once, before the loop.
  /// </summary>
  internal static unsafe void FillFuncInfos(
    CATLMTParserInfoFile.sFuncInfo* _First,
    CATLMTParserInfoFile.sFuncInfo* _Last,
    CATLMTParserInfoFile.sFuncInfo* _Val)
  {
    if (_First == _Last)
      return;
    CATLMTParserInfoFile.sFuncInfo* second = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Val + 28);
    CATLMTParserInfoFile.sFuncInfo* third = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Val + 56);
    CATLMTParserInfoFile.sFuncInfo* fourth = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Val + 84);
    CATLMTParserInfoFile.sFuncInfo* fifth = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Val + 112);
    do
    {
      Module1.WideStringAssign((std.wstring*) _First, (std.wstring*) _Val);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 28), (std.wstring*) second);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 56), (std.wstring*) third);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 84), (std.wstring*) fourth);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 112), (std.wstring*) fifth);
      _First = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _First + 140);
    }
    while (_First != _Last);
  }

  /// <summary>
  /// Same fill with four strings per 112-byte operation element.
  /// </summary>
  internal static unsafe void FillOpInfos(
    CATLMTParserInfoFile.sOpInfo* _First,
    CATLMTParserInfoFile.sOpInfo* _Last,
    CATLMTParserInfoFile.sOpInfo* _Val)
  {
    if (_First == _Last)
      return;
    CATLMTParserInfoFile.sOpInfo* second = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Val + 28);
    CATLMTParserInfoFile.sOpInfo* third = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Val + 56);
    CATLMTParserInfoFile.sOpInfo* fourth = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Val + 84);
    do
    {
      Module1.WideStringAssign((std.wstring*) _First, (std.wstring*) _Val);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 28), (std.wstring*) second);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 56), (std.wstring*) third);
      Module1.WideStringAssign((std.wstring*) ((IntPtr) _First + 84), (std.wstring*) fourth);
      _First = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _First + 112);
    }
    while (_First != _Last);
  }

  /// <summary>
  /// Copy-constructs a string in memory already allocated at _Ptr; a null _Ptr builds nothing but
  /// still counts as success. If construction throws, the finally block calls the two-argument
  /// delete, whose body is empty, so the memory stays with its owner.
  /// </summary>
  internal static unsafe void ConstructWideString(
    std.allocator<std.wstring>* p,
    std.wstring* _Ptr,
    std.wstring* _Val)
  {
    bool constructed = false;
    try
    {
      if (_Ptr != null)
        Module1.WideStringConstruct(_Ptr, _Val);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Same guarded construction for a function element through CopyConstructFuncInfo.
  /// </summary>
  internal static unsafe void ConstructFuncInfo(
    std.allocator<CATLMTParserInfoFile.sFuncInfo>* p,
    CATLMTParserInfoFile.sFuncInfo* _Ptr,
    CATLMTParserInfoFile.sFuncInfo* _Val)
  {
    bool constructed = false;
    try
    {
      if (_Ptr != null)
        Module1.CopyConstructFuncInfo(_Ptr, _Val);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Same guarded construction for an operation element.
  /// </summary>
  internal static unsafe void ConstructOpInfo(
    std.allocator<CATLMTParserInfoFile.sOpInfo>* p,
    CATLMTParserInfoFile.sOpInfo* _Ptr,
    CATLMTParserInfoFile.sOpInfo* _Val)
  {
    bool constructed = false;
    try
    {
      if (_Ptr != null)
        Module1.CopyConstructOpInfo(_Ptr, _Val);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        Module1.delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Copies five strings per element, moving source and destination forward together, and returns
  /// the end of the destination; with an empty range it returns _Dest unchanged.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sFuncInfo* CopyFuncInfos(
    CATLMTParserInfoFile.sFuncInfo* _First,
    CATLMTParserInfoFile.sFuncInfo* _Last,
    CATLMTParserInfoFile.sFuncInfo* _Dest,
    std.forward_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    if (_First != _Last)
    {
      do
      {
        Module1.WideStringAssign((std.wstring*) _Dest, (std.wstring*) _First);
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 28), (std.wstring*) ((IntPtr) _First + 28));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 56), (std.wstring*) ((IntPtr) _First + 56));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 84), (std.wstring*) ((IntPtr) _First + 84));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 112), (std.wstring*) ((IntPtr) _First + 112));
        _Dest = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Dest + 140);
        _First = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _First + 140);
      }
      while (_First != _Last);
    }
    return _Dest;
  }

  /// <summary>
  /// Same forward copy with four strings per 112-byte element.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sOpInfo* CopyOpInfos(
    CATLMTParserInfoFile.sOpInfo* _First,
    CATLMTParserInfoFile.sOpInfo* _Last,
    CATLMTParserInfoFile.sOpInfo* _Dest,
    std.forward_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    if (_First != _Last)
    {
      do
      {
        Module1.WideStringAssign((std.wstring*) _Dest, (std.wstring*) _First);
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 28), (std.wstring*) ((IntPtr) _First + 28));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 56), (std.wstring*) ((IntPtr) _First + 56));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 84), (std.wstring*) ((IntPtr) _First + 84));
        _Dest = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Dest + 112);
        _First = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _First + 112);
      }
      while (_First != _Last);
    }
    return _Dest;
  }

  /// <summary>
  /// Backward copy: it starts with the last element and ends at _First, which keeps the copy
  /// correct when the target overlaps the source further right, as when a gap is opened. result is
  /// _Dest - count * 56, the start of the written range: two elements ending at 0x3000 give 0x2F90.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sConstInfo* CopyConstInfosBackward(
    CATLMTParserInfoFile.sConstInfo* _First,
    CATLMTParserInfoFile.sConstInfo* _Last,
    CATLMTParserInfoFile.sConstInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sConstInfo* result = (CATLMTParserInfoFile.sConstInfo*) ((byte*) _Dest - (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    CATLMTParserInfoFile.sConstInfo* source = _Last;
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _Last);
      do
      {
        source = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) source - 56);
        Module1.WideStringAssign((std.wstring*) ((byte*) source + offset), (std.wstring*) source);
        CATLMTParserInfoFile.sConstInfo* second = (CATLMTParserInfoFile.sConstInfo*) ((IntPtr) source + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
      }
      while (source != _First);
    }
    return result;
  }

  /// <summary>
  /// Same backward copy for variable elements.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sVarInfo* CopyVarInfosBackward(
    CATLMTParserInfoFile.sVarInfo* _First,
    CATLMTParserInfoFile.sVarInfo* _Last,
    CATLMTParserInfoFile.sVarInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sVarInfo* result = (CATLMTParserInfoFile.sVarInfo*) ((byte*) _Dest - (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    CATLMTParserInfoFile.sVarInfo* source = _Last;
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _Last);
      do
      {
        source = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) source - 56);
        Module1.WideStringAssign((std.wstring*) ((byte*) source + offset), (std.wstring*) source);
        CATLMTParserInfoFile.sVarInfo* second = (CATLMTParserInfoFile.sVarInfo*) ((IntPtr) source + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
      }
      while (source != _First);
    }
    return result;
  }

  /// <summary>
  /// Same backward copy for exception elements.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sExcepInfo* CopyExcepInfosBackward(
    CATLMTParserInfoFile.sExcepInfo* _First,
    CATLMTParserInfoFile.sExcepInfo* _Last,
    CATLMTParserInfoFile.sExcepInfo* _Dest,
    std.random_access_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    CATLMTParserInfoFile.sExcepInfo* result = (CATLMTParserInfoFile.sExcepInfo*) ((byte*) _Dest - (int) ((byte*) _Last - (byte*) _First) / 56 * 56);
    CATLMTParserInfoFile.sExcepInfo* source = _Last;
    if (_First != _Last)
    {
      int offset = (int) ((byte*) _Dest - (byte*) _Last);
      do
      {
        source = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) source - 56);
        Module1.WideStringAssign((std.wstring*) ((byte*) source + offset), (std.wstring*) source);
        CATLMTParserInfoFile.sExcepInfo* second = (CATLMTParserInfoFile.sExcepInfo*) ((IntPtr) source + 28);
        Module1.WideStringAssign((std.wstring*) ((byte*) second + offset), (std.wstring*) second);
      }
      while (source != _First);
    }
    return result;
  }

  /// <summary>
  /// Steps _Last and _Dest back together before each copy, so _Dest is the exclusive end of the
  /// target and the value returned is the start of what was written.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sFuncInfo* CopyFuncInfosBackward(
    CATLMTParserInfoFile.sFuncInfo* _First,
    CATLMTParserInfoFile.sFuncInfo* _Last,
    CATLMTParserInfoFile.sFuncInfo* _Dest,
    std.forward_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    if (_First != _Last)
    {
      do
      {
        _Last = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Last - 140);
        _Dest = (CATLMTParserInfoFile.sFuncInfo*) ((IntPtr) _Dest - 140);
        Module1.WideStringAssign((std.wstring*) _Dest, (std.wstring*) _Last);
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 28), (std.wstring*) ((IntPtr) _Last + 28));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 56), (std.wstring*) ((IntPtr) _Last + 56));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 84), (std.wstring*) ((IntPtr) _Last + 84));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 112), (std.wstring*) ((IntPtr) _Last + 112));
      }
      while (_Last != _First);
    }
    return _Dest;
  }

  /// <summary>
  /// Same backward copy with four strings per 112-byte element.
  /// </summary>
  internal static unsafe CATLMTParserInfoFile.sOpInfo* CopyOpInfosBackward(
    CATLMTParserInfoFile.sOpInfo* _First,
    CATLMTParserInfoFile.sOpInfo* _Last,
    CATLMTParserInfoFile.sOpInfo* _Dest,
    std.forward_iterator_tag category,
    std._Nonscalar_ptr_iterator_tag nonscalar,
    std._Range_checked_iterator_tag rangeChecked)
  {
    if (_First != _Last)
    {
      do
      {
        _Last = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Last - 112);
        _Dest = (CATLMTParserInfoFile.sOpInfo*) ((IntPtr) _Dest - 112);
        Module1.WideStringAssign((std.wstring*) _Dest, (std.wstring*) _Last);
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 28), (std.wstring*) ((IntPtr) _Last + 28));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 56), (std.wstring*) ((IntPtr) _Last + 56));
        Module1.WideStringAssign((std.wstring*) ((IntPtr) _Dest + 84), (std.wstring*) ((IntPtr) _Last + 84));
      }
      while (_Last != _First);
    }
    return _Dest;
  }

  /// <summary>
  /// Placement form of delete with an empty body; the cleanup paths of the Construct helpers call
  /// it, so they release no memory.
  /// </summary>
  internal static unsafe void delete(void* p, void* t)
  {
  }

  /// <summary>
  /// Compares the GUID as four 32-bit words against fixed values and returns 1 only when all four
  /// match.
  /// </summary>
  internal static unsafe int IsIUnknownGuid(_GUID* rguid1)
  {
    return *(int*) rguid1 == 0 && *(int*) ((IntPtr) rguid1 + 4) == 0 && *(int*) ((IntPtr) rguid1 + 8) == 192 && *(int*) ((IntPtr) rguid1 + 12) == 1174405120 ? 1 : 0;
  }

  /// <summary>
  /// Starts from a failure code so that any path that skips the assignment reports failure. A
  /// structured exception carrying the filtered code becomes a different error code; any other
  /// exception goes on to the caller.
  /// </summary>
  internal static unsafe int InitializeCriticalSectionSafe(ATL.CComCriticalSection* p)
  {
    int hr = -2147467259;
    try
    {
      Module1.InitializeCriticalSection((_RTL_CRITICAL_SECTION*) p);
      hr = 0;
    }
    catch when (Marshal.GetExceptionCode() == -1073741801)
    {
      hr = -2147024882;
    }
    return hr;
  }

  /// <summary>
  /// The byte at offset 4 records whether the lock is held. It is cleared after leaving, so a
  /// second call does not leave the critical section again.
  /// </summary>
  internal static unsafe void LeaveCriticalSectionIfOwned(ATL.CComCritSecLock* p)
  {
    if (*((byte*) p + 4) == 0)
      return;
    Module1.LeaveCriticalSection(*(_RTL_CRITICAL_SECTION**) p);
    *((sbyte*) p + 4) = 0;
  }

  /// <summary>
  /// Returns 0 and stores the product only when it fits in an int; otherwise it returns an error
  /// and leaves *piResult unchanged.
  /// </summary>
  internal static unsafe int MultiplyIntChecked(int* piResult, int iLeft, int iRight)
  {
    long product = (long) iLeft * (long) iRight;
    // Adding 2^31 maps the int range onto 0 through uint.MaxValue, so one unsigned compare checks
    // both ends. 65536 * 32768 = 2^31 becomes 2^32, which is out of range.
    ulong shifted = (ulong) (product + 2147483648L);
    if (shifted <= (ulong) uint.MaxValue)
    {
      *piResult = (int) product;
      return 0;
    }
    return -2147024809;
  }

  /// <summary>
  /// The sum overflows when tRight is larger than the room left above tLeft: 0xFFFFFFF0 + 0x20
  /// fails because only 0xF remains. On failure *ptResult is not written.
  /// </summary>
  internal static unsafe int AddUintChecked(uint* ptResult, uint tLeft, uint tRight)
  {
    if (uint.MaxValue - tLeft < tRight)
      return -2147024809;
    *(int*) ptResult = (int) (tLeft + tRight);
    return 0;
  }

  /// <summary>
  /// Adds 8 bytes for a node header to the request, throwing if that addition would overflow, and
  /// mallocs the node. The node is pushed onto a linked list: its first word takes the old head
  /// stored in *p, and *p then points at the node. A request of 100 mallocs 108 bytes. When malloc
  /// fails it returns null and the list is unchanged.
  /// </summary>
  internal static unsafe void* AllocateSafeBuffer(ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* p, uint nRequestedSize)
  {
    uint tMaxBytes = 0;
    if (uint.MaxValue - nRequestedSize >= 8U)
      tMaxBytes = nRequestedSize + 8U;
    else
      Module1.AtlThrow(-2147024809);
    ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode* memblock = (ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode*) Module1.malloc(tMaxBytes);
    if (memblock == null)
      return null;
    *(int*) memblock = *(int*) p;
    *(int*) p = (int) memblock;
    // The caller gets the memory just past the 8-byte header.
    return (void*) ((IntPtr) memblock + 8);
  }

  /// <summary>
  /// Frees the BSTR held in the first word; the field itself is left unchanged.
  /// </summary>
  internal static unsafe void FreeDispidName(ATL.CComTypeInfoHolder.stringdispid* p)
  {
    Module1.SysFreeString(*(char**) p);
  }

  internal static unsafe void FreeComBstr(ATL.CComBSTR* p)
  {
    Module1.SysFreeString(*(char**) p);
  }

  /// <summary>
  /// Frees the key array at offset 0 and the value array at offset 4, zeroing each pointer it
  /// frees, then sets the count at offset 8 to 0; a second call finds null pointers and frees
  /// nothing.
  /// </summary>
  internal static unsafe void ClearVmExpansionVector(ATL.CVMExpansionVector* p)
  {
    uint keys = *(uint*) p;
    if (keys != 0U)
    {
      Module1.free((void*) keys);
      *(int*) p = 0;
    }
    uint values = *(uint*) ((IntPtr) p + 4);
    if (values != 0U)
    {
      Module1.free((void*) values);
      *(int*) ((IntPtr) p + 4) = 0;
    }
    *(int*) ((IntPtr) p + 8) = 0;
  }

  /// <summary>
  /// Compares the 16 bytes in order and returns 0 at the first difference, 1 when all are equal.
  /// </summary>
  internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
  {
    sbyte* left = (sbyte*) rguid1;
    sbyte* right = (sbyte*) rguid2;
    for (int index = 0; index < 16; ++index)
    {
      if (left[index] != right[index])
        return 0;
    }
    return 1;
  }

  /// <summary>
  /// Reference counts are not tracked: AddRef and Release both return 1 and change nothing.
  /// </summary>
  internal static unsafe uint AddRefRegistryMachine(ATL.CRegistryVirtualMachine* p)
  {
    return 1;
  }

  internal static unsafe uint ReleaseRegistryMachine(ATL.CRegistryVirtualMachine* p)
  {
    return 1;
  }

  /// <summary>
  /// A null input sets the buffer pointer to 0. Otherwise length counts the terminator and nLength
  /// allows 4 bytes per character: "abc" gives length 4 and nLength 16, which fits the 128-byte
  /// inline buffer at p + 4.
  /// </summary>
  internal static unsafe void ConvertWideToAnsi(ATL.CW2A* p, char* psz, uint nConvertCodePage)
  {
    if (psz == null)
    {
      *(int*) p = 0;
    }
    else
    {
      int length = Module1.lstrlenW(psz) + 1;
      int nLength = length << 2;
      Module1.ReallocateConversionBuffer((sbyte**) p, nLength, (sbyte*) ((IntPtr) p + 4), 128);
      // A zero result means the conversion failed.
      if (0 == Module1.WideCharToMultiByte(nConvertCodePage, 0U, psz, length, *(sbyte**) p, nLength, null, null))
      {
        // On error 122 the code asks for the size it needs and retries once; any other error, or a
        // failed retry, is thrown from the last error.
        if ((int) Module1.GetLastError() == 122)
        {
          // A null output buffer with length 0 makes WideCharToMultiByte return the number of
          // bytes the conversion needs.
          int required = Module1.WideCharToMultiByte(nConvertCodePage, 0U, psz, length, null, 0, null, null);
          Module1.ReallocateConversionBuffer((sbyte**) p, required, (sbyte*) ((IntPtr) p + 4), 128);
          if (0 != Module1.WideCharToMultiByte(nConvertCodePage, 0U, psz, length, *(sbyte**) p, required, null, null))
            return;
        }
        Module1.ThrowLastError();
      }
    }
  }

  /// <summary>
  /// Null pointers or a negative length are thrown as errors. Afterwards *ppBuff points at the
  /// inline buffer when nLength fits in nFixedBufferLength, and at a heap block otherwise.
  /// </summary>
  internal static unsafe void ReallocateConversionBuffer(sbyte** ppBuff, int nLength, sbyte* pszFixedBuffer, int nFixedBufferLength)
  {
    if (ppBuff == null)
      Module1.AtlThrow(-2147024809);
    if (nLength < 0)
      Module1.AtlThrow(-2147024809);
    if (pszFixedBuffer == null)
      Module1.AtlThrow(-2147024809);
    uint buffer = *(uint*) ppBuff;
    // Currently on the heap: the block grows in place with _recalloc, or is freed when the request
    // fits the inline buffer again. Currently inline: a larger request gets a new zeroed block
    // from calloc, and the inline contents are not carried over. With a fixed length of 128, a
    // request of 200 moves to the heap, and a later request of 64 frees it and returns to the
    // inline buffer.
    if ((int) buffer != (int) pszFixedBuffer)
    {
      if (nLength > nFixedBufferLength)
      {
        sbyte* memblock = (sbyte*) Module1._recalloc((void*) buffer, (uint) nLength, 1U);
        if (memblock == null)
          Module1.AtlThrow(-2147024882);
        *(IntPtr*) ppBuff = (IntPtr) memblock;
      }
      else
      {
        Module1.free((void*) buffer);
        *(IntPtr*) ppBuff = (IntPtr) pszFixedBuffer;
      }
    }
    else if (nLength > nFixedBufferLength)
      *(IntPtr*) ppBuff = (IntPtr) Module1.calloc((uint) nLength, 1U);
    else
      *(IntPtr*) ppBuff = (IntPtr) pszFixedBuffer;
    // A null result, including a failed calloc, is thrown.
    if (*(int*) ppBuff != 0)
      return;
    Module1.AtlThrow(-2147024882);
  }

  /// <summary>
  /// Positive Win32 error values keep their low 16 bits ORed with 0x80070000, so error 5 becomes
  /// 0x80070005. Zero and values whose top bit is set pass through unchanged. AtlThrow then raises
  /// the result.
  /// </summary>
  internal static void ThrowLastError()
  {
    uint lastError = Module1.GetLastError();
    uint hr;
    if ((int) lastError <= 0)
      hr = lastError;
    else
      hr = lastError & ushort.MaxValue | 2147942400U;
    Module1.AtlThrow((int) hr);
  }

  /// <summary>
  /// Only a heap buffer is freed; a pointer to the inline storage at p + 4 is left alone.
  /// </summary>
  internal static unsafe void FreeConversionBuffer(ATL.CW2A* p)
  {
    sbyte* memblock = *(sbyte**) p;
    if (memblock == (sbyte*) ((IntPtr) p + 4))
      return;
    Module1.free((void*) memblock);
  }

  /// <summary>
  /// Same test as IsEqualGUID, made with four 32-bit compares instead of sixteen byte compares.
  /// </summary>
  internal static unsafe int InlineIsEqualGUID(_GUID* rguid1, _GUID* rguid2)
  {
    return *(int*) rguid1 == *(int*) rguid2 && *(int*) ((IntPtr) rguid1 + 4) == *(int*) ((IntPtr) rguid2 + 4) && *(int*) ((IntPtr) rguid1 + 8) == *(int*) ((IntPtr) rguid2 + 8) && *(int*) ((IntPtr) rguid1 + 12) == *(int*) ((IntPtr) rguid2 + 12) ? 1 : 0;
  }

  /// <summary>
  /// Returns the result of RegCloseKey, or 0 when no key is open, and zeroes the handle so that a
  /// second call closes nothing.
  /// </summary>
  internal static unsafe int CloseRegKey(ATL.CRegKey* p)
  {
    int result = 0;
    uint key = *(uint*) p;
    if (key != 0U)
    {
      result = Module1.RegCloseKey((HKEY__*) key);
      *(int*) p = 0;
    }
    return result;
  }

  /// <summary>
  /// A null value is thrown as an error rather than passed on. The byte count is lstrlenA + 1 so
  /// the terminator is stored: "abc" is written as 4 bytes.
  /// </summary>
  internal static unsafe int SetRegStringValue(ATL.CRegKey* p, sbyte* pszValueName, sbyte* pszValue, uint dwType)
  {
    if (pszValue == null)
      Module1.AtlThrow(-2147467259);
    return Module1.RegSetValueExA(*(HKEY__**) p, pszValueName, 0U, dwType, (byte*) pszValue, (uint) (Module1.lstrlenA(pszValue) + 1));
  }

  /// <summary>
  /// A zero pointer marks the buffer as unallocated; DestroyTempCharBuffer then passes 0 to free,
  /// which does nothing.
  /// </summary>
  internal static unsafe ATL.CTempBuffer1024<sbyte>* InitTempCharBuffer(ATL.CTempBuffer1024<sbyte>* p)
  {
    *(int*) p = 0;
    return p;
  }

  /// <summary>
  /// The first word points at the inline storage at p + 4 when the request fitted there; only a
  /// heap pointer is freed.
  /// </summary>
  internal static unsafe void DestroyTempCharBuffer(ATL.CTempBuffer1024<sbyte>* p)
  {
    if (*(IntPtr*) p == (IntPtr) p + 4)
      return;
    Module1.FreeTempCharBufferHeap(p);
  }

  internal static unsafe void FreeTempCharBufferHeap(ATL.CTempBuffer1024<sbyte>* p)
  {
    Module1.free((void*) *(int*) p);
  }

  /// <summary>
  /// Requests of up to 1024 bytes use the inline storage at p + 4 and allocate nothing; larger ones
  /// go to the heap, and a failed malloc throws. 1024 stays inline, 1025 is allocated. The pointer
  /// is also kept in the first word for Destroy to inspect.
  /// </summary>
  internal static unsafe sbyte* AllocateTempCharBuffer(ATL.CTempBuffer1024<sbyte>* p, uint nElements)
  {
    uint nBytes = 0;
    ulong product = (ulong) nElements;
    if (product <= uint.MaxValue)
      nBytes = (uint) product;
    else
      Module1.AtlThrow(-2147024809);
    if (nBytes > 1024U)
      Module1.AllocateTempCharBufferHeap(p, nBytes);
    else
      *(IntPtr*) p = (IntPtr) p + 4;
    return *(sbyte**) p;
  }

  internal static unsafe void AllocateTempCharBufferHeap(ATL.CTempBuffer1024<sbyte>* p, uint nBytes)
  {
    sbyte* memblock = (sbyte*) Module1.malloc(nBytes);
    if (memblock == null)
      Module1.AtlThrow(-2147024882);
    *(IntPtr*) p = (IntPtr) memblock;
  }

  /// <summary>
  /// Walks the packed list of zero-terminated strings until it reaches an empty one, whose length
  /// with terminator is 1, and adds up every length including that final terminator. For
  /// "a\0bc\0\0" the lengths are 2, 3 and 1, so 6 bytes are written. A null list is thrown as an
  /// error.
  /// </summary>
  internal static unsafe int SetRegMultiStringValue(ATL.CRegKey* p, sbyte* pszValueName, sbyte* pszValue)
  {
    if (pszValue == null)
      Module1.AtlThrow(-2147467259);
    sbyte* item = pszValue;
    uint length;
    uint total = 0U;
    do
    {
      length = (uint) (Module1.lstrlenA(item) + 1);
      item = item + (int) length;
      total = length + total;
    }
    while (length != 1U);
    return Module1.RegSetValueExA(*(HKEY__**) p, pszValueName, 0U, 7U, (byte*) pszValue, total);
  }

  internal static unsafe sbyte* GetTempCharBuffer(ATL.CTempBuffer1024<sbyte>* p)
  {
    return *(sbyte**) p;
  }

  /// <summary>
  /// RGSDWORD entries are 8 bytes, value at 0 and flag byte at 4, so iLoc 3 reads at offset 24. It
  /// returns 1 when the flag is 1, else 0.
  /// </summary>
  internal static unsafe int GetRgsDword(ATL.CRegistryVirtualMachine* p, ATL.RGSDWORD* rgDWORDS, uint iLoc, uint* dwValueOrIndex)
  {
    byte* entry = (byte*) rgDWORDS + (int) (iLoc * 8U);
    *(int*) dwValueOrIndex = *(int*) entry;
    return *(entry + 4) == 1 ? 1 : 0;
  }

  /// <summary>
  /// The string data header sits 16 bytes before the character buffer: length at +4, allocated size
  /// at +8, reference count at +12. nLength is first raised to the current length so existing
  /// characters are never cut off.
  /// </summary>
  internal static unsafe void PrepareStringWrite(ATL.CSimpleStringT* p, int nLength)
  {
    ATL.CStringData* data = (ATL.CStringData*) (*(int*) p - 16);
    int length = *(int*) ((IntPtr) data + 4);
    if (length > nLength)
      nLength = length;
    // A string shared by more than one holder is first given its own copy by ForkString, so the
    // write does not change the other holders.
    if (*(int*) ((IntPtr) data + 12) > 1)
    {
      Module1.ForkString(p, nLength);
    }
    else
    {
      int allocated = *(int*) ((IntPtr) data + 8);
      if (allocated >= nLength)
        return;
      // Growth adds 1024 above 1024 and doubles otherwise, using the larger of that and nLength.
      // Allocated 600 with a need of 700 grows to 1200; allocated 2000 with a need of 2100 grows
      // to 3024; a need of 5000 gets exactly 5000.
      int grown = allocated;
      if (grown > 1024)
        grown += 1024;
      else
        grown <<= 1;
      if (grown >= nLength)
        nLength = grown;
      Module1.ReallocateString(p, nLength);
    }
  }

  internal static void ThrowOutOfMemory()
  {
    Module1.AtlThrow(-2147024882);
  }

  /// <summary>
  /// An nSrcLength of -1 means the source ends at its terminator: the scan counts up to it and
  /// includes it, so "hi" gives 3. Both lengths are in characters and are doubled into byte counts,
  /// so a 10-character destination means 20 bytes.
  /// </summary>
  internal static unsafe void CopyWideChars(char* pszDest, int nDestLength, char* pszSrc, int nSrcLength)
  {
    if (nSrcLength == -1)
    {
      char* end = pszSrc;
      if (*pszSrc != 0)
      {
        do
        {
          end = (char*) ((IntPtr) end + 2);
        }
        while (*end != 0);
      }
      nSrcLength = (int) (end - pszSrc) + 1;
    }
    // memcpy_s results 0 and 80 count as success; 12 is thrown with one error code, 22 and 34 with
    // another, and anything else with a general failure code. CopyMultiByteChars, CopyAnsiString
    // and the other checked copies map their results the same way.
    switch (Module1.memcpy_s((void*) pszDest, (uint) (nDestLength << 1), (void*) pszSrc, (uint) (nSrcLength << 1)))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        break;
    }
  }

  internal static unsafe char* GetStringBuffer(ATL.CSimpleStringT* p)
  {
    return *(char**) p;
  }

  /// <summary>
  /// Empty array: data pointer, size at +4 and capacity at +8 are all zero.
  /// </summary>
  internal static unsafe ATL.CSimpleArray* InitCharArray(ATL.CSimpleArray* p)
  {
    *(int*) p = 0;
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
    return p;
  }

  /// <summary>
  /// Frees the data block if there is one, then sets the pointer, size and capacity to zero.
  /// </summary>
  internal static unsafe void ClearCharArray(ATL.CSimpleArray* p)
  {
    uint data = *(uint*) p;
    if (data != 0U)
    {
      Module1.free((void*) data);
      *(int*) p = 0;
    }
    *(int*) ((IntPtr) p + 4) = 0;
    *(int*) ((IntPtr) p + 8) = 0;
  }

  /// <summary>
  /// Zero pointer marks the byte buffer as unallocated.
  /// </summary>
  internal static unsafe ATL.CTempBuffer1024<byte>* InitTempByteBuffer(ATL.CTempBuffer1024<byte>* p)
  {
    *(int*) p = 0;
    return p;
  }

  /// <summary>
  /// Frees only a heap block; a pointer to the inline storage at p + 4 is left alone.
  /// </summary>
  internal static unsafe void DestroyTempByteBuffer(ATL.CTempBuffer1024<byte>* p)
  {
    if (*(IntPtr*) p == (IntPtr) p + 4)
      return;
    Module1.FreeTempByteBufferHeap(p);
  }

  internal static unsafe void FreeTempByteBufferHeap(ATL.CTempBuffer1024<byte>* p)
  {
    Module1.free((void*) *(int*) p);
  }

  /// <summary>
  /// RGSBinary entries are 12 bytes: data pointer at 0, length at 4, flag byte at 8. iLoc 2 reads
  /// at offset 24; the result is 1 when the flag is 1. The pointer is copied out, not the data.
  /// </summary>
  internal static unsafe int GetRgsBinary(
    ATL.CRegistryVirtualMachine* p,
    ATL.RGSBinary* rgBinary,
    uint iLoc,
    byte** ppValue,
    uint* pdwLen)
  {
    ATL.RGSBinary* entry = (ATL.RGSBinary*) ((byte*) rgBinary + (int) (iLoc * 12U));
    *(IntPtr*) ppValue = *(IntPtr*) entry;
    *(int*) pdwLen = *(int*) ((IntPtr) entry + 4);
    return *((byte*) entry + 8) == 1 ? 1 : 0;
  }

  /// <summary>
  /// Same split as AllocateTempCharBuffer: up to 1024 bytes inline, larger on the heap.
  /// </summary>
  internal static unsafe byte* AllocateTempByteBuffer(ATL.CTempBuffer1024<byte>* p, uint nElements)
  {
    uint nBytes = 0;
    ulong product = (ulong) nElements;
    if (product <= uint.MaxValue)
      nBytes = (uint) product;
    else
      Module1.AtlThrow(-2147024809);
    if (nBytes > 1024U)
      Module1.AllocateTempByteBufferHeap(p, nBytes);
    else
      *(IntPtr*) p = (IntPtr) p + 4;
    return *(byte**) p;
  }

  internal static unsafe void AllocateTempByteBufferHeap(ATL.CTempBuffer1024<byte>* p, uint nBytes)
  {
    byte* memblock = (byte*) Module1.malloc(nBytes);
    if (memblock == null)
      Module1.AtlThrow(-2147024882);
    *(IntPtr*) p = (IntPtr) memblock;
  }

  internal static unsafe byte* GetTempByteBuffer(ATL.CTempBuffer1024<byte>* p)
  {
    return *(byte**) p;
  }

  /// <summary>
  /// Converts one hex digit. ch - 48 is 0 to 9 for '0' to '9'; 17 to 22 are 'A' to 'F', where ch -
  /// 55 gives 10 to 15; 49 to 54 are 'a' to 'f', where ch - 87 gives 10 to 15. 'C' (67) gives 12.
  /// Any other character gives 0, the same as '0'.
  /// </summary>
  internal static unsafe byte MachineHexDigitValue(ATL.CRegistryVirtualMachine* p, sbyte ch)
  {
    int digit = ch - 48;
    switch (digit)
    {
      case 0:
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 6:
      case 7:
      case 8:
      case 9:
        return (byte) digit;
      case 17:
      case 18:
      case 19:
      case 20:
      case 21:
      case 22:
        return (byte) (ch - 55);
      case 49:
      case 50:
      case 51:
      case 52:
      case 53:
      case 54:
        return (byte) (ch - 87);
      default:
        return 0;
    }
  }

  /// <summary>
  /// Maps the _mbsnbcpy_s result like CopyWideChars. The accepted codes 0 and 80 are returned to
  /// the caller; the 0 in the default branch is reached only if AtlThrow returns.
  /// </summary>
  internal static unsafe int CopyMultiByteChars(sbyte* _Dest, uint _SizeInChars, sbyte* _Source, uint _Count)
  {
    int result = Module1._mbsnbcpy_s((byte*) _Dest, _SizeInChars, (byte*) _Source, _Count);
    switch (result)
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        return 0;
    }
    return result;
  }

  /// <summary>
  /// Appends one byte, growing the storage when size equals capacity: an empty array gets 1 slot,
  /// otherwise the size doubles, so 4 grows to 8. A doubled size that wraps negative, or a failed
  /// _recalloc, returns 0 and leaves the array as it was.
  /// </summary>
  internal static unsafe int AddToCharArray(ATL.CSimpleArray* p, sbyte* t)
  {
    int* sizePtr = (int*) ((IntPtr) p + 4);
    int* allocatedPtr = (int*) ((IntPtr) p + 8);
    if (*sizePtr == *allocatedPtr)
    {
      int grown;
      if (*allocatedPtr == 0)
      {
        grown = 1;
      }
      else
      {
        grown = *sizePtr << 1;
        if (grown < 0 || (uint) grown > int.MaxValue)
          return 0;
      }
      sbyte* memblock = (sbyte*) Module1._recalloc(*(void**) p, (uint) grown, 1U);
      if (memblock == null)
        return 0;
      *allocatedPtr = grown;
      *(IntPtr*) p = (IntPtr) memblock;
    }
    int size = *sizePtr;
    sbyte* slot = *(sbyte**) p + size;
    bool stored = false;
    try
    {
      // The byte is stored at data + size; the guarded block and its empty placement delete
      // release nothing on failure.
      if (slot != null)
        *slot = *t;
      stored = true;
    }
    finally
    {
      if (!stored)
        Module1.PlacementDeleteChar((void*) slot, *(sbyte**) p + size);
    }
    *sizePtr = *sizePtr + 1;
    return 1;
  }

  internal static unsafe void PlacementDeleteChar(void* p, sbyte* t)
  {
  }

  internal static unsafe ATL.CRegKey* InitRegKey(ATL.CRegKey* p)
  {
    *(int*) p = 0;
    return p;
  }

  internal static unsafe void DestroyRegKey(ATL.CRegKey* p)
  {
    uint key = *(uint*) p;
    if (key == 0U)
      return;
    Module1.RegCloseKey((HKEY__*) key);
    *(int*) p = 0;
  }

  /// <summary>
  /// Writes nBytes from pValue under value type 3 exactly as given; no terminator is added.
  /// </summary>
  internal static unsafe int SetRegBinaryValue(ATL.CRegKey* p, sbyte* pszValueName, void* pValue, uint nBytes)
  {
    return Module1.RegSetValueExA(*(HKEY__**) p, pszValueName, 0U, 3U, (byte*) pValue, nBytes);
  }

  /// <summary>
  /// Same mapping as ThrowLastError, but it returns the value instead of throwing: 5 becomes
  /// 0x80070005, and 0 stays 0.
  /// </summary>
  internal static int HResultFromWin32(uint nError)
  {
    uint nHr;
    if ((int) nError <= 0)
      nHr = nError;
    else
      nHr = nError & ushort.MaxValue | 2147942400U;
    return (int) nHr;
  }

  /// <summary>
  /// Frees the held block with ReleaseNative and zeroes the pointer so it is not freed twice.
  /// </summary>
  internal static unsafe void ReleaseHeldBuffer(ATL.HeldBuffer* p)
  {
    Module1.ReleaseNative(*(void**) p);
    *(int*) p = 0;
  }

  internal static unsafe void CopyAnsiString(sbyte* _Dst, uint _SizeInChars, sbyte* _Src)
  {
    switch (Module1.strcpy_s(_Dst, _SizeInChars, _Src))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        break;
    }
  }

  /// <summary>
  /// Grows the key and value arrays to count + 1 pointers of 4 bytes each, then stores the pair at
  /// index count and increments the count at offset 8. If the key array grows but the value array
  /// fails, the key array already points at its new block, the count stays the same, and 0 is
  /// returned.
  /// </summary>
  internal static unsafe int AddAnsiMapEntry(ATL.AnsiMap* p, sbyte** key, sbyte** val)
  {
    sbyte** keys = (sbyte**) Module1._recalloc(*(void**) p, (uint) (*(int*) ((IntPtr) p + 8) + 1), 4U);
    if (keys == null)
      return 0;
    *(IntPtr*) p = (IntPtr) keys;
    sbyte** values = (sbyte**) Module1._recalloc(*(void**) ((IntPtr) p + 4), (uint) (*(int*) ((IntPtr) p + 8) + 1), 4U);
    if (values == null)
      return 0;
    *(IntPtr*) ((IntPtr) p + 4) = (IntPtr) values;
    Module1.SetAnsiMapEntry(p, *(int*) ((IntPtr) p + 8), key, val);
    ++*(int*) ((IntPtr) p + 8);
    return 1;
  }

  /// <summary>
  /// Copies the 4-byte key and value pointers into slot nIndex of the two arrays; the pointed-to
  /// strings are not copied. The guarded blocks call empty placement deletes, so a failure frees
  /// nothing.
  /// </summary>
  internal static unsafe void SetAnsiMapEntry(ATL.AnsiMap* p, int nIndex, sbyte** key, sbyte** val)
  {
    int offset = nIndex * 4;
    ATL.AnsiMap.Wrapper* keySlot = (ATL.AnsiMap.Wrapper*) (*(int*) p + offset);
    bool keyStored = false;
    try
    {
      if (keySlot != null)
        *(int*) keySlot = *(int*) key;
      keyStored = true;
    }
    finally
    {
      if (!keyStored)
        Module1.PlacementDeleteAnsiPointer((void*) keySlot, (sbyte**) (*(int*) p + nIndex * 4));
    }
    ATL.AnsiMap.Wrapper* valueSlot = (ATL.AnsiMap.Wrapper*) (*(int*) ((IntPtr) p + 4) + offset);
    bool valueStored = false;
    try
    {
      if (valueSlot != null)
        *(int*) valueSlot = *(int*) val;
      valueStored = true;
    }
    finally
    {
      if (!valueStored)
        Module1.PlacementDeleteAnsiPointer((void*) valueSlot, (sbyte**) (*(int*) ((IntPtr) p + 4) + nIndex * 4));
    }
  }

  internal static unsafe void PlacementDeleteAnsiPointer(void* p, sbyte** t)
  {
  }

  /// <summary>
  /// Reads the last error and maps it like HResultFromWin32, returning instead of throwing.
  /// </summary>
  internal static int HResultFromLastError()
  {
    uint lastError = Module1.GetLastError();
    uint hr;
    if ((int) lastError <= 0)
      hr = lastError;
    else
      hr = lastError & ushort.MaxValue | 2147942400U;
    return (int) hr;
  }

  /// <summary>
  /// The critical section sits 4 bytes into the object, with a flag byte 24 bytes after it. The
  /// flag is cleared before DeleteCriticalSection, so a repeated call returns early.
  /// </summary>
  internal static unsafe void DeleteModuleCriticalSection(ATL.CComObjectRootEx* p)
  {
    ATL.CComAutoDeleteCriticalSection* section = (ATL.CComAutoDeleteCriticalSection*) ((IntPtr) p + 4);
    ATL.CComAutoDeleteCriticalSection* initialized = (ATL.CComAutoDeleteCriticalSection*) ((IntPtr) section + 24);
    if (*(byte*) initialized == 0)
      return;
    *(sbyte*) initialized = 0;
    Module1.DeleteCriticalSection((_RTL_CRITICAL_SECTION*) section);
  }

  internal static unsafe ATL._ATL_CATMAP_ENTRY* GetCategoryMap()
  {
    return null;
  }

  /// <summary>
  /// Tears down the module through the DLL module base.
  /// </summary>
  internal static unsafe void TermInfoFileModule(CMTParserInfoFileModule* p)
  {
    Module1.DestroyDllModule((ATL.CAtlDllModuleT*) p);
  }

  /// <summary>
  /// The lock count is kept 8 bytes into the module.
  /// </summary>
  internal static unsafe int GetModuleLockCount(ATL.CAtlModule* p)
  {
    return *(int*) ((IntPtr) p + 8);
  }

  /// <summary>
  /// Returns the count after the decrement; the interlocked call keeps concurrent lock and unlock
  /// calls consistent.
  /// </summary>
  internal static unsafe int UnlockModule(ATL.CAtlModule* p)
  {
    return Module1.InterlockedDecrement((int*) ((IntPtr) p + 8));
  }

  internal static unsafe int LockModule(ATL.CAtlModule* p)
  {
    return Module1.InterlockedIncrement((int*) ((IntPtr) p + 8));
  }

  internal static unsafe void CopyAnsiStringSafe(sbyte* _S1, uint _S1max, sbyte* _S2)
  {
    switch (Module1.strcpy_s(_S1, _S1max, _S2))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        break;
    }
  }

  /// <summary>
  /// Appends with strcat_s and maps its result as the checked copies do.
  /// </summary>
  internal static unsafe void AppendAnsiString(sbyte* _Dst, uint _SizeInChars, sbyte* _Src)
  {
    switch (Module1.strcat_s(_Dst, _SizeInChars, _Src))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        break;
    }
  }

  /// <summary>
  /// Returns a pointer to the last '.' that comes after the last backslash, or to the terminating
  /// zero when there is none. "a.b.c" gives ".c"; "C:\dir.x\file" gives the empty end, because the
  /// backslash clears the dot found earlier. A null input returns null.
  /// </summary>
  internal static unsafe sbyte* FindFileExtension(sbyte* psz)
  {
    if (psz == null)
      return null;
    sbyte* extension = null;
    int ch = *psz;
    while (ch != 0)
    {
      if (ch == 46)
        extension = psz;
      else if (ch == 92)
        extension = null;
      psz = Module1.CharNextA(psz);
      ch = *psz;
    }
    if (extension != null)
      return extension;
    return psz;
  }

  /// <summary>
  /// Returns the number of characters up to and including the last '\\', '/' or ':'.
  /// "C:\dir\file.txt" gives 7, the length of "C:\dir\"; a name with no separator, or a null
  /// pointer, gives 0.
  /// </summary>
  internal static unsafe uint GetDirectoryLength(char* lpszPathName)
  {
    if (lpszPathName == null)
      return 0;
    char* directoryEnd = lpszPathName;
    char* position = lpszPathName;
    while (*position != '\0')
    {
      char current = *position;
      char* next = position + 1;
      if (current == '\\' || current == '/' || current == ':')
        directoryEnd = next;
      position = next;
    }
    return (uint) (directoryEnd - lpszPathName);
  }

  /// <summary>
  /// Always returns the same negative code and never writes ppvObject.
  /// </summary>
  internal static unsafe int RegObjectQueryInterface(ATL.CRegObject* p, _GUID* riid, void** ppvObject)
  {
    return -2147467263;
  }

  /// <summary>
  /// AddRef always returns 1 and Release always returns 0; no count is kept.
  /// </summary>
  internal static unsafe uint RegObjectAddRef(ATL.CRegObject* p)
  {
    return 1;
  }

  internal static unsafe uint RegObjectRelease(ATL.CRegObject* p)
  {
    return 0;
  }

  /// <summary>
  /// Clears the replacement list stored 4 bytes into the object.
  /// </summary>
  internal static unsafe int RegObjectClearReplacements(ATL.CRegObject* p)
  {
    return Module1.ClearExpansionVector((ATL.CExpansionVector*) ((IntPtr) p + 4));
  }

  /// <summary>
  /// Frees the key and value arrays, zeroing each freed pointer, and sets the count at offset 8 to
  /// 0.
  /// </summary>
  internal static unsafe void ClearReplacementMap(ATL.ReplacementMap* p)
  {
    uint keys = *(uint*) p;
    if (keys != 0U)
    {
      Module1.free((void*) keys);
      *(int*) p = 0;
    }
    uint values = *(uint*) ((IntPtr) p + 4);
    if (values != 0U)
    {
      Module1.free((void*) values);
      *(int*) ((IntPtr) p + 4) = 0;
    }
    *(int*) ((IntPtr) p + 8) = 0;
  }

  /// <summary>
  /// Copies the source with its terminator, lstrlenW * 2 + 2 bytes, into a destination of maxSize
  /// characters (maxSize * 2 bytes), and returns true only when memcpy_s returns 0.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool ocscpy_s(char* dest, uint maxSize, char* src)
  {
    return 0 == Module1.memcpy_s(dest, maxSize << 1, src, (uint) (Module1.lstrlenW(src) * 2 + 2));
  }

  /// <summary>
  /// Frees the wide buffer with ReleaseNative and zeroes the pointer.
  /// </summary>
  internal static unsafe void ReleaseHeldWideBuffer(ATL.HeldWideBuffer* p)
  {
    Module1.ReleaseNative(*(void**) p);
    *(int*) p = 0;
  }

  internal static unsafe void CopyMemoryChecked(void* _S1, uint _S1max, void* _S2, uint _N)
  {
    switch (Module1.memcpy_s(_S1, _S1max, _S2, _N))
    {
      case 0:
      case 80:
        break;
      case 12:
        Module1.AtlThrow(-2147024882);
        break;
      case 22:
      case 34:
        Module1.AtlThrow(-2147024809);
        break;
      default:
        Module1.AtlThrow(-2147467259);
        break;
    }
  }

  /// <summary>
  /// Same two-array growth as AddAnsiMapEntry, with wide-string values. A failed resize returns 0
  /// and leaves the count unchanged.
  /// </summary>
  internal static unsafe int AddReplacement(ATL.ReplacementMap* p, sbyte** key, char** val)
  {
    sbyte** keys = (sbyte**) Module1._recalloc(*(void**) p, (uint) (*(int*) ((IntPtr) p + 8) + 1), 4U);
    if (keys == null)
      return 0;
    *(IntPtr*) p = (IntPtr) keys;
    char** values = (char**) Module1._recalloc(*(void**) ((IntPtr) p + 4), (uint) (*(int*) ((IntPtr) p + 8) + 1), 4U);
    if (values == null)
      return 0;
    *(IntPtr*) ((IntPtr) p + 4) = (IntPtr) values;
    Module1.SetReplacementEntry(p, *(int*) ((IntPtr) p + 8), key, val);
    ++*(int*) ((IntPtr) p + 8);
    return 1;
  }

  /// <summary>
  /// Copies the key and value pointers into slot nIndex; the cleanup paths call empty placement
  /// deletes.
  /// </summary>
  internal static unsafe void SetReplacementEntry(ATL.ReplacementMap* p, int nIndex, sbyte** key, char** val)
  {
    int offset = nIndex * 4;
    ATL.ReplacementMap.KeyWrapper* keySlot = (ATL.ReplacementMap.KeyWrapper*) (*(int*) p + offset);
    bool keyStored = false;
    try
    {
      if (keySlot != null)
        *(int*) keySlot = *(int*) key;
      keyStored = true;
    }
    finally
    {
      if (!keyStored)
        Module1.PlacementDeleteKeyPointer((void*) keySlot, (sbyte**) (*(int*) p + nIndex * 4));
    }
    ATL.ReplacementMap.ValueWrapper* valueSlot = (ATL.ReplacementMap.ValueWrapper*) (*(int*) ((IntPtr) p + 4) + offset);
    bool valueStored = false;
    try
    {
      if (valueSlot != null)
        *(int*) valueSlot = *(int*) val;
      valueStored = true;
    }
    finally
    {
      if (!valueStored)
        Module1.PlacementDeleteValuePointer((void*) valueSlot, (char**) (*(int*) ((IntPtr) p + 4) + nIndex * 4));
    }
  }

  internal static unsafe void PlacementDeleteKeyPointer(void* p, sbyte** t)
  {
  }

  internal static unsafe void PlacementDeleteValuePointer(void* p, char** t)
  {
  }

  /// <summary>
  /// A request under 100 is replaced by 1000, so 50 gives a 1000-byte buffer. Position 0 goes at
  /// +0, capacity at +4 and the CoTaskMemAlloc block at +8; the first byte is set to zero so the
  /// buffer starts as an empty string. A failed allocation leaves the pointer null.
  /// </summary>
  internal static unsafe ATL.CRegParser.CParseBuffer* InitParseBuffer(ATL.CRegParser.CParseBuffer* p, int nInitial)
  {
    if (nInitial < 100)
      nInitial = 1000;
    *(int*) p = 0;
    *(int*) ((IntPtr) p + 4) = nInitial;
    void* pointer;
    if ((ulong) nInitial <= (ulong) uint.MaxValue)
      pointer = Module1.CoTaskMemAlloc((uint) nInitial);
    else
      pointer = null;
    *(IntPtr*) ((IntPtr) p + 8) = (IntPtr) pointer;
    if (pointer != null)
      *(sbyte*) pointer = 0;
    return p;
  }

  /// <summary>
  /// Releases the block with CoTaskMemFree; the pointer field is left as it was.
  /// </summary>
  internal static unsafe void DestroyParseBuffer(ATL.CRegParser.CParseBuffer* p)
  {
    Module1.CoTaskMemFree(*(void**) ((IntPtr) p + 8));
  }

  /// <summary>
  /// Returns the first occurrence of ch, stepping with CharNextA, or null when it is absent or lpsz
  /// is null; the terminator itself is never matched.
  /// </summary>
  internal static unsafe sbyte* FindCharacter(sbyte* lpsz, sbyte ch)
  {
    if (lpsz == null)
      return null;
    int current = *lpsz;
    sbyte* found = null;
    if (current != 0)
    {
      do
      {
        if (current == ch)
        {
          found = lpsz;
          break;
        }
        lpsz = Module1.CharNextA(lpsz);
        current = *lpsz;
      }
      while (current != 0);
    }
    return found;
  }

  /// <summary>
  /// Checks count * size in 64 bits and returns null when it does not fit in 32 bits: 0x10000 *
  /// 0x10000 = 2^32 fails. Otherwise it resizes with CoTaskMemRealloc.
  /// </summary>
  internal static unsafe void* ReallocateArray(void* pvMemory, uint nCount, uint nSize)
  {
    ulong size = (ulong) nCount * (ulong) nSize;
    uint cb;
    if (size <= (ulong) uint.MaxValue)
      cb = (uint) size;
    else
      return null;
    return Module1.CoTaskMemRealloc(pvMemory, cb);
  }

  internal static unsafe void DestroySmallCharBuffer(ATL.CTempBuffer256<sbyte>* p)
  {
    if (*(IntPtr*) p == (IntPtr) p + 4)
      return;
    Module1.FreeSmallCharBufferHeap(p);
  }

  internal static unsafe void FreeSmallCharBufferHeap(ATL.CTempBuffer256<sbyte>* p)
  {
    Module1.free((void*) *(int*) p);
  }

  /// <summary>
  /// Same split as the 1024-byte buffers, with a 256-byte inline limit: 256 stays inline, 257 goes
  /// to the heap.
  /// </summary>
  internal static unsafe sbyte* AllocateSmallCharBuffer(ATL.CTempBuffer256<sbyte>* p, uint nElements)
  {
    uint nBytes = 0;
    ulong product = (ulong) nElements;
    if (product <= uint.MaxValue)
      nBytes = (uint) product;
    else
      Module1.AtlThrow(-2147024809);
    if (nBytes > 256U)
      Module1.AllocateSmallCharBufferHeap(p, nBytes);
    else
      *(IntPtr*) p = (IntPtr) p + 4;
    return *(sbyte**) p;
  }

  internal static unsafe void AllocateSmallCharBufferHeap(ATL.CTempBuffer256<sbyte>* p, uint nBytes)
  {
    sbyte* memblock = (sbyte*) Module1.malloc(nBytes);
    if (memblock == null)
      Module1.AtlThrow(-2147024882);
    *(IntPtr*) p = (IntPtr) memblock;
  }

  internal static unsafe void DestroySmallByteBuffer(ATL.CTempBuffer256<byte>* p)
  {
    if (*(IntPtr*) p == (IntPtr) p + 4)
      return;
    Module1.FreeSmallByteBufferHeap(p);
  }

  internal static unsafe void FreeSmallByteBufferHeap(ATL.CTempBuffer256<byte>* p)
  {
    Module1.free((void*) *(int*) p);
  }

  /// <summary>
  /// Byte version of AllocateSmallCharBuffer with the same 256-byte limit.
  /// </summary>
  internal static unsafe byte* AllocateSmallByteBuffer(ATL.CTempBuffer256<byte>* p, uint nElements)
  {
    uint nBytes = 0;
    ulong product = (ulong) nElements;
    if (product <= uint.MaxValue)
      nBytes = (uint) product;
    else
      Module1.AtlThrow(-2147024809);
    if (nBytes > 256U)
      Module1.AllocateSmallByteBufferHeap(p, nBytes);
    else
      *(IntPtr*) p = (IntPtr) p + 4;
    return *(byte**) p;
  }

  internal static unsafe void AllocateSmallByteBufferHeap(ATL.CTempBuffer256<byte>* p, uint nBytes)
  {
    byte* memblock = (byte*) Module1.malloc(nBytes);
    if (memblock == null)
      Module1.AtlThrow(-2147024882);
    *(IntPtr*) p = (IntPtr) memblock;
  }

  /// <summary>
  /// Same digit conversion as MachineHexDigitValue, without the machine argument: 'f' (102) gives
  /// 15, and anything that is not a hex digit gives 0.
  /// </summary>
  internal static byte HexDigitValue(sbyte ch)
  {
    int digit = ch - 48;
    switch (digit)
    {
      case 0:
      case 1:
      case 2:
      case 3:
      case 4:
      case 5:
      case 6:
      case 7:
      case 8:
      case 9:
        return (byte) digit;
      case 17:
      case 18:
      case 19:
      case 20:
      case 21:
      case 22:
        return (byte) (ch - 55);
      case 49:
      case 50:
      case 51:
      case 52:
      case 53:
      case 54:
        return (byte) (ch - 87);
      default:
        return 0;
    }
  }

  /// <summary>
  /// Registers the module's exit-time teardown in the process exit list.
  /// </summary>
  internal static unsafe void RegisterAtexitCallback()
  {
    Module1._atexit_m(&Module1.TermInfoFileModuleAtExit);
  }

  /// <summary>
  /// Returns false only when the DLL entry reason is 0 or 1 and the second reason is still
  /// uint.MaxValue; any other combination counts as shutting down.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool IsProcessShuttingDown()
  {
    if (Module1.__native_dllmain_reason == uint.MaxValue)
      return true;
    if (Module1.__native_vcclrit_reason != uint.MaxValue)
      return true;
    return Module1.__native_dllmain_reason != 1U && Module1.__native_dllmain_reason != 0U;
  }

  /// <summary>
  /// Keeps a boxed int alive and returns 0; the cookie is ignored.
  /// </summary>
  internal static unsafe int KeepAliveExitCallback(void* cookie)
  {
    GC.KeepAlive(int.MaxValue);
    return 0;
  }

  /// <summary>
  /// True while per-process initializers exist and have not run, or native initializers exist, have
  /// not run and native startup is still uninitialized.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool DefaultDomainNeedsInitialization()
  {
    return Module1.HasPerProcessInitializers() && !Module1.initializedPerProcess || Module1.HasNativeInitializers() && !Module1.initializedNative && Module1.__native_startup_state == __enative_startup_state.uninitialized;
  }

  /// <summary>
  /// Puts registration back to 0, so OnAppDomainUnload ignores events until registration happens
  /// again.
  /// </summary>
  internal static void ResetAppDomainRegistered()
  {
    Module1.appDomainRegistered = 0;
  }

  internal static void ResetExitHandled()
  {
    Module1.exitHandled = 0;
  }

  internal static void ResetStartupFlag()
  {
    Module1.startupFlag = false;
  }

  internal static void ResetProgressStateC()
  {
    Module1.progressStateC = default(CrtImplementationDetails.Progress.State);
  }

  internal static void ResetProgressStateB()
  {
    Module1.progressStateB = default(CrtImplementationDetails.Progress.State);
  }

  internal static void ResetProgressStateD()
  {
    Module1.progressStateD = default(CrtImplementationDetails.Progress.State);
  }

  internal static void ResetProgressStateA()
  {
    Module1.progressStateA = default(CrtImplementationDetails.Progress.State);
  }

  /// <summary>
  /// The failure message is set before the work, so a failure here reports this step.
  /// </summary>
  internal static unsafe void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* p)
  {
    Module1.SetHandleTarget((gcroot*) p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module1.InitializeDefaultDomain();
  }

  /// <summary>
  /// Sets its own failure message first, then hooks OnAppDomainUnload to both unload events.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void RegisterUnloadEvents(CrtImplementationDetails.LanguageSupport* p)
  {
    Module1.SetHandleTarget((gcroot*) p, "The C++ module failed to load during registration for the unload events.\n");
    Module1.RegisterUnloadHandler(new EventHandler(Module1.OnAppDomainUnload));
  }

  internal static void RunAppExitCallback()
  {
    Module1._app_exit_callback();
  }

  /// <summary>
  /// Runs the exit callback, marks per-process initialization as undone and, when native code was
  /// started here, runs _cexit and resets the startup state. Native initialization is marked undone
  /// last. The cookie is ignored and the result is always 0.
  /// </summary>
  internal static unsafe int RunExitCallbacks(void* cookie)
  {
    Module1._exit_callback();
    Module1.initializedPerProcess = false;
    if (Module1.initializedNativeFromStart)
    {
      Module1._cexit();
      Module1.__native_startup_state = default(__enative_startup_state);
      Module1.initializedNativeFromStart = false;
    }
    Module1.initializedNative = false;
    return 0;
  }

  [PrePrepareMethod]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static void OnAppDomainUnload(object source, EventArgs arguments)
  {
    // Acts only when registration is done and this is the first call; a second event, such as
    // ProcessExit after DomainUnload, finds exitHandled already 1.
    if (Module1.appDomainRegistered != 0 && Interlocked.Exchange(ref Module1.exitHandled, 1) == 0)
    {
      // The count after this domain's decrement decides whether it was the last one, and therefore
      // whether the default domain is torn down after the callback.
      bool lastDomain = Interlocked.Decrement(ref Module1.initializedDomainCount) == 0;
      Module1._app_exit_callback();
      if (lastDomain)
        Module1.UninitializeDefaultDomain();
    }
  }

  /// <summary>
  /// Undoes the count taken at startup and runs the exit work. If that cleanup throws, both the
  /// load failure and the cleanup failure are raised together in one AggregateException.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void HandleUnloadFailure(CrtImplementationDetails.LanguageSupport* p, Exception innerException)
  {
    try
    {
      bool lastDomain = Interlocked.Decrement(ref Module1.initializedDomainCount) == 0;
      Module1.RunAppExitCallback();
      if (lastDomain)
        Module1.UninitializeDefaultDomain();
    }
    catch (Exception ex)
    {
      Module1.ThrowUnloadException(innerException, ex);
    }
  }

  /// <summary>
  /// Sets the general load message, counts this domain, then initializes language support. On any
  /// failure the domain count is undone only if it was taken, and the load exception carries the
  /// message the handle holds at that moment.
  /// </summary>
  [DebuggerStepThrough]
  [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
  internal static unsafe void StartLanguageSupport(CrtImplementationDetails.LanguageSupport* p)
  {
    bool counted = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try
    {
      Module1.SetHandleTarget((gcroot*) p, "The C++ module failed to load.\n");
      // The increment sits in the finally block of an empty try inside a constrained region, which
      // the runtime does not interrupt with a thread abort, so the count and the counted flag are
      // always set together.
      RuntimeHelpers.PrepareConstrainedRegions();
      try
      {
      }
      finally
      {
        Interlocked.Increment(ref Module1.initializedDomainCount);
        counted = true;
      }
      Module1.InitializeLanguageSupport(p);
    }
    catch (Exception ex)
    {
      // Only a domain that was counted needs the count taken back.
      if (counted)
        Module1.HandleUnloadFailure(p, ex);
      Module1.ThrowModuleLoadException(Module1.GetHandleTarget((gcroot*) p), ex);
    }
  }

  internal static unsafe CrtImplementationDetails.LanguageSupport* CreateHandleAndReturn(CrtImplementationDetails.LanguageSupport* p)
  {
    Module1.AllocHandle((gcroot*) p);
    return p;
  }

  internal static unsafe void FreeHandleOf(CrtImplementationDetails.LanguageSupport* p)
  {
    Module1.FreeHandle((gcroot*) p);
  }

  /// <summary>
  /// Allocates a GCHandle with no target and keeps its value as a 32-bit word in the first field;
  /// FreeHandle, SetHandleTarget and GetHandleTarget rebuild the handle from that word.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe gcroot* AllocHandle(gcroot* p)
  {
    *(int*) p = ((IntPtr) GCHandle.Alloc(null)).ToInt32();
    return p;
  }

  /// <summary>
  /// Frees the handle and zeroes the word, so the slot reads as empty afterwards.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe void FreeHandle(gcroot* p)
  {
    ((GCHandle) new IntPtr(*(int*) p)).Free();
    *(int*) p = 0;
  }

  /// <summary>
  /// Replaces the handle's target with the message for the step about to run.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe gcroot* SetHandleTarget(gcroot* p, string message)
  {
    GCHandle handle = (GCHandle) new IntPtr(*(int*) p);
    handle.Target = message;
    return p;
  }

  /// <summary>
  /// Reads the handle's target back as a string, giving the message of the last step that began.
  /// </summary>
  internal static unsafe string GetHandleTarget(gcroot* p)
  {
    return (string) ((GCHandle) new IntPtr(*(int*) p)).Target;
  }

  /// <summary>
  /// Adds the language-handle release to the per-domain exit list.
  /// </summary>
  internal static unsafe void RegisterAppDomainAtexit()
  {
    Module1._atexit_m_appdomain(&Module1.FreeLanguageHandle);
  }

  /// <summary>
  /// Creates the exit-list lock when it is missing, then reports whether it exists now, so a failed
  /// creation returns false.
  /// </summary>
  [DebuggerStepThrough]
  [return: MarshalAs(UnmanagedType.U1)]
  internal static bool EnsureAtexitInitialized()
  {
    if (!Module1.ExitListLockExists())
      Module1.CreateExitListLock();
    return Module1.ExitListLockExists();
  }

  /// <summary>
  /// Allocates 128 bytes, 32 entries of 4 bytes each, for the process exit list; begin equal to end
  /// means the list is empty. It returns 1 only when the lock is in place.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_m()
  {
    int result = 0;
    if (Module1.EnsureAtexitInitialized())
    {
      IntPtr hglobal = Marshal.AllocHGlobal(128);
      Module1.__onexitbegin_m = (void**) hglobal.ToPointer();
      Module1.__onexitend_m = Module1.__onexitbegin_m;
      Module1.__exit_list_size = 32U;
      result = 1;
    }
    return result;
  }

  /// <summary>
  /// Sets up the per-domain list the same way, but returns 1 even when the lock could not be made
  /// and no list was set up.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe int _initatexit_app_domain()
  {
    if (Module1.EnsureAtexitInitialized())
    {
      IntPtr hglobal = Marshal.AllocHGlobal(128);
      Module1.__onexitbegin_app_domain = (void**) hglobal.ToPointer();
      Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
      Module1.__exit_list_size_app_domain = 32U;
    }
    return 1;
  }

  /// <summary>
  /// Returns the handle boxed as a ValueType, or null when the slot holds 0.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe ValueType GetHandleValue(CrtImplementationDetails.GCHandleSlot* p)
  {
    uint handle = *(uint*) p;
    if (handle != 0U)
      return GCHandle.FromIntPtr(new IntPtr((long) handle));
    return null;
  }

  [DebuggerStepThrough]
  internal static ModuleHandle GetThisModuleHandle()
  {
    return typeof (CrtImplementationDetails.ThisModule).Module.ModuleHandle;
  }

  /// <summary>
  /// Treats the pointer's value as a metadata token, resolves it as a method in this module, and
  /// returns that method's native entry address.
  /// </summary>
  [DebuggerStepThrough]
  internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
  {
    ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
    RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int) (void*) methodToken);
    return (delegate*<void*>) methodHandle.GetFunctionPointer().ToPointer();
  }
}
