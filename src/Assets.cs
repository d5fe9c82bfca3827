/*
 * Loads the model's asset bundle once from a resource embedded in this assembly and keeps it in a
 * static field that the body replacement reads its prefab from.
 */
using UnityEngine;
using System.Reflection;
using System;
using BepInEx;

namespace IvoryModel
{
    public static class Assets
    {
        public static string mainAssetBundleName = "ivorybundle";
        public static AssetBundle MainAssetBundle = null;

        /// <summary>
        /// Spaces become underscores, so an assembly named "Ivory Model" yields the resource name
        /// "Ivory_Model.ivorybundle".
        /// </summary>
        private static string GetAssemblyName() => Assembly.GetExecutingAssembly().GetName().Name.Replace(" ", "_");
        public static void PopulateAssets()
        {
            if (MainAssetBundle == null)
            {
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{GetAssemblyName()}.{mainAssetBundleName}"))
                {
                    // MainAssetBundle stays null here, so a later call tries again.
                    if (assetStream == null) { Console.WriteLine("IvoryModel: embedded asset bundle not found"); return; }
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }
        }
    }
}
