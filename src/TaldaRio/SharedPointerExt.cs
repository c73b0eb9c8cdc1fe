/*
 * Treats a shared pointer as valid only if it and its pointee exist and the pointee passes
 * IsValid.
 */
namespace TaldaRio
{
    public static class SharedPointerExt
    {
        public static bool IsValid<TPointee>(this SharedPointer<TPointee> ptr) where TPointee : ISharedPointee
        {
            return ptr != null && ptr.Pointee != null && ptr.Pointee.IsValid();
        }
    }
}
