using System;

namespace SELROVIA.Config.Annotations
{
    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
                     AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter |
                     AttributeTargets.Delegate | AttributeTargets.GenericParameter )]
    public sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage( AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
                     AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter |
                     AttributeTargets.Delegate | AttributeTargets.GenericParameter )]
    public sealed class CanBeNullAttribute : Attribute
    {
    }
}
