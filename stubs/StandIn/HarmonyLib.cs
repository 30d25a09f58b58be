// Stand-in for HarmonyX's surface (HarmonyLib.Harmony.CreateAndPatchAll and its attributes), which no
// registry serves. The patching itself is handed on to Lib.Harmony, referenced under the alias LibHarmony.
extern alias LibHarmony;
using System;
using System.Reflection;

namespace HarmonyLib
{
    public class Harmony
    {
        private readonly LibHarmony::HarmonyLib.Harmony _patcher;

        public Harmony(string id) => _patcher = new LibHarmony::HarmonyLib.Harmony(id);

        // A new instance that applies every [HarmonyPostfix] of the given type to the method its
        // [HarmonyPatch] attributes (on the class and on the method) name.
        public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId = null)
        {
            var harmony = new Harmony(harmonyInstanceId ?? "harmony-auto-" + Guid.NewGuid());
            var onClass = type.GetCustomAttribute<HarmonyPatch>();
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.GetCustomAttribute<HarmonyPostfix>() == null) continue;
                var onMethod = method.GetCustomAttribute<HarmonyPatch>();
                var declaringType = onMethod?.declaringType ?? onClass?.declaringType;
                var methodName = onMethod?.methodName ?? onClass?.methodName;
                var original = declaringType?.GetMethod(methodName ?? "",
                    BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new InvalidOperationException($"{type.Name}.{method.Name}: no method to patch.");
                harmony._patcher.Patch(original, postfix: new LibHarmony::HarmonyLib.HarmonyMethod(method));
            }
            return harmony;
        }
    }

    internal static class Patches
    {
        // A new process, as far as patches go.
        internal static void RemoveAll() => new LibHarmony::HarmonyLib.Harmony("stand-in").UnpatchAll();
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HarmonyPatch : Attribute
    {
        public HarmonyPatch(Type declaringType) => this.declaringType = declaringType;
        public HarmonyPatch(string methodName) => this.methodName = methodName;

        public Type declaringType;
        public string methodName;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyPostfix : Attribute { }
}
