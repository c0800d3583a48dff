using System;

namespace SAPR_Alpha
{
    // метод clear
    // для очистки неуправляемой памяти
    // используется когда нужно в лоб все почистить - обычный gc не спасает.
    public class ClearMemory
    {
        public static void Clear()
        {
            GC.Collect();
            // Waiting lets finalizers release unmanaged handles before the call returns.
            GC.WaitForPendingFinalizers();
        }
    }
}
