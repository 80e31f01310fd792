public static class UnityHelper
{
    public static void FreeStaticMemory()
    {
        // Forces a blocking garbage collection of all generations.
        System.GC.Collect();
    }
}
