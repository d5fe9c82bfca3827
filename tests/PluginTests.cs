using System;
using System.IO;
using BepInEx;
using Dissonance;
using GameNetcodeStuff;
using ModelReplacement;
using UnityEngine;
using Xunit;

// The code keeps static state: config entries, registrations, the bundle, Time, the voice caches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IvoryModel.Tests
{
    public class PluginTests
    {
        // Loads the plug-in as BepInEx does, its config in a new folder that holds cfg when given.
        static string Load(string cfg = null)
        {
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "ivorymodel-" + Guid.NewGuid());
            string file = Path.Combine(Paths.ConfigPath, Plugin.GUID + ".cfg");
            if (cfg != null)
            {
                Directory.CreateDirectory(Paths.ConfigPath);
                File.WriteAllText(file, cfg);
            }
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            return file;
        }

        static BodyReplacementBase Wear(string suit)
        {
            var player = new GameObject("Player").AddComponent<PlayerControllerB>();
            player.suitName = suit;
            MonoBehaviour.RunFrame(0.02f);
            return player.GetComponent<BodyReplacementBase>();
        }

        static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds / 0.02f); frame++) MonoBehaviour.RunFrame(0.02f);
        }

        [Fact]
        public void Load_WritesEveryEntryAtItsDefault_ReadsTheUsersEntries_AndLoadsTheBundleOnce()
        {
            TextWriter stdout = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            string file = Load();
            Console.SetOut(stdout);
            Assert.Contains("Plugin com.zenmeza.ivorymodel is loaded! bundle=True", log.ToString());
            string written = File.ReadAllText(file);
            foreach (string entry in new[] { "Enable Model for all Suits = False", "Enable Model as default = False",
                "Suits to enable Model for = Ivory", "Blink = True", "Smile on emote = True", "Surprised when hurt = True",
                "Talk with voice chat = True", "Voice sensitivity = 8", "Droop when low health = True", "Low health threshold = 30",
                "Potion glow inside the facility = 1", "Potion glow outside = 0", "Brooch gem glow = 0.35" })
                Assert.Contains(entry, written);

            AssetBundle bundle = Assets.MainAssetBundle;
            Assets.PopulateAssets();
            Assert.Same(bundle, Assets.MainAssetBundle);

            file = Load("[Face]\nVoice sensitivity = 2.5\n");
            Assert.Equal(2.5f, Plugin.voiceSensitivity.Value);
            written = File.ReadAllText(file);
            Assert.Contains("Voice sensitivity = 2.5", written);
            Assert.Contains("Blink = True", written);
        }

        class OtherBody : BodyReplacementBase
        {
            protected override GameObject LoadAssetsAndReturnModel() => new GameObject("Other");
        }

        [Fact]
        public void Suits_TheListTheDefaultAndTheOverrideDecideWhoWearsIvory()
        {
            Load("[Suits to Replace Settings]\nSuits to enable Model for = Ivory, ,Pajama suit\n");
            Assert.IsType<MRIVORY>(Wear("Ivory"));
            Assert.IsType<MRIVORY>(Wear("Pajama suit"));
            Assert.Null(Wear(""));
            Assert.Null(Wear("Hazard suit"));

            // Registrations last as long as the game runs, so the default comes before the
            // override here, and another body holds "Hazard suit" to tell them apart.
            ModelReplacementAPI.RegisterSuitModelReplacement("Hazard suit", typeof(OtherBody));
            Load("[Suits to Replace Settings]\nEnable Model as default = true\n");
            Assert.IsType<OtherBody>(Wear("Hazard suit"));
            Assert.IsType<MRIVORY>(Wear("Green suit"));
            Load("[Suits to Replace Settings]\nEnable Model for all Suits = true\n");
            Assert.IsType<MRIVORY>(Wear("Hazard suit"));
        }

        [Fact]
        public void Body_IvoryGetsItsModelAndFace_AndTheEmotesReachIt()
        {
            Load();
            MRIVORY body = Assert.IsType<MRIVORY>(Wear("Ivory"));
            Assert.Equal("Ivory", body.replacementModel.name);
            IvoryRosto rosto = Assert.Single(body.replacementModel.transform.GetComponentsInChildren<IvoryRosto>(true));
            Assert.Same(body, rosto.owner);
            Assert.Same(body.gameObject, rosto.owner.controller.gameObject);

            body.controller.performingEmote = true;
            MonoBehaviour.RunFrame(0.02f);
            Assert.True(rosto.emoting);
            body.controller.performingEmote = false;
            MonoBehaviour.RunFrame(0.02f);
            Assert.False(rosto.emoting);
        }
    }
}
