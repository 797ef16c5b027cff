// Stand-ins for the vendor's marker attributes in System.Runtime.CompilerServices that its code generators
// read: DontObfuscate (keep the member names), ClientName (the member's name on the client side) and
// NativeProperty (a plain property on the client side).
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DontObfuscateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class ClientNameAttribute : Attribute
    {
        public ClientNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class NativePropertyAttribute : Attribute
    {
    }
}
