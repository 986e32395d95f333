using System.Collections;
using UnityEngine;

namespace YesilcamFighters
{
    /// <summary>
    /// Raunt sonu, maç sayısı ve ölüm vuruşunun bitişi.
    /// </summary>
    public partial class MatchManager
    {
        /// <summary>
        /// Ends the round: both fighters are locked and the win is counted. A null winner (double KO
        /// or a drawn time-up) gives both sides a point, so both can reach winsToMatch together.
        /// </summary>
        private void EndRound(RoundEndKind kind, FighterController winner)
        {
            CountRound(kind, winner);
            _flow = StartCoroutine(RoundOverFlow(kind, winner));
        }

        private void CountRound(RoundEndKind kind, FighterController winner)
        {
            Phase = MatchPhase.RoundOver;
            SetLocked(true);
            if (winner == null) { _wins[0]++; _wins[1]++; }
            else _wins[winner == sim.fighter1 ? 0 : 1]++;
            OnRoundEnd?.Invoke(kind, winner);
        }

        /// <summary>Bu raundu kazanmak f'ye maçı kazandırıyorsa true (maçı bitirecek raunt).</summary>
        public bool IsMatchPoint(FighterController f)
        {
            if (f == null || sim == null) return false;
            return _wins[f == sim.fighter1 ? 0 : 1] + 1 >= winsToMatch;
        }

        /// <summary>
        /// Ölüm vuruşu raundu saldıranın K.O. galibiyetiyle bitirir. Sinematik, ağır çekimi bitince
        /// kapatılır; ardından RoundOverFlow'un sonuç adımları gelir, ikinci bir K.O. ağır çekimi olmadan.
        /// </summary>
        public void EndByDeathBlow(FighterController attacker, DeathBlowData data)
        {
            CountRound(RoundEndKind.KO, attacker);
            _flow = StartCoroutine(DeathBlowEnd(attacker, data));
        }

        private IEnumerator DeathBlowEnd(FighterController attacker, DeathBlowData data)
        {
            // slowMoSeconds is real time, so the wait is too.
            yield return new WaitForSecondsRealtime(data.slowMoSeconds);
            if (sim.deathBlow) sim.deathBlow.ResetCinematic();
            yield return RoundResult(attacker);
        }
    }
}
