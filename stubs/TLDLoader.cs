/*
 * Stand-in for the game's mod loader (TLDLoader), whose code cannot be had: the Mod base class a
 * mod overrides, and LoadAssets, which reads a bundle from the mod's assets folder,
 * Mods/Assets/<mod ID>/ under the running program's base folder.
 */
using System;
using System.IO;
using UnityEngine;

namespace TLDLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }
        public abstract string Name { get; }
        public abstract string Author { get; }
        public abstract string Version { get; }

        // Gives the mod an assets folder of its own.
        public virtual bool UseAssetsFolder => false;

        // Runs the mod on LoadScene().
        public virtual bool LoadInMenu => false;

        // Calls dbLoad() when the item database loads.
        public virtual bool LoadInDB => false;

        public virtual void OnLoad()
        {
        }

        public virtual void OnGUI()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void OnMenuLoad()
        {
        }

        public virtual void dbLoad()
        {
        }
    }

    public static class LoadAssets
    {
        public static AssetBundle LoadBundle(Mod mod, string name)
        {
            if (!mod.UseAssetsFolder)
            {
                throw new InvalidOperationException(mod.ID + " has no assets folder");
            }
            return AssetBundle.LoadFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Mods", "Assets", mod.ID, name));
        }
    }
}
