// The start: does the host's part and no more. It loads the plug-in as BepInEx does (config under
// BepInEx/config here), makes the local player wearing the suit given (Ivory unless given), runs
// three seconds of frames and tells which body replacement the player wears.
using Dissonance;
using GameNetcodeStuff;
using IvoryModel;
using ModelReplacement;
using UnityEngine;

string suit = args.Length > 0 ? args[0] : "Ivory";
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

new GameObject("StartOfRound").AddComponent<StartOfRound>().voiceChatModule = new DissonanceComms { LocalPlayerName = "Player" };
var player = new GameObject("Player").AddComponent<PlayerControllerB>();
player.suitName = suit;
new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>().localPlayerController = player;

for (int frame = 0; frame < 180; frame++) MonoBehaviour.RunFrame(1f / 60f);

var body = player.GetComponent<BodyReplacementBase>();
System.Console.WriteLine(body
    ? $"The player in \"{suit}\" wears {body.GetType().Name} with its model {body.replacementModel.name}"
    : $"The player in \"{suit}\" wears no body replacement");
