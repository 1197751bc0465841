using System.Runtime.InteropServices;

/// <summary>The module's native helpers that the msclr marshalling code calls.</summary>
internal static class Module1
{
    /// <summary>Frees a native buffer.</summary>
    internal static unsafe void Free(void* ptr)
    {
        NativeMemory.Free(ptr);
    }
}
