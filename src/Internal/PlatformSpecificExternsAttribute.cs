/*
 * A marker attribute that carries no data and can be applied only to classes.
 */
using System;

namespace TortaRix.Selfie.Internal
{
    [AttributeUsage(AttributeTargets.Class)]
    internal class PlatformSpecificExternsAttribute : Attribute
    {}
}
