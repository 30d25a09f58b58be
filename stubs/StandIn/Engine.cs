// The stand-in engine's own controls, which the real game has no equivalent of: a frame (what Unity's
// player loop does), a fresh process (for tests), and the chainloader's part of BepInEx, which finds the
// plug-in class in its assembly, makes it and calls Load().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace StandIn
{
    public static class Engine
    {
        private static readonly Dictionary<Type, MethodInfo> Updates = new();

        // One frame: the clock moves on, every active and enabled behaviour's Update runs (private ones
        // too, as Unity calls them by name), then the canvases are laid out.
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledTime += 1f / 60f;
            foreach (var behaviour in Scene.Objects(Scene.Roots, false).SelectMany(g => g.Components).OfType<MonoBehaviour>().ToList())
            {
                var update = UpdateOf(behaviour.GetType());
                if (update == null || !behaviour.isActiveAndEnabled) continue;
                try { update.Invoke(behaviour, null); }
                catch (TargetInvocationException e) { Console.WriteLine($"[engine] {behaviour.GetType().Name}.Update threw: {e.InnerException}"); }
            }
            Canvas.ForceUpdateCanvases();
        }

        private static MethodInfo UpdateOf(Type type)
        {
            if (Updates.TryGetValue(type, out var found)) return found;
            for (var at = type; at != null && found == null; at = at.BaseType)
                found = at.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return Updates[type] = found;
        }

        // As if the game started anew: no scene, no prefabs, no patches, the clock and input at rest.
        public static void Reset()
        {
            foreach (var root in Scene.Roots.Concat(Scene.Prefabs).ToList()) UnityEngine.Object.DestroyImmediate(root);
            HarmonyLib.Patches.RemoveAll();
            Time.frameCount = 0;
            Time.unscaledTime = 0f;
            Input.mousePosition = default;
            SSSGame.InputManager.controls = new SSSGame.GameInputControls();
            SandSailorStudio.UI.MenuManager.CurrentInputMode = SandSailorStudio.UI.MenuManager.InputMode.MouseAndKeyboard;
        }

        // BepInEx's chainloader: the [BepInPlugin] class deriving BasePlugin, made and loaded.
        public static BasePlugin LoadPlugin(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => typeof(BasePlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
            var plugin = (BasePlugin)Activator.CreateInstance(type);
            plugin.Load();
            return plugin;
        }
    }
}
