// Stand-in for the inspector-only [ReadOnly] attribute that one of the game's plugins declares in the global namespace
// (files that import MoreMountains.Tools, NaughtyAttributes or Unity.Collections all take this one).
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ReadOnlyAttribute : UnityEngine.PropertyAttribute { }
