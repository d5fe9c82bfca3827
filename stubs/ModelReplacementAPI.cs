// Stand-in for the ModelReplacementAPI plug-in: a small working replacement written from its
// callers. It remembers which body replacement each suit gets, dresses each player that wears
// none, and tells the body when its player starts or ends an emote and when it is hurt.
using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

namespace ModelReplacement
{
    public class ModelReplacementAPI : MonoBehaviour
    {
        private static Type overrideType, defaultType;
        private static readonly Dictionary<string, Type> suitTypes = new Dictionary<string, Type>();
        private static ModelReplacementAPI dresser;

        public static void RegisterModelReplacementOverride(Type type) { overrideType = type; StartDressing(); }
        public static void RegisterModelReplacementDefault(Type type) { defaultType = type; StartDressing(); }
        public static void RegisterSuitModelReplacement(string suitName, Type type) { suitTypes[suitName] = type; StartDressing(); }

        private static void StartDressing()
        {
            if (!dresser) dresser = new GameObject(nameof(ModelReplacementAPI)).AddComponent<ModelReplacementAPI>();
        }

        // The override first, then the suit's own, then the default; none where nothing fits.
        private void Update()
        {
            foreach (PlayerControllerB player in FindObjectsOfType<PlayerControllerB>())
            {
                if (player.GetComponent<BodyReplacementBase>()) continue;
                Type type = overrideType ?? (suitTypes.TryGetValue(player.suitName, out Type suitType) ? suitType : defaultType);
                if (type != null) player.gameObject.AddComponent(type);
            }
        }
    }

    // Added to the player's GameObject.
    public abstract class BodyReplacementBase : MonoBehaviour
    {
        public PlayerControllerB controller;
        public GameObject replacementModel;
        private bool emoting;
        private int health;

        protected abstract GameObject LoadAssetsAndReturnModel();
        protected virtual void AddModelScripts() { }
        protected virtual void OnEmoteStart(int emoteId) { }
        protected virtual void OnEmoteEnd() { }
        protected virtual void OnDamageTaken(bool dead) { }

        protected void Awake()
        {
            controller = GetComponent<PlayerControllerB>();
            health = controller.health;
            replacementModel = LoadAssetsAndReturnModel();
            AddModelScripts();
        }

        protected void Update()
        {
            if (controller.performingEmote != emoting)
            {
                emoting = controller.performingEmote;
                if (emoting) OnEmoteStart(controller.emoteNumber); else OnEmoteEnd();
            }
            if (controller.health < health) OnDamageTaken(controller.isPlayerDead);
            health = controller.health;
        }
    }
}

namespace ModelReplacement.AvatarBodyUpdater
{
    // Plugin.cs imports this namespace and uses nothing in it.
    public class AvatarUpdater { }
}
