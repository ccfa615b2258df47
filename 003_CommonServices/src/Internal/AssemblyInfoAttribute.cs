/*
 * Exposes this assembly's internal types to one friend assembly, and declares an internal
 * attribute whose constructor ignores its string argument.
 */
using System;
using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("ClosedXmlDocuments")]
namespace CommonServices.Internal
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
