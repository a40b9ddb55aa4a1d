// Stand-in for SharpDX.WPF's Disposer: replaces a disposable field, disposing the old value.
using System;

namespace SharpDX.WPF
{
    public static class Disposer
    {
        public static void Set<T>(ref T field, T value) where T : class, IDisposable
        {
            if (ReferenceEquals(field, value))
                return;
            field?.Dispose();
            field = value;
        }
    }
}
