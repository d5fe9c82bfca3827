/*
 * Body replacement that loads the "Ivory" prefab from the bundle, attaches an IvoryRosto face
 * controller, and passes emote start and end and non-fatal damage to it.
 */
using BepInEx.Configuration;
using GameNetcodeStuff;
using ModelReplacement;
using UnityEngine;

namespace IvoryModel
{
    public class MRIVORY : BodyReplacementBase
    {
        IvoryRosto rosto;

        protected override GameObject LoadAssetsAndReturnModel() =>
            Assets.MainAssetBundle.LoadAsset<GameObject>("Ivory");

        protected override void AddModelScripts()
        {
            base.AddModelScripts();
            // The owner link lets the face read this player's controller for voice, health and
            // death.
            rosto = replacementModel.AddComponent<IvoryRosto>();
            rosto.owner = this;
        }

        protected override void OnEmoteStart(int emoteId)
        {
            base.OnEmoteStart(emoteId);
            if (rosto) rosto.emoting = true;
        }

        protected override void OnEmoteEnd()
        {
            base.OnEmoteEnd();
            if (rosto) rosto.emoting = false;
        }

        protected override void OnDamageTaken(bool dead)
        {
            base.OnDamageTaken(dead);
            // Fatal hits skip the startle; the dead face comes from the controller's isPlayerDead
            // instead.
            if (rosto && !dead) rosto.Startle();
        }
    }
}
