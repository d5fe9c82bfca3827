using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace IvoryModel
{
    // A face viva da Ivory: em runtime, os blend shapes exp_ são animados — pisca, fala com a voz,
    // surpresa ao tomar dano, sorriso ao emotar e olhos fechados ao morrer. Também abaixa as orelhas
    // com pouca vida e controla o brilho da poção e da gema.
    public class IvoryRosto : MonoBehaviour
    {
        public MRIVORY owner;          // o replacement do jogador: dá o controller do dono
        public bool emoting;

        /// <summary>
        /// An index is -1 when the mesh lacks that shape; Set skips those. Only meshes with blend
        /// shapes are listed.
        /// </summary>
        private readonly List<(SkinnedMeshRenderer r, int pE, int pD, int falar, int surpresa, int sorriso, int fechados)> rends
            = new List<(SkinnedMeshRenderer, int, int, int, int, int, int)>();
        private readonly List<Material> potionMats = new List<Material>();
        private readonly List<Material> gemMats = new List<Material>();
        /// <summary>
        /// -1 makes the first LateUpdate write the emission for any non-negative setting.
        /// </summary>
        private float lastPotion = -1f, lastGem = -1f;

        private void Start()
        {
            foreach (SkinnedMeshRenderer r in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Mesh m = r.sharedMesh;
                if (m == null) continue;
                if (m.blendShapeCount > 0)
                    rends.Add((r,
                        m.GetBlendShapeIndex("exp_Piscar.L"),
                        m.GetBlendShapeIndex("exp_Piscar.R"),
                        m.GetBlendShapeIndex("exp_Falando"),
                        m.GetBlendShapeIndex("exp_Surpresa"),
                        m.GetBlendShapeIndex("exp_Sorriso"),
                        m.GetBlendShapeIndex("exp_Fechados")));
                // Unity's renderer.materials gives this renderer its own instances, so glow
                // changes stay on this model.
                foreach (Material mat in r.materials)
                {
                    if (!mat) continue;
                    if (mat.name.StartsWith("ICG_Acess")) potionMats.Add(mat);
                    if (mat.name.StartsWith("ICG_Vidro")) gemMats.Add(mat);
                }
            }
            BindEars();
            // The first blink comes 2–5 s after start; later ones come 3–6 s apart.
            nextBlink = Time.time + UnityEngine.Random.Range(2f, 5f);
        }

        private float blinkT = -1f;
        private float nextBlink;
        private float falando, surpresa, sorriso, fechados, orelhas;

        // Orelhas: o osso de base (Ear.X1) gira em torno do eixo perpendicular ao comprimento da orelha
        // (de Ear.X1 até Ear.X2) e ao "para baixo" do modelo, tudo no espaço do osso pai.
        private readonly List<(Transform osso, Quaternion repouso, Vector3 eixo)> ears = new List<(Transform, Quaternion, Vector3)>();
        /// <summary>
        /// Degrees of rotation at full droop.
        /// </summary>
        private const float EarDroop = 35f;

        private void BindEars()
        {
            Transform[] all = GetComponentsInChildren<Transform>(true);
            Transform Achar(string nome) => Array.Find(all, x => x.name == nome);
            foreach (string lado in new[] { "L", "R" })
            {
                Transform X1 = Achar("Ear." + lado + "1"), X2 = Achar("Ear." + lado + "2");
                if (X1 == null || X2 == null || X1.parent == null) continue;
                Transform corpo = X1.parent;
                Vector3 dir = corpo.InverseTransformDirection(X2.position - X1.position).normalized;
                Vector3 baixo = corpo.InverseTransformDirection(-transform.up).normalized;  // para baixo do modelo
                Vector3 eixo = Vector3.Cross(dir, baixo);                    // o eixo da rotacao da dobra
                if (eixo.sqrMagnitude < 1e-6f) continue;                     // orelha paralela ao para baixo: sem eixo
                // The rest rotation is taken once here, so the droop is always measured from it
                // and never builds up frame to frame.
                ears.Add((X1, X1.localRotation, eixo.normalized));
            }
        }

        private float startleUntil;

        /// <summary>
        /// Each new hit pushes the end of the window to 2 s after the latest hit.
        /// </summary>
        public void Startle() => startleUntil = Time.time + 2f;

        private static void Set(SkinnedMeshRenderer r, int i, float w) { if (i >= 0) r.SetBlendShapeWeight(i, w); }

        // --- voz: amplitude da voz do jogador, via reflection ---
        private static FieldInfo fVoice;
        private static PropertyInfo pAmplitude, pSpeaking;
        private static bool voiceBroken;

        /// <summary>
        /// The caches and voiceBroken are static and shared by every instance. After one failure,
        /// no voice is read again this session. Returns 0 when there is no controller or no state.
        /// </summary>
        private static float VoiceLevel(PlayerControllerB pc)
        {
            if (voiceBroken || pc == null) return 0f;
            try
            {
                if (fVoice == null) fVoice = typeof(PlayerControllerB).GetField("voicePlayerState",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fVoice == null) { voiceBroken = true; return 0f; }
                object state = fVoice.GetValue(pc);
                // The local player's own field can be null, so the state is looked up through the
                // voice module.
                if (state == null && pc == GameNetworkManager.Instance?.localPlayerController)
                    state = LocalVoice();              // o estado de voz do jogador local vem do módulo de voz
                if (state == null) return 0f;
                if (pAmplitude == null)
                {
                    // The properties are taken from the first state's type and reused for every
                    // later state.
                    pAmplitude = state.GetType().GetProperty("Amplitude");
                    pSpeaking = state.GetType().GetProperty("IsSpeaking");
                    if (pAmplitude == null) { voiceBroken = true; return 0f; }
                }
                // Returns 0 while not speaking, even if the amplitude is nonzero.
                if (pSpeaking != null && !(bool)pSpeaking.GetValue(state)) return 0f;
                return Convert.ToSingle(pAmplitude.GetValue(state));
            }
            catch (Exception) { voiceBroken = true; return 0f; }   // sem leitura de voz daqui em diante
        }

        // o estado de voz do jogador local: voiceChatModule.FindPlayer(nome)
        private static object LocalVoice()
        {
            StartOfRound sor = StartOfRound.Instance;
            object module = sor != null
                ? typeof(StartOfRound).GetField("voiceChatModule", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(sor)
                : null;
            if (module == null) return null;
            Type t = module.GetType();
            string name = t.GetProperty("LocalPlayerName")?.GetValue(module) as string;
            // Matches only the overload taking a single string.
            MethodInfo find = t.GetMethod("FindPlayer", new[] { typeof(string) });
            if (name == null || find == null) return null;
            return find.Invoke(module, new object[] { name });
        }

        private void LateUpdate()
        {
            PlayerControllerB pc = owner != null ? owner.controller : null;
            float dt = Time.deltaTime;

            // --- pisca: uma vez a cada 3–6 s ---
            float fechar = 0f;
            if (Plugin.blink.Value)
            {
                if (blinkT < 0f && Time.time >= nextBlink) blinkT = 0f;
                if (blinkT >= 0f)
                {
                    blinkT += dt;
                    // Weight over 0.22 s: at 0.035 s it is 0.5, from 0.07 to 0.12 s it is 1, and
                    // at 0.17 s it is 0.5 again.
                    fechar = blinkT < 0.07f ? blinkT / 0.07f          // 0.07 s fechando
                           : blinkT < 0.12f ? 1f                      // 0.05 s fechado
                           : 1f - (blinkT - 0.12f) / 0.1f;            // 0.1 s abrindo
                    if (blinkT > 0.22f) { blinkT = -1f; fechar = 0f; nextBlink = Time.time + UnityEngine.Random.Range(3f, 6f);
                        // A 15% chance of a second blink 0.25 s later.
                        if (UnityEngine.Random.value < 0.15f) nextBlink = Time.time + 0.25f; }   // às vezes pisca duas seguidas
                }
            }

            // --- fala: boca segue a amplitude da voz ---
            bool morto = pc != null && pc.isPlayerDead;
            float falaAlvo = Plugin.talkWithVoice.Value && !morto
                ? Mathf.Clamp01(VoiceLevel(pc) * Plugin.voiceSensitivity.Value)
                : 0f;
            // At 12 per second the mouth goes from shut to fully open in about 0.08 s. Surprise
            // takes 1/6 s, smile 0.2 s, closed eyes 0.25 s and ears 0.5 s.
            falando = Mathf.MoveTowards(falando, falaAlvo, dt * 12f);

            // surpresa: 2 s após o golpe
            float surpr = Plugin.surpriseOnDamage.Value && !morto && Time.time < startleUntil ? 1f : 0f;
            surpresa = Mathf.MoveTowards(surpresa, surpr, dt * 6f);

            float sorr = Plugin.smileOnEmote.Value && emoting && !morto ? 1f : 0f;
            sorriso = Mathf.MoveTowards(sorriso, sorr, dt * 5f);

            float olhosFechar = morto ? 1f : 0f;
            fechados = Mathf.MoveTowards(fechados, olhosFechar, dt * 4f);

            if (surpresa > 0.5f || fechados > 0.5f) fechar = 0f;   // pisca não briga com surpresa nem com morto
            {
                // With speech at 0.8 and surprise at 0.5, the mouth shows 0.3.
                float falaVis = Mathf.Max(0f, falando - surpresa);  // surpresa tapa a boca
                foreach (var (r, pE, pD, falar, surp, sorrir, fech) in rends)
                {
                    if (r == null) continue;
                    // Blend shape weights run 0–100, so each 0..1 value is scaled by 100.
                    Set(r, pE, fechar * 100f);
                    Set(r, pD, fechar * 100f);
                    Set(r, falar, falaVis * 100f);
                    Set(r, surp, surpresa * 100f);
                    Set(r, sorrir, sorriso * 100f);
                    Set(r, fech, fechados * 100f);
                }
            }

            // --- orelhas abaixadas no low health (morto abaixa sempre) ---
            bool baixa = pc != null && Plugin.earsDroop.Value && (morto || pc.health <= Plugin.earsDroopHealth.Value);
            orelhas = Mathf.MoveTowards(orelhas, baixa ? 1f : 0f, dt * 2f);
            // Skipped while fully raised, so the bones are not rewritten every frame at rest.
            if (orelhas > 0.001f)
                foreach (var (osso, repouso, eixo) in ears)
                    if (osso != null)
                        osso.localRotation = Quaternion.AngleAxis(EarDroop * orelhas, eixo) * repouso;

            // --- glow do frasco (dentro / fora da instalação) e da gema, via _EmissiveColor ---
            float pot = pc!=null && pc.isInsideFactory ? Plugin.potionGlowInside.Value : Plugin.potionGlowOutside.Value;
            if (morto) pot = 0f;   // morto: sem brilho
            // Materials are touched only when the value changes.
            if (!Mathf.Approximately(pot, lastPotion))
            {
                foreach (Material m in potionMats) if (m) m.SetColor("_EmissiveColor", Color.white * pot);
                lastPotion = pot;
            }
            float gem = Plugin.gemGlow.Value;
            if (!Mathf.Approximately(gem, lastGem))
            {
                foreach (Material m in gemMats) if (m) m.SetColor("_EmissiveColor", Color.white * gem);
                lastGem = gem;
            }
        }
    }
}
