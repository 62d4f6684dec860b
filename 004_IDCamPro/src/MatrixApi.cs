/*
 * Wraps a native dongle library, sending each call to MATRIX64.DLL in a 64-bit process and to
 * MATRIX32.DLL otherwise, based on the pointer size read once in the static constructor. Both
 * import sets bind the same entry point names with the same signatures and differ only in their C#
 * names. Every wrapper therefore forwards its arguments and result unchanged. Only InitDongleApi
 * checks the ARM flag and returns null on ARM, after which DongleReader makes no other call. The
 * class and imports are partial because LibraryImport has a source generator supply the method
 * bodies.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static partial class MatrixApi
{
    #region 32/64 bit wrapper around some API calls
    /// <summary>
    /// Set from IntPtr.Size, so it reflects the process, not the OS; a 32-bit process on 64-bit
    /// Windows stays on MATRIX32.DLL.
    /// </summary>
    private static bool _64bitprocess;
    /// <summary>
    /// True if either the process or the operating system reports an ARM architecture, so an ARM OS
    /// counts even when the process reports another architecture.
    /// </summary>
    private static bool _arm;
    /// <summary>
    /// Runs once before first use of the class; nothing here writes the two flags afterwards, so
    /// every wrapper sees the same choice.
    /// </summary>
    static MatrixApi()
    {
        _64bitprocess = IntPtr.Size == 8;
        _arm = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ||
               RuntimeInformation.ProcessArchitecture == Architecture.Arm ||
               RuntimeInformation.OSArchitecture == Architecture.Arm64 ||
               RuntimeInformation.OSArchitecture == Architecture.Arm;
    }

    /// <summary>
    /// On ARM, null stands apart from every native status, which lets DongleReader return an empty
    /// summary. Elsewhere the short result converts implicitly to short?, and DongleReader treats
    /// negative values as failure.
    /// </summary>
    internal static short? InitDongleApi() {
        if (_arm) {return null;}
        return _64bitprocess ? Init_MatrixAPI2() : Init_MatrixAPI();
    }

    internal static int DongleVersion(short dongleNr, short Port)
    {
        if (_64bitprocess) { return Dongle_Version2(dongleNr,Port); }
        return Dongle_Version(dongleNr,Port);
    }

    /// <summary>
    /// DongleReader divides this result by four to size its int buffer and treats zero or negative
    /// as failure.
    /// </summary>
    internal static short DongleMemSize(short dongleNr, short Port)
    {
        if (_64bitprocess) { return Dongle_MemSize2(dongleNr,Port); }
        return Dongle_MemSize(dongleNr,Port);
    }

    /// <summary>
    /// DongleReader reads dongles 1 to this count; a negative result adds none.
    /// </summary>
    internal static short DongleCount(short Port)
    {
        if (_64bitprocess) { return Dongle_Count2(Port); }
        return Dongle_Count(Port);
    }

    internal static int DongleReadSerialNumber(int accessCode, short dongleNr, short Port)
    {
        if (_64bitprocess) { return Dongle_ReadSerNr2(accessCode,dongleNr,Port); }
        return Dongle_ReadSerNr(accessCode,dongleNr,Port);
    }
    /// <summary>
    /// Data is a by-reference int, so the generated stub pins it and passes its address.
    /// DongleReader passes ref readMemory[0] with Count equal to the array length, so the native
    /// side receives the start of the whole array.
    /// </summary>
    internal static short ReadData(int accessCode, ref int Data, short Count,short dongleNr, short Port)
    {
        if (_64bitprocess) { return ReadDataMatrix64(accessCode,ref Data,Count,dongleNr,Port); }
        return ReadDataMatrix32(accessCode,ref Data,Count,dongleNr,Port);
    }
    /// <summary>
    /// WriteData and EncryptData follow the same by-reference buffer convention as ReadData and
    /// DecryptData.
    /// </summary>
    internal static short WriteData(int accessCode, ref int Data, short Count,short dongleNr, short Port)
    {
        if (_64bitprocess) { return WriteDataMatrix64(accessCode,ref Data,Count,dongleNr,Port); }
        return WriteDataMatrix32(accessCode,ref Data,Count,dongleNr,Port);
    }
    /// <summary>
    /// Takes no count; DongleReader calls it on the same buffer right after ReadData and then reads
    /// the decoded words from that buffer.
    /// </summary>
    internal static short DecryptData(int accessCode, ref int data, short dongleNr, short Port)
    {
        if (_64bitprocess) { return DecryptDataMatrix64(accessCode,ref data,dongleNr,Port); }
        return DecryptDataMatrix32(accessCode,ref data,dongleNr,Port);
    }
    internal static short EncryptData(int accessCode, ref int data, short dongleNr, short Port)
    {
        if (_64bitprocess) { return EncryptDataMatrix64(accessCode,ref data,dongleNr,Port); }
        return EncryptDataMatrix32(accessCode,ref data,dongleNr,Port);
    }

    /// <summary>
    /// Chooses by bitness alone. DongleReader calls it only after a non-null InitDongleApi, so it
    /// releases the same library that was initialized.
    /// </summary>
    internal static short ReleaseDongleApi()
    {
        if (_64bitprocess) { return Release_MatrixAPI2(); }
        return Release_MatrixAPI();
    }
    #endregion
    #region 32 bit API calls
    /// <summary>
    /// Stdcall is declared because on 32-bit x86 the callee-clean stdcall and caller-clean cdecl
    /// conventions differ. EntryPoint binds each C# name to its export.
    /// </summary>
    [LibraryImport("MATRIX32.DLL", EntryPoint = "Init_MatrixAPI")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Init_MatrixAPI();

    [LibraryImport("MATRIX32.DLL", EntryPoint = "Release_MatrixAPI")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Release_MatrixAPI();

    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_Version")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial int Dongle_Version(short p0, short Port);

    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_MemSize")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Dongle_MemSize(short p0, short Port);

    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_Count")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Dongle_Count(short Port);

    /// <summary>
    /// The serial number comes back as an int, unlike the short status codes, and DongleReader
    /// stores it without checking its sign.
    /// </summary>
    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadSerNr")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial int Dongle_ReadSerNr(int p0,short p1, short Port);

    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_ReadData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short ReadDataMatrix32(int p0, 
        ref int Data, short Count, short p1, short Port);
    
    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_WriteData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short WriteDataMatrix32(int p0,
        ref int Data, short Count, short p1, short Port);
    
    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_DecryptData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short DecryptDataMatrix32(int p0, ref int p1, short p2, short Port);
    
    [LibraryImport("MATRIX32.DLL", EntryPoint = "Dongle_EncryptData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short EncryptDataMatrix32(int p0, ref int p1, short p2, short Port);

    #endregion

    #region 64 bit API calls
    /// <summary>
    /// On x64 there is a single native calling convention, so the stdcall marker has no effect; the
    /// 2 and 64 suffixes only keep these names distinct from the 32-bit set.
    /// </summary>
    [LibraryImport("MATRIX64.DLL", EntryPoint = "Init_MatrixAPI")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])] 
    internal static partial short Init_MatrixAPI2();

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Release_MatrixAPI")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Release_MatrixAPI2();

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_Version")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial int Dongle_Version2(short p0, short Port);

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_MemSize")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Dongle_MemSize2(short p0, short Port);

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_Count")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short Dongle_Count2(short Port);

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadSerNr")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial int Dongle_ReadSerNr2(int p0, short p1, short Port);

    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_ReadData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short ReadDataMatrix64(int p0, ref int Data, short Count, short p1, short Port);
    
    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_WriteData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short WriteDataMatrix64(int p0, ref int Data, short Count, short p1, short Port);
    
    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_DecryptData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short DecryptDataMatrix64(int p0, ref int p1, short p2, short Port);
    
    [LibraryImport("MATRIX64.DLL", EntryPoint = "Dongle_EncryptData")]
    [UnmanagedCallConv(CallConvs = [typeof(CallConvStdcall)])]
    internal static partial short EncryptDataMatrix64(int p0, ref int p1, short p2, short Port);

    #endregion
}
