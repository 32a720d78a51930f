// Stand-in for the action and player tables that Rewired's Input Manager holds. The stand-in learns them at run time
// from the game's generated constants: const int fields marked [ActionIdFieldInfo] / [PlayerIdFieldInfo].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired.Dev;

namespace Rewired
{
    internal sealed class ActionInfo
    {
        internal int id;
        internal string name;
        internal string descriptiveName;
        internal string categoryName;
        internal bool declared;   // by a constant of the game
    }

    internal static class ActionTable
    {
        // Actions named nowhere in the constants (the game asks for some by names that its table lacks) get ids from here.
        const int FirstExtraId = 1000000;
        internal const string DefaultCategory = "Default";

        static readonly Dictionary<int, ActionInfo> byId = new Dictionary<int, ActionInfo>();
        static readonly Dictionary<string, ActionInfo> byName = new Dictionary<string, ActionInfo>();
        static readonly Dictionary<string, ActionInfo> byDescriptiveName = new Dictionary<string, ActionInfo>();
        static readonly List<string> categories = new List<string> { DefaultCategory };
        internal static readonly List<(int id, string name)> PlayerConstants = new List<(int, string)>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static int assemblyCount = -1;
        static bool triedGameAssembly;
        static int nextExtraId = FirstExtraId;

        internal static IReadOnlyList<string> Categories { get { if (assemblyCount < 0) Scan(); return categories; } }

        // A lookup that misses scans the assemblies loaded since; an action still unknown is added to the table.
        internal static ActionInfo Get(int id)
        {
            if (assemblyCount < 0) Scan();
            if (byId.TryGetValue(id, out var action)) return action;
            Scan();
            if (byId.TryGetValue(id, out action)) return action;
            return Add(id, id.ToString(), null, DefaultCategory);
        }

        // By the action's name (the constant's name), else by its descriptive name.
        internal static ActionInfo Get(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (assemblyCount < 0) Scan();
            if (Find(name, out var action)) return action;
            Scan();
            if (Find(name, out action)) return action;
            return Add(nextExtraId++, name, name, DefaultCategory);
        }

        internal static IEnumerable<int> ActionsOf(string category) =>
            byId.Values.Where(a => a.declared && a.categoryName == category).OrderBy(a => a.id).Select(a => a.id).ToList();

        static bool Find(string name, out ActionInfo action) =>
            byName.TryGetValue(name, out action) || byDescriptiveName.TryGetValue(name, out action);

        static ActionInfo Add(int id, string name, string descriptiveName, string category)
        {
            var action = new ActionInfo { id = id, name = name, descriptiveName = descriptiveName ?? name, categoryName = category ?? DefaultCategory };
            byId[id] = action;
            if (!byName.ContainsKey(action.name)) byName[action.name] = action;
            if (!byDescriptiveName.ContainsKey(action.descriptiveName)) byDescriptiveName[action.descriptiveName] = action;
            if (!categories.Contains(action.categoryName)) categories.Add(action.categoryName);
            return action;
        }

        // Reads the constants of the assemblies loaded since the last scan that build on the stand-ins.
        internal static void Scan()
        {
            if (!triedGameAssembly)
            {
                triedGameAssembly = true;
                try { Assembly.Load(new AssemblyName("Assembly-CSharp")); }
                catch (Exception) { }
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length == assemblyCount) return;
            assemblyCount = assemblies.Length;
            string self = typeof(ActionTable).Assembly.GetName().Name;
            foreach (var asm in assemblies)
            {
                if (!scanned.Add(asm) || asm.IsDynamic) continue;
                if (!asm.GetReferencedAssemblies().Any(n => n.Name == self)) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                {
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (!field.IsLiteral || field.FieldType != typeof(int)) continue;
                        int value = (int)field.GetRawConstantValue();
                        var actionInfo = field.GetCustomAttribute<ActionIdFieldInfoAttribute>();
                        if (actionInfo != null && !byId.ContainsKey(value))
                            Add(value, field.Name, actionInfo.friendlyName, actionInfo.categoryName).declared = true;
                        var playerInfo = field.GetCustomAttribute<PlayerIdFieldInfoAttribute>();
                        if (playerInfo != null && PlayerConstants.All(p => p.id != value))
                            PlayerConstants.Add((value, playerInfo.friendlyName ?? field.Name));
                    }
                }
            }
        }
    }
}
