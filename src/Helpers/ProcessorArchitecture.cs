namespace IxteRex.Helpers
{
    /// <summary>
    /// Backed by ushort, so UNKNOWN is that type's maximum value.
    /// </summary>
    public enum ProcessorArchitecture : ushort
    {
        INTEL = 0,
        MIPS = 1,
        ALPHA = 2,
        PPC = 3,
        SHX = 4,
        ARM = 5,
        IA64 = 6,
        ALPHA64 = 7,
        MSIL = 8,
        AMD64 = 9,
        IA32_ON_WIN64 = 10,
        UNKNOWN = 65535
    }
}
