using System;
using BepInEx.Logging;

using UnityEngine;

using SSSGame;
using Il2CppInterop.Runtime;

namespace AskaShared.Game
{
/// <summary>
/// Helpers for attaching mod objects to the local player as characters spawn.
/// </summary>
public static class LocalPlayerTool
    {
        private static bool _failureLogged;

        /// <summary>
        /// The local player character the last attach was made for, else null.
        /// </summary>
        public static Character LocalCharacter { get; private set; }

        /// <summary>
        /// Creates a child object on the local player when, and only when, the spawning object is
        /// the local player character, then adds any number of components to it.
        /// </summary>
        ///
        /// <remarks>
        /// <para>
        /// On a remote player or any non-player spawn this does nothing.
        /// </para>
        ///
        /// <para>
        /// <paramref name="objectName"/> names the child <em>and</em> makes repeats inert: when a
        /// child of that name already exists nothing is attached. Make it unique to your mod.
        /// </para>
        ///
        /// <para>
        /// Returns the attached object, or null when the spawn was not the local player, the name is
        /// already present, or attaching failed.
        /// </para>
        /// </remarks>
        public static GameObject AttachOnSpawn(
            Character character,
            ManualLogSource log,
            string objectName,
            Vector3 localPosition,
            params Type[] components)
        {
            try
            {
                // Only a player with a local authority mask of exactly 1 counts as the local
                // player; any other spawn returns before anything is recorded.
                if (character == null || !character.IsPlayer() || character.GetLocalAuthorityMask() != 1)
                {
                    return null;
                }
                // Set before the name check, so a repeat spawn of the same player still updates
                // it.
                LocalCharacter = character;

                // The name is the only guard against attaching twice, so an empty one is refused;
                // the exception lands in the catch below and returns null.
                if (String.IsNullOrEmpty(objectName))
                {
                    throw new ArgumentException("objectName is required and must be unique to this mod.", nameof(objectName));
                }

                Transform body = character.gameObject.transform;
                // A child of that name means this mod already attached, so a second spawn adds
                // nothing.
                if (body.Find(objectName) != null)
                {
                    return null;
                }

                var created = new GameObject(objectName);
                // false keeps the given local position relative to the body instead of preserving
                // a world position.
                created.transform.SetParent(body, false);
                created.transform.localPosition = localPosition;

                if (components != null)
                {
                    foreach (Type component in components)
                    {
                        // Null entries in the list are skipped rather than failing the whole
                        // attach.
                        if (component != null)
                        {
                            // Il2Cpp components need the Il2Cpp type, not the managed Type.
                            created.AddComponent(Il2CppType.From(component));
                        }
                    }
                }

                log?.LogInfo($"{objectName} attached to local player '{character.gameObject.name}'.");
                return created;
            }
            catch (Exception ex)
            {
                // A failure is reported once rather than on every spawn.
                if (!_failureLogged)
                {
                    // Set before logging so even a failing log call cannot cause a repeat report.
                    _failureLogged = true;
                    log?.LogError($"{objectName}: attaching to the local player threw - this mod will do nothing this session, reported once rather than once per spawn: {ex}");
                }
                return null;
            }
        }
    }
}
