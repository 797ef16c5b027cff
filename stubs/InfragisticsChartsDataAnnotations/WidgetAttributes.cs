// Stand-ins for the vendor's marker attributes that tell its code generators on which platforms a type is
// exposed (JAVADontHide, Swift.SwiftWidget, xam.XamWidget, UwpWidget, WFWidget) and that its names are kept
// (DontObfuscateAttribute). They carry no data.
using System;

namespace Infragistics
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class JAVADontHide : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class DontObfuscateAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class UwpWidget : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class WFWidget : Attribute
    {
    }
}

namespace Infragistics.Swift
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SwiftWidget : Attribute
    {
    }
}

namespace Infragistics.xam
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamWidget : Attribute
    {
    }
}
