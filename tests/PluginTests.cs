/*
 * Tests the plug-in end to end on the stubs. Each test loads it with a config of its own, creates
 * players wearing a suit, and runs frames of fixed length. It then reads back which body
 * replacement was added and the blend shape weights, emissive colours and ear rotations that
 * follow. Ivory builds on Load and Wear by adding the face mesh, the two materials and the ear
 * bones that the placeholder art lacks. Objects, singletons and registrations from earlier tests
 * stay in the stub's live list, so each test adds fresh players rather than reusing old ones.
 */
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
            // A new folder for each call means Bind finds only the lines given in cfg, so every
            // other entry is written at its default.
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
            // During this one frame, the dresser's Update finds the new player and adds the body,
            // whose Awake runs at once. The body's own Start and Update wait for the next frame,
            // because this frame's list was taken before the body was added.
            MonoBehaviour.RunFrame(0.02f);
            return player.GetComponent<BodyReplacementBase>();
        }

        static void Run(float seconds)
        {
            // Math.Round guards against float division that falls just short of a whole number.
            // For example, Run(0.2f) runs 10 frames and Run(1.8f) runs 90.
            for (int frame = 0; frame < Math.Round(seconds / 0.02f); frame++) MonoBehaviour.RunFrame(0.02f);
        }

        [Fact]
        public void Load_WritesEveryEntryAtItsDefault_ReadsTheUsersEntries_AndLoadsTheBundleOnce()
        {
            // The stub logger writes to Console, so the output is captured here. Stdout is
            // restored before any assert can fail.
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

            // A second PopulateAssets must keep the same bundle instance rather than load it
            // again.
            AssetBundle bundle = Assets.MainAssetBundle;
            Assets.PopulateAssets();
            Assert.Same(bundle, Assets.MainAssetBundle);

            // Only Voice sensitivity is given, under its section. It must be read as 2.5 through
            // the invariant culture, and the file must still gain the other entries, such as
            // Blink.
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
            // The list has a blank item and spaces around the commas. The asserts expect the
            // trimmed names to count and the empty suit name to get no body.
            Load("[Suits to Replace Settings]\nSuits to enable Model for = Ivory, ,Pajama suit\n");
            Assert.IsType<MRIVORY>(Wear("Ivory"));
            Assert.IsType<MRIVORY>(Wear("Pajama suit"));
            Assert.Null(Wear(""));
            Assert.Null(Wear("Hazard suit"));

            // Registrations last as long as the game runs, so the default comes before the
            // override here, and another body holds "Hazard suit" to tell them apart.
            ModelReplacementAPI.RegisterSuitModelReplacement("Hazard suit", typeof(OtherBody));
            // The dresser takes the suit's own registration before the default. So Hazard suit
            // gets OtherBody, and only an unlisted suit such as Green suit falls through to
            // Ivory's model.
            Load("[Suits to Replace Settings]\nEnable Model as default = true\n");
            Assert.IsType<OtherBody>(Wear("Hazard suit"));
            Assert.IsType<MRIVORY>(Wear("Green suit"));
            // Once the override is registered it comes before any suit's own type, so Hazard suit
            // now gets Ivory's model too.
            Load("[Suits to Replace Settings]\nEnable Model for all Suits = true\n");
            Assert.IsType<MRIVORY>(Wear("Hazard suit"));
        }

        [Fact]
        public void Body_IvoryGetsItsModelAndFace_AndTheEmotesReachIt()
        {
            Load();
            MRIVORY body = Assert.IsType<MRIVORY>(Wear("Ivory"));
            Assert.Equal("Ivory", body.replacementModel.name);
            // Searches the model and all its descendants, and requires exactly one face component,
            // tied back to this body and player.
            IvoryRosto rosto = Assert.Single(body.replacementModel.transform.GetComponentsInChildren<IvoryRosto>(true));
            Assert.Same(body, rosto.owner);
            Assert.Same(body.gameObject, rosto.owner.controller.gameObject);

            body.controller.performingEmote = true;
            // The change is seen on the next frame, when the body's Update compares
            // performingEmote with its last value and tells the face that the emote started.
            MonoBehaviour.RunFrame(0.02f);
            Assert.True(rosto.emoting);
            body.controller.performingEmote = false;
            MonoBehaviour.RunFrame(0.02f);
            Assert.False(rosto.emoting);
        }
        // The art is a blank placeholder: before the model's first frame, this gives it what the
        // art holds (the face's blend shapes, the potion and gem materials, and the ear bones).
        static (PlayerControllerB player, SkinnedMeshRenderer face, Material potion, Material gem, Transform[] earTips) Ivory()
        {
            // The face component was added during Wear's frame, after that frame's list was taken.
            // So its Start has not run, and everything set below is in place before it does.
            Load();
            MRIVORY body = Assert.IsType<MRIVORY>(Wear("Ivory"));
            var mesh = new Mesh();
            foreach (string shape in new[] { "exp_Piscar.L", "exp_Piscar.R", "exp_Falando", "exp_Surpresa", "exp_Sorriso", "exp_Fechados" })
                mesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            var face = new GameObject("Body").AddComponent<SkinnedMeshRenderer>();
            face.transform.SetParent(body.replacementModel.transform);
            face.sharedMesh = mesh;
            face.materials = new[] { new Material { name = "ICG_Acess_Pocao" }, new Material { name = "ICG_Vidro_Gema" } };
            var earTips = new Transform[2];
            for (int side = 0; side < 2; side++)
            {
                // Left is -1 and right is +1. The ear sits at (±0.08, 1.6, 0) and the tip at
                // (±0.05, 0.1, 0) beneath it, so at rest each tip is at height 1.7.
                float outward = side == 0 ? -1f : 1f;
                Transform ear = new GameObject("Ear." + "LR"[side] + "1").transform;
                ear.SetParent(face.transform);
                ear.localPosition = new Vector3(0.08f * outward, 1.6f, 0f);
                earTips[side] = new GameObject("Ear." + "LR"[side] + "2").transform;
                earTips[side].SetParent(ear);
                earTips[side].localPosition = new Vector3(0.05f * outward, 0.1f, 0f);
            }
            return (body.controller, face, face.materials[0], face.materials[1], earTips);
        }

        /// <summary>
        /// A shape the mesh lacks gives index -1, and the stub then gives weight 0.
        /// </summary>
        static float Weight(SkinnedMeshRenderer face, string shape) => face.GetBlendShapeWeight(face.sharedMesh.GetBlendShapeIndex(shape));

        /// <summary>
        /// The droop is the angle in degrees of the ear bone, the tip's parent, away from its rest
        /// rotation.
        /// </summary>
        static float Droop(Transform earTip) => Quaternion.Angle(Quaternion.identity, earTip.parent.localRotation);

        [Fact]
        public void Blink_BothEyesCloseWithinFiveSecondsAndOpenAgain_NeverWhenOff()
        {
            var ivory = Ivory();
            // Frames of 0.01 s for up to 5.2 s, stopping on the first frame that the left eye is
            // fully closed. The next 0.2 s must open it again.
            for (int frame = 0; frame < 520 && Weight(ivory.face, "exp_Piscar.L") < 100f; frame++) MonoBehaviour.RunFrame(0.01f);
            Assert.Equal(100f, Weight(ivory.face, "exp_Piscar.L"));
            Assert.Equal(100f, Weight(ivory.face, "exp_Piscar.R"));
            Run(0.2f);
            Assert.Equal(0f, Weight(ivory.face, "exp_Piscar.L"));

            var off = Ivory();
            Plugin.blink.Value = false;
            for (int frame = 0; frame < 300; frame++)
            {
                MonoBehaviour.RunFrame(0.02f);
                Assert.Equal(0f, Weight(off.face, "exp_Piscar.R"));
            }
        }

        [Fact]
        public void Talk_TheMouthFollowsTheLocalVoiceFromTheModule_AndARemotePlayersOwn()
        {
            var local = Ivory();
            var voice = new VoicePlayerState("Ivory") { IsSpeaking = true, Amplitude = 0.05f };
            var comms = new DissonanceComms { LocalPlayerName = "Ivory" };
            comms.Players.Add(voice);
            // The local player has no voice state of its own, so the mouth can only follow the
            // module. Its Awake sets the singleton, and FindPlayer matches the module's local name
            // "Ivory".
            new GameObject("StartOfRound").AddComponent<StartOfRound>().voiceChatModule = comms;
            new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = local.player;
            Run(0.2f);
            Assert.Equal(40f, Weight(local.face, "exp_Falando"), 3);
            voice.Amplitude = 0.5f;
            Run(0.2f);
            Assert.Equal(100f, Weight(local.face, "exp_Falando"));
            voice.IsSpeaking = false;
            Run(0.2f);
            Assert.Equal(0f, Weight(local.face, "exp_Falando"));

            var remote = Ivory();
            // A remote player carries its own voice state; the module still names the earlier
            // local player.
            remote.player.voicePlayerState = new VoicePlayerState("Zen") { IsSpeaking = true, Amplitude = 0.05f };
            Run(0.2f);
            Assert.Equal(40f, Weight(remote.face, "exp_Falando"), 3);
            Plugin.talkWithVoice.Value = false;
            Run(0.2f);
            Assert.Equal(0f, Weight(remote.face, "exp_Falando"));
        }

        [Fact]
        public void Surprise_AHitRaisesItForTwoSeconds_OverTheMouth()
        {
            var ivory = Ivory();
            ivory.player.voicePlayerState = new VoicePlayerState("Zen") { IsSpeaking = true, Amplitude = 0.05f };
            Run(0.2f);
            // Health drops from 100 to 90 without death. On the next frame the body's Update sees
            // the lower health and reports the hit.
            ivory.player.DamagePlayer(10);
            MonoBehaviour.RunFrame(0.02f);
            // After one 0.02 s frame, surprise 12 and mouth 28 add up to the mouth's earlier 40.
            // After 1.8 s more, surprise is full and the mouth is shut. By 2.5 s the surprise has
            // gone and the mouth is back to 40.
            Assert.Equal(12f, Weight(ivory.face, "exp_Surpresa"), 3);
            Assert.Equal(28f, Weight(ivory.face, "exp_Falando"), 3);
            Run(1.8f);
            Assert.Equal(100f, Weight(ivory.face, "exp_Surpresa"));
            Assert.Equal(0f, Weight(ivory.face, "exp_Falando"));
            Run(0.5f);
            Assert.Equal(0f, Weight(ivory.face, "exp_Surpresa"));
            Assert.Equal(40f, Weight(ivory.face, "exp_Falando"), 3);
        }

        [Fact]
        public void Smile_WhileEmoting()
        {
            var ivory = Ivory();
            ivory.player.performingEmote = true;
            Run(0.3f);
            Assert.Equal(100f, Weight(ivory.face, "exp_Sorriso"));
            ivory.player.performingEmote = false;
            Run(0.3f);
            Assert.Equal(0f, Weight(ivory.face, "exp_Sorriso"));
        }

        [Fact]
        public void Dead_EyesClosed_NoBlinkTalkOrSurprise_NoPotionGlow_EarsDown()
        {
            var ivory = Ivory();
            ivory.player.voicePlayerState = new VoicePlayerState("Zen") { IsSpeaking = true, Amplitude = 0.5f };
            // Loud speech and being inside the facility would light the mouth and the potion. The
            // frame before the fatal hit lets the glow turn on first.
            ivory.player.isInsideFactory = true;
            MonoBehaviour.RunFrame(0.02f);
            // 100 damage takes health to 0, so isPlayerDead becomes true.
            ivory.player.DamagePlayer(100);
            Run(0.3f);
            Assert.Equal(100f, Weight(ivory.face, "exp_Fechados"));
            for (int frame = 0; frame < 300; frame++)
            {
                MonoBehaviour.RunFrame(0.02f);
                foreach (string shape in new[] { "exp_Piscar.L", "exp_Piscar.R", "exp_Falando", "exp_Surpresa" })
                    Assert.Equal(0f, Weight(ivory.face, shape));
            }
            Assert.Equal(Color.white * 0f, ivory.potion.GetColor("_EmissiveColor"));
            Assert.InRange(Droop(ivory.earTips[0]), 34.9f, 35.1f);
        }

        [Fact]
        public void Ears_DroopAtTheThreshold_AndRiseAgain()
        {
            var ivory = Ivory();
            // Health goes from 100 to 31 with no droop, then to 30, the default threshold, where
            // the ears must droop.
            ivory.player.DamagePlayer(69);
            Run(1f);
            Assert.Equal(0f, Droop(ivory.earTips[0]));
            ivory.player.DamagePlayer(1);
            Run(0.5f);
            foreach (Transform tip in ivory.earTips)
            {
                Assert.InRange(Droop(tip), 34.9f, 35.1f);
                // Each tip must move down from its rest height, whichever side it is on.
                Assert.True(tip.position.y < 1.69f);  // down from 1.7 at rest, not up
            }
            // Health is set directly, so isPlayerDead stays false.
            ivory.player.health = 100;
            Run(1f);
            // The bound is 35 × 2 × 0.02 + 0.1 = 1.5 degrees after one second of rising.
            Assert.InRange(Droop(ivory.earTips[1]), 0f, 35f * 2f * 0.02f + 0.1f);
        }

        [Fact]
        public void Glow_ThePotionInsideTheFacilityOnly_TheGemAlways()
        {
            var ivory = Ivory();
            ivory.player.isInsideFactory = true;
            MonoBehaviour.RunFrame(0.02f);
            // The expected glows are 1 inside, 0 outside and 0.35 for the gem, the defaults
            // written by Load. Color compares field by field.
            Assert.Equal(Color.white * 1f, ivory.potion.GetColor("_EmissiveColor"));
            Assert.Equal(Color.white * 0.35f, ivory.gem.GetColor("_EmissiveColor"));
            ivory.player.isInsideFactory = false;
            MonoBehaviour.RunFrame(0.02f);
            Assert.Equal(Color.white * 0f, ivory.potion.GetColor("_EmissiveColor"));
        }
    }
}
