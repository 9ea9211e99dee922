// Stand-in for Unity.Burst's BurstCompile: a plain marker attribute (the code runs as ordinary C#).
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }
}
