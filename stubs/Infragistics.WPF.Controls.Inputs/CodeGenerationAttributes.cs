// Stand-in for the control library's code-generation marker attributes that 003's files carry (Widget,
// UwpWidget, XamWidget, WpfWidget, DontHide, BlazorIgnore, DontObfuscate). They mark types for the vendor's
// cross-platform generator and have no effect here.
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class WidgetAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class UwpWidgetAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class XamWidgetAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class WpfWidgetAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class DontHideAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class BlazorIgnoreAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class DontObfuscateAttribute : Attribute
    {
    }
}
