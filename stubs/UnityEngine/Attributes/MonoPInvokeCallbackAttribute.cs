// Stand-in for AOT.MonoPInvokeCallbackAttribute: marks static methods handed to native callbacks (FMOD); a marker only.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
