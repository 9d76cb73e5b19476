// Stand-in for UnityEngine.Scripting.APIUpdating.MovedFromAttribute; it exists so the namespace the project imports exists.
using System;

namespace UnityEngine.Scripting.APIUpdating
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class MovedFromAttribute : Attribute
    {
        public MovedFromAttribute(string sourceNamespace) { }
    }
}
