// Stands in for the Windows API Code Pack's MS.WindowsAPICodePack.Internal.PropVariant: a property value
// (here only a string, as LoginWindow builds it) handed to a property store.
using System;

namespace MS.WindowsAPICodePack.Internal
{
    public sealed class PropVariant : IDisposable
    {
        public PropVariant(string value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public void Dispose()
        {
            Value = null;
        }
    }
}
