using System;
using System.CodeDom;

namespace Microsoft.Msil
{
    /// <summary>
    /// Delegate used to resolve a code type reference.
    /// </summary>
    /// <param name="typeReference">Type reference.</param>
    /// <returns>Type information object for the specified reference.</returns>
    public delegate TypeInfo TypeResolver(CodeTypeReference typeReference);
}
