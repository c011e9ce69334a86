/*
 * Keeps one mod host alive across scene loads and, on Start, loads game mods from assemblies: the
 * built-in EndlessHints assembly first, then assemblies under a mods folder in the persistent data
 * path. Every public class in an assembly that implements IGameMod is instantiated, stored in
 * activeMods, given the current context and enabled. Later context switches are forwarded to the
 * stored mods, in load order, through ContextChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Context;
using Game.Mod;
using UnityEngine;

namespace Game
{
    public class ModController : MonoBehaviour, IModController
    {
        private List<IGameMod> activeMods = new List<IGameMod>();
        private const string ModsDirectory = "mods";

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // This runs after DontDestroyOnLoad, so a copy created by a later scene finds the
            // persisted one and destroys its own object.
            if (FindObjectsOfType(GetType()).Length > 1) {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            LoadGameMod(Assembly.Load("EndlessHints")); // always load built-in EndlessHints mod

            var customModsDirectory = Path.Combine(Application.persistentDataPath, ModsDirectory);
            if (!Directory.Exists(customModsDirectory))
                return;

            var subdirectories = Directory.GetDirectories(customModsDirectory);
            // Each subdirectory of mods is one mod. A DLL named after the folder is loaded on its
            // own; without it, every DLL in the folder is tried, and files that are not managed
            // assemblies are skipped with a warning.
            foreach (var directory in subdirectories) {
                var dll = Path.Combine(directory, Path.GetFileName(directory) + ".dll");
                if (File.Exists(dll)) {
                    LoadGameMod(Assembly.LoadFrom(dll));
                }
                else {
                    Debug.LogWarning($"No {dll} found. Loading all DLLs in that directory...");
                    var dlls = Directory.GetFiles(directory, "*.dll");
                    foreach (var modulePath in dlls) {
                        Assembly assembly;
                        try {
                            assembly = Assembly.LoadFrom(modulePath);
                        }
                        catch (BadImageFormatException ex) {
                            Debug.LogWarning($"Skipping {modulePath}: not a managed assembly. {ex.Message}");
                            continue;
                        }
                        LoadGameMod(assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Whenever we have new controllers, we should notify all mods to add or remove anything
        /// that should be tied to a specific game/editor scene.
        /// </summary>
        public async Task ContextChanged(IControllers controllers)
        {
            // Mods are awaited one at a time, so each finishes its context change before the next
            // one starts.
            foreach (var mod in activeMods) {
                await mod.OnContextChanged(controllers);
            }
        }

        private void LoadGameMod(Assembly assembly)
        {
            try {
                // Each mod class needs a public parameterless constructor. The Task returned by
                // OnContextChanged is not awaited here, so OnEnable may run before it completes.
                assembly.GetExportedTypes()
                    .Where(type => typeof(IGameMod).IsAssignableFrom(type) && type.IsClass)
                    .ForEach(type => {
                        var mod = (IGameMod)Activator.CreateInstance(type);
                        if (mod != null) {
                            activeMods.Add(mod);
                            Debug.Log($"Loaded MOD: {assembly.FullName}. Location: {assembly.Location}");
                            mod.OnContextChanged(Ctx.Deps);
                            mod.OnEnable();
                        }
                    });
            }
            catch (ReflectionTypeLoadException ex) {
                Debug.LogError($"Exception during loading MOD: {assembly.FullName}. Location: {assembly.Location}");
                foreach (var exception in ex.LoaderExceptions) {
                    Debug.LogError($"Loading exception: {exception.Message}");
                }
                Debug.LogException(ex);
            }
            catch (Exception ex) {
                Debug.LogError($"Exception during loading MOD: {assembly.FullName}. Location: {assembly.Location}");
                Debug.LogException(ex);
            }
        }
    }
}
