// Stand-in for the Dissonance voice chat, not Dissonance itself: a plain stand-in holding each
// player's voice state, found by the player's name.
using System.Collections.Generic;

namespace Dissonance
{
    public class VoicePlayerState
    {
        public VoicePlayerState(string name) => Name = name;

        public string Name { get; }
        public float Amplitude { get; set; }
        public bool IsSpeaking { get; set; }
    }

    public class DissonanceComms
    {
        public string LocalPlayerName { get; set; }
        public List<VoicePlayerState> Players { get; } = new List<VoicePlayerState>();

        public VoicePlayerState FindPlayer(string playerId) => Players.Find(player => player.Name == playerId);
    }
}
