using System.Diagnostics.CodeAnalysis;
// Avoids error Error CS0518: Predefined type 'System.Runtime.CompilerServices.RequiredMemberAttribute' is not defined or imported
namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    /// Declared locally because the .NET Framework 4.8 base library lacks it, while C# 11
    /// `required` members need it to compile.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    sealed class SetsRequiredMembersAttribute : Attribute
    { }
}
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler emits this on types with `required` members; the local definition lets them
    /// build against .NET Framework.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    class RequiredMemberAttribute : Attribute { }
    /// <summary>
    /// Also needed for `required` members on this target; the constructor's name argument is never
    /// read.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    class CompilerFeatureRequiredAttribute : Attribute
    {
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public CompilerFeatureRequiredAttribute(string name)
        { }
    }
    /// <summary>
    /// The compiler needs this for `init` accessors, and the .NET Framework 4.8 base library lacks
    /// it.
    /// </summary>
    static class IsExternalInit { }
}
