/*
 * Declares marker attributes that state whether a value may be null and which method raises
 * property-change notifications. The two nullability attributes carry no data and can be placed on
 * most kinds of declaration, while the notifier attribute is limited to methods.
 */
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

    [AttributeUsage( AttributeTargets.Method )]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute( )
        {
        }

        /// <summary>
        /// Records the name of the parameter that carries the changed property's name; with the
        /// parameterless constructor, ParameterName stays null.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute( string parameterName )
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
