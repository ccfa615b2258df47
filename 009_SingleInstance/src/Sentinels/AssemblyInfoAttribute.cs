/*
 * Attribute class whose constructor accepts a single string argument.
 */
using System;

namespace Sentinels
{
    internal class AssemblyInfoAttribute: Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
