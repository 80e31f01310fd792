using System;

public static class UnityHelper
{
    public static void FreeStaticMemory()
    {
        throw new NotImplementedException("gap");
    }
}
