// Stand-in for the game's own classes, not the game: a plain stand-in with the player's state
// (health, death, where it is, emote, suit, voice) and the two singletons the plug-in reads.
using System;
using Dissonance;
using UnityEngine;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public int health = 100;
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool performingEmote;
        public int emoteNumber;
        public string suitName = "Default";
        public VoicePlayerState voicePlayerState;  // a remote player's voice state; null for the local player

        // Dead once health reaches 0.
        public void DamagePlayer(int damageNumber)
        {
            if (isPlayerDead) return;
            health = Math.Max(0, health - damageNumber);
            isPlayerDead = health == 0;
        }
    }
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public DissonanceComms voiceChatModule;

    private void Awake() => Instance = this;
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public GameNetcodeStuff.PlayerControllerB localPlayerController;

    private void Awake() => Instance = this;
}
