/*
 * Defines an attribute for classes, structs and interfaces that carries one type, readable through
 * its Attribute property.
 */
using System;

namespace Zenvolin.Utilities;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public class RequiresAnnotationAttribute : Attribute
{
    /// <summary>
    /// The type is stored as given, with no null check and no check that it derives from Attribute.
    /// </summary>
    public RequiresAnnotationAttribute(Type attribute)
    {
        Attribute = attribute;
    }

    public Type Attribute { get; }
}
