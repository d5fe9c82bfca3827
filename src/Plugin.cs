/*
 * BepInEx entry point that binds every config entry, loads the asset bundle, and then registers
 * MRIVORY with the model replacement API by the suit rules. The face, ear and glow entries are not
 * used here; IvoryRosto reads their values every frame. Awake fixes the order: config first, then
 * assets, then registration, because the registration choices come from the bound entries.
 */
using BepInEx;
using BepInEx.Configuration;
using ModelReplacement;
using ModelReplacement.AvatarBodyUpdater;
using System;
using UnityEngine;

namespace IvoryModel
{
    [BepInPlugin(GUID, "IvoryModel", "0.1.0")]
    [BepInDependency("meow.ModelReplacementAPI", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("x753.More_Suits", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string GUID = "com.zenmeza.ivorymodel";

        /// <summary>
        /// Static copy of the plugin's Config so the static InitConfig can bind entries to it.
        /// </summary>
        public static ConfigFile config;

        // CONFIGURAÇÕES
        public static ConfigEntry<bool> enableModelForAllSuits { get; private set; }
        public static ConfigEntry<bool> enableModelAsDefault { get; private set; }
        public static ConfigEntry<string> suitNamesToEnableModel { get; private set; }

        public static ConfigEntry<bool> blink { get; private set; }
        public static ConfigEntry<bool> smileOnEmote { get; private set; }
        public static ConfigEntry<bool> surpriseOnDamage { get; private set; }
        public static ConfigEntry<bool> talkWithVoice { get; private set; }
        public static ConfigEntry<float> voiceSensitivity { get; private set; }
        public static ConfigEntry<bool> earsDroop { get; private set; }
        public static ConfigEntry<int> earsDroopHealth { get; private set; }
        public static ConfigEntry<float> potionGlowInside { get; private set; }
        public static ConfigEntry<float> potionGlowOutside { get; private set; }
        public static ConfigEntry<float> gemGlow { get; private set; }


        // FUNÇÕES PRA INICIAR OS CONFIGS

        static void InitConfig()
        {
            // When true, MRIVORY is registered as an override for every suit.
            enableModelForAllSuits = config.Bind<bool>("Suits to Replace Settings", "Enable Model for all Suits", false, "Enable to model replace every suit. Set to false to specify suits");
            // When true, MRIVORY becomes the default for suits with no other registration.
            enableModelAsDefault = config.Bind<bool>("Suits to Replace Settings", "Enable Model as default", false, "Enable to model replace every suit that hasn't been otherwise registered.");
            // Comma separated; blanks around names are trimmed and empty entries are skipped
            // during registration.
            suitNamesToEnableModel = config.Bind<string>("Suits to Replace Settings", "Suits to enable Model for", "Ivory", "Enter a comma separated list of suit names.(Additionally, [Default,Orange suit,Green suit,Pajama suit,Hazard suit])");

            blink = config.Bind<bool>("Face", "Blink", true, "Ivory blinks every few seconds.");
            smileOnEmote = config.Bind<bool>("Face", "Smile on emote", true, "She smiles while emoting.");
            surpriseOnDamage = config.Bind<bool>("Face", "Surprised when hurt", true, "Surprised face for a moment after taking damage.");
            talkWithVoice = config.Bind<bool>("Face", "Talk with voice chat", true, "Her mouth moves while the player speaks on voice chat (turns itself off if the voice data is not available).");
            // Multiplies the voice amplitude before clamping to 0..1: amplitude 0.05 × 8 gives
            // mouth 0.4, while 0.2 × 8 = 1.6 clamps to fully open.
            voiceSensitivity = config.Bind<float>("Face", "Voice sensitivity", 8f, "How much the mouth opens for a given voice volume.");
            earsDroop = config.Bind<bool>("Ears", "Droop when low health", true, "Her ears droop while health is low.");
            // Compared with <=, so at the default of 30 a player with exactly 30 health already
            // droops.
            earsDroopHealth = config.Bind<int>("Ears", "Low health threshold", 30, "Health at or below which the ears droop.");
            // Used while the player is inside the facility; the potion has no glow at all once the
            // player is dead.
            potionGlowInside = config.Bind<float>("Glow", "Potion glow inside the facility", 1f, "Glow strength of the red potion inside the facility (0 = off).");
            potionGlowOutside = config.Bind<float>("Glow", "Potion glow outside", 0f, "Glow strength of the red potion on the ship and outside.");
            // Applied as white emission scaled by this value, updated only when the value changes.
            gemGlow = config.Bind<float>("Glow", "Brooch gem glow", 0.35f, "Constant faint glow of the emerald brooch (0 = off).");
        }
        private void Awake()
        {
            // Must be set before InitConfig, which binds through this field.
            config = Config;
            InitConfig();
            // Loads the bundle before any registration, since replacements later load their prefab
            // from it.
            Assets.PopulateAssets();

            if (enableModelForAllSuits.Value)
            {
                ModelReplacementAPI.RegisterModelReplacementOverride(typeof(MRIVORY));
            }
            if (enableModelAsDefault.Value)
            {
                ModelReplacementAPI.RegisterModelReplacementDefault(typeof(MRIVORY));
            }
            // For example "Ivory, Pajama suit,," registers "Ivory" and "Pajama suit" and skips the
            // two empty pieces.
            foreach (string reference in suitNamesToEnableModel.Value.Split(','))
            {
                string n = reference.Trim();
                if (n.Length == 0) continue;
                ModelReplacementAPI.RegisterSuitModelReplacement(n, typeof(MRIVORY));
            }

            // bundle=False means the embedded resource was not found and the model prefab cannot
            // load.
            Logger.LogInfo($"Plugin {GUID} is loaded! bundle={Assets.MainAssetBundle != null}");
        }


    }
}
