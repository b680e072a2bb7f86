/*
 * Stand-in for the game's mod loader (namespace TLDLoader), not the loader itself: the base class a
 * mod overrides, and the two services src/Jeep.cs calls. Whoever plays the host creates the mod and
 * calls dbLoad and OnLoad, as the loader does.
 */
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
        public virtual bool UseAssetsFolder => false;
        public virtual bool LoadInDB => false;
        public virtual void dbLoad() {}
        public virtual void OnLoad() {}
    }

    public static class ModLoader
    {
        /// <summary>The folder that holds the mods; null means the folder of the mod's own assembly.</summary>
        public static string ModsFolder;

        public static string GetModAssetsFolder(Mod mod) =>
            Path.Combine(ModsFolder ?? Path.GetDirectoryName(mod.GetType().Assembly.Location), "Assets", mod.ID);
    }

    public static class LoadAssets
    {
        /// <summary>The art is a placeholder, so the file's mesh is not read.</summary>
        public static GameObject LoadObj(Mod mod, string path, string name)
        {
            var loaded = new GameObject {name = name};
            loaded.AddComponent<MeshFilter>();
            loaded.AddComponent<MeshRenderer>();
            return loaded;
        }
    }
}
