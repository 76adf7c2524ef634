/*
 * Runs hide-and-seek attempts between hider and seeker agents and tracks consecutive-win streaks
 * until one agent reaches winsToWinGame. Each attempt starts with the seekers frozen with closed
 * eyes for a configured time. The attempt is decided either in CheckIfAttemptOver, when every
 * hider is dead while time remains, or in OnTimerFinished. The winners are the living hiders or,
 * if none are alive, the first seeker. HandleEndOfAttempt turns the winners into streaks, UI fills
 * and survival times. Reaching the target sets gameOver, which stops further attempt resets and
 * plays a scale-up on the winner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Agent;
using GALVOTIA.Scene;
using DG.Tweening;
using DG.Tweening.Core;
using Drawing;
using MEC;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace GALVOTIA.Video.V010 {
    public class HideAndSeekRoom : AgentVsAgentRoomController {
        [Header("VFX")]
        [SerializeField] public GameObject                      frozenMeshPrefab;
        [SerializeField] public GameObject lockSpritePrefab;
        [SerializeField] public GALVOTIAAgentInfo[] hiderInfos;
        [SerializeField] public GALVOTIAAgentInfo[] seekerInfos;

        [SerializeField] TMP_Text albertWinsText;
        [SerializeField] TMP_Text baileyWinsText;
        [SerializeField] TMP_Text calvinWinsText;
        [SerializeField] Image    albertWinsImage;
        [SerializeField] Image    baileyWinsImage;
        [SerializeField] Image    calvinWinsImage;
        [SerializeField] Image    kaiWinsImage;
        [SerializeField] TMP_Text kaiWinsText;
        /// <summary>
        /// These are current streaks, not totals: HandleEndOfAttempt resets any streak whose agent
        /// did not win the latest attempt.
        /// </summary>
        [SerializeField] int      albertWins    = 0;
        [SerializeField] int      baileyWins    = 0;
        [SerializeField] int      calvinWins    = 0;
        [SerializeField] int      kaiWins       = 0;
        /// <summary>
        /// Seconds each of the three hiders lasted in the current attempt. AgentKilledHandler
        /// indexes them by name and HandleEndOfAttempt by position in hiders, so the two agree only
        /// when hiders lists Albert, Bailey and Calvin in that order.
        /// </summary>
        private float[] agentSurviveTime;
        [SerializeField] GameObject       forceFieldVFX; // Assign this in the inspector
        /// <summary>
        /// Raised rest position of the force field, taken at room start; FadeForcefield snaps back
        /// to it and lowers the field from there.
        /// </summary>
        private          Vector3          originalForceFieldPos;

        [SerializeField, VideoConfig("Hide and Seek room", false)]
        private float seekerPauseOnStartTimeInSeconds = 0;

        private Color initForceFieldColor;

        [SerializeField] int        winsToWinGame;
        [SerializeField] Ease       gameOverEasingType;
        [SerializeField] Animator   panelAnimator;
        /// <summary>
        /// Filled by DetermineWinner and cleared at each attempt start; an empty list means the
        /// attempt is undecided. It is created in OnPhaseRoomStart, which CheckIfAttemptOver and
        /// OnTimerFinished depend on.
        /// </summary>
        private          List<string>    winners;
        private          bool       gameOver         = false;
        /// <summary>
        /// Stays null unless the game ends; if set, OnPhaseRoomEnd spares this agent and kills the
        /// rest.
        /// </summary>
        private          GALVOTIAAgentController         winningAgent;

        public GALVOTIAAgentController[] hiders   { get; private set; }
        public GALVOTIAAgentController[] seekers  { get; private set; }

        [Header("Game Over Event Config")]
        [SerializeField] private float gameOverScaleTime = 5;
        [SerializeField] private float gameOverScaleSize = 10;
        [SerializeField] private float gameOverTimeTillScale = 3f;

        protected override void Start() {
            base.Start();
            if (forceFieldVFX)
            {
                initForceFieldColor = forceFieldVFX.GetComponent<MeshRenderer>().material.color;
            }


            agentSurviveTime = new float[3];
        }

        protected override void OnPhaseRoomStart() {
            base.OnPhaseRoomStart();
            hiders           = Helper.GetAgentsByAgentInfos(hiderInfos).ToArray();
            seekers          = Helper.GetAgentsByAgentInfos(seekerInfos).ToArray();
            originalForceFieldPos = forceFieldVFX.transform.position;
            winners = new List<string>();
        }

        protected override void OnPhaseAttemptStart() {
            base.OnPhaseAttemptStart();
            // Runs on MEC's scheduler, so the attempt start returns while the seekers wait out
            // their pause.
            Timing.RunCoroutine(_PauseSeekerOnStart());
            if (winners.Count != 0) {
                winners.Clear();
            }
        }

        private void HandleEndOfAttempt() {
            // Example with winsToWinGame 3: streaks Albert 2, Bailey 1, Calvin 0, Kai 1 with
            // survivors Albert and Calvin become 3, 0, 1, 0, and Albert then wins the game below.
            if (winners.Contains("Kai")) {
                kaiWins += 1;

                calvinWins = 0;
                baileyWins = 0;
                albertWins = 0;
            }
            else {
                if (winners.Contains("Albert")) {
                    albertWins += 1;
                }
                else {
                    albertWins = 0;
                }

                if (winners.Contains("Bailey")) {
                    baileyWins += 1;
                }
                else {
                    baileyWins = 0;
                }

                if (winners.Contains("Calvin")) {
                    calvinWins += 1;
                }
                else {
                    calvinWins = 0;
                }

                kaiWins = 0;
            }

            //Display WinCounts in UI
            albertWinsText.text =  albertWins.ToString();
            // The fill is the streak as a fraction of the target, tweened over a quarter second; a
            // streak of 2 out of 3 fills two thirds.
            albertWinsImage.DOFillAmount((float)albertWins / (float)winsToWinGame, 0.25f);

            kaiWinsText.text = kaiWins.ToString();
            kaiWinsImage.DOFillAmount((float)kaiWins / (float)winsToWinGame, 0.25f);


            calvinWinsText.text = calvinWins.ToString();
            calvinWinsImage.DOFillAmount((float)calvinWins / (float)winsToWinGame, 0.25f);

            baileyWinsText.text = baileyWins.ToString();
            baileyWinsImage.DOFillAmount((float)baileyWins / (float)winsToWinGame, 0.25f);


            CheckIfGameWinner(hiders[0], albertWins);
            CheckIfGameWinner(hiders[1], baileyWins);
            CheckIfGameWinner(hiders[2], calvinWins);
            CheckIfGameWinner(seekers[0], kaiWins);




            foreach(var kaiAgent in seekers)
            {
                var kaiVision = kaiAgent.GetComponentInChildren<LineOfSightCone>(true);
                if (kaiVision)
                {
                    kaiVision.gameObject.SetActive(false); //Turn off because no need at that point
                }
            }

            // A survivor's time is the whole attempt, set here as AgentKilledHandler sets the
            // caught ones'.
            for (int i = 0; i < hiders.Length; i++)
                if (!hiders[i].isDead) agentSurviveTime[i] = MaxTimerTime - timerTimeRemaining;

            // Survival times go to the chart only while recording, once per attempt, after the
            // survivors' times are filled in above.
            if (RoomManager.Instance.IsRecording)
            {
                UIGridRenderer.Instance.UpdateLineValuesInAnimator(AttemptCount, agentSurviveTime);
            }
        }

        public override void AgentKilledHandler(GALVOTIAAgentController agent) {
            if (agent.AgentName == "Albert")
                agentSurviveTime[0] = MaxTimerTime - timerTimeRemaining;
            else if (agent.AgentName == "Bailey")
                agentSurviveTime[1] = MaxTimerTime - timerTimeRemaining;
            else if (agent.AgentName == "Calvin")
                agentSurviveTime[2] = MaxTimerTime - timerTimeRemaining;

            base.AgentKilledHandler(agent);
        }

        private void CheckIfGameWinner(GALVOTIAAgentController agent, int agentWins) {
            // Equality, not greater-or-equal: the game ends only on the attempt that reaches the
            // target exactly; of two streaks reaching it together, the first checked wins.
            if (agentWins == winsToWinGame && !gameOver) {
                UpdateWinCountsAndUI(agent);
                GameOver();
                HandleWinningAgent(agent);
            }
        }

        private void UpdateWinCountsAndUI(GALVOTIAAgentController winningAgent) {
            // Forces the winner's streak to the target and sets fills at once rather than
            // tweening. A seeker win touches only Kai's UI; a hider win refreshes all three hider
            // counters.
            if (winningAgent == seekers[0]) {
                kaiWins = winsToWinGame;
                kaiWinsText.text = kaiWins.ToString();
                kaiWinsImage.fillAmount = 1;
                return;
            }
            else if (winningAgent == hiders[0]){
                albertWins = winsToWinGame;
            }
            else if (winningAgent == hiders[1]){
                baileyWins = winsToWinGame;
            }
            else if (winningAgent == hiders[2]){
                calvinWins = winsToWinGame;
            }

            albertWinsText.text = albertWins.ToString();
            baileyWinsText.text = baileyWins.ToString();
            calvinWinsText.text = calvinWins.ToString();

            albertWinsImage.fillAmount = (float)albertWins / ((float)winsToWinGame);
            baileyWinsImage.fillAmount = (float)baileyWins / ((float)winsToWinGame);
            calvinWinsImage.fillAmount = (float)calvinWins / ((float)winsToWinGame);
        }

        private void HandleWinningAgent(GALVOTIAAgentController agent)
        {
            this.winningAgent = agent;
            // Every other agent is removed at once. The seeker only has its vision cone hidden
            // when it is the winner, and is killed otherwise.
            foreach (var hider in hiders)
            {
                if (hider != agent) hider.KillAgent();
            }

            if (seekers[0] == winningAgent) {
                var kaiVision = seekers[0].GetComponentInChildren<LineOfSightCone>(true);
                if (kaiVision)
                {
                    kaiVision.gameObject.SetActive(false); //Turn off because no need at that point
                }
            }
            else seekers[0].KillAgent();
            // With the defaults, the winner's rig waits 3 seconds, scales to 10 over 5 seconds
            // with the configured ease, and only then is killed too.
            agent.Rig.transform
                 .DOScale(gameOverScaleSize, gameOverScaleTime)
                 .SetEase(gameOverEasingType).SetDelay(gameOverTimeTillScale)
                 .OnComplete( () => { agent.KillAgent();});
        }

        private void GameOver() {
            // Set before HandleWinningAgent and checked in CheckIfGameWinner, so later checks in
            // the same HandleEndOfAttempt cannot name a second winner. It also keeps
            // OnTimerFinished and CheckIfAttemptOver from resetting the attempt.
            gameOver                = true;
            // A zero timer also makes CheckIfAttemptOver skip its check from here on.
            timerTimeRemaining      = 0;
            panelAnimator.SetTrigger("_GameOver");
        }

        protected override void OnTimerFinished()
        {
            // Skipped when CheckIfAttemptOver already decided the attempt, so streaks are counted
            // once per attempt.
            if (!winners.Any())
            {
                winners = DetermineWinner();
                HandleEndOfAttempt();
            }

            if (!gameOver)
            {
                // Losers are killed before the reset. After a game over, HandleWinningAgent
                // handles the kills and no new attempt starts.
                foreach (var hider in hiders)
                {
                    if (!winners.Contains(hider.AgentName))
                    {
                        hider.KillAgent();
                    }
                }
                if(!winners.Contains(seekers[0].AgentName))
                    seekers[0].KillAgent();
                Helper.ResetAttempt();
            }
        }




        protected override void OnPhaseRoomEnd()
        {
            // winningAgent is null when nobody won the game, so every agent is killed; otherwise
            // the winner is left for its scale-up to finish.
            foreach (var hider in hiders)
            {
                if (hider != winningAgent) hider.KillAgent();
            }
            if (seekers[0] != winningAgent)
            {
                var kaiVision = seekers[0].GetComponentInChildren<LineOfSightCone>();
                if (kaiVision)
                {
                    kaiVision.gameObject.SetActive(false); //Turn off because no need at that point
                }
                seekers[0].KillAgent();
            }
            base.OnPhaseRoomEnd();
        }

        private IEnumerator<float> _PauseSeekerOnStart() {
            PauseSeeker();
            yield return Timing.WaitForSeconds(seekerPauseOnStartTimeInSeconds);
            UnpauseSeeker();
        }

        private void PauseSeeker() {
            foreach (var seeker in seekers) {
                seeker.Rig.transform.MMFindDeepChildBreadthFirst("Eyes").GetComponent<Animator>().SetTrigger("CloseEyesTrigger");
                seeker.Rig.transform.GetComponentInChildren<GALVOTIAAgentBodyEyeController>().enabled = false;
                // Snaps the field back up at once; calling it for each seeker only repeats the
                // same move.
                FadeForcefield(false, 0.25f);

                seeker.Helper.FreezeRigidbody();
            }
        }

        private void UnpauseSeeker() {
            foreach (var seeker in seekers) {
                var kaiVision = seeker.GetComponentInChildren<LineOfSightCone>(true);
                if (kaiVision)
                {
                    kaiVision.gameObject.SetActive(true);
                }

                seeker.Rig.transform.GetComponentInChildren<GALVOTIAAgentBodyEyeController>().enabled = true;
                seeker.Rig.transform.MMFindDeepChildBreadthFirst("Eyes").GetComponent<Animator>().SetTrigger("OpenEyesTrigger");

                // Lowers the field over one second. The target is 1.5 below its current spot, so
                // this depends on PauseSeeker having reset it to the rest position first.
                FadeForcefield(true, 1f);
                seeker.Helper.UnfreezeRigidbody();
            }
        }

        private void FadeForcefield(bool visible, float time)
        {
            // Only the visible branch uses this target; hiding ignores the time and jumps straight
            // back to originalForceFieldPos.
            Vector3 targetPosition = forceFieldVFX.transform.position + new Vector3(0, -1.5f, 0);
            
            if (visible)
            {
                forceFieldVFX.transform.DOMove(targetPosition, time).SetEase(Ease.OutExpo);
            }
            else
            {
                forceFieldVFX.transform.DOMove(originalForceFieldPos, 0f);
            }
        }

        private List<string> DetermineWinner()
        {
            // Example: Albert dead and Bailey and Calvin alive gives [Bailey, Calvin]; all three
            // dead gives only the first seeker's name, so the list never mixes hiders and seeker.
            List<string> winner = new List<string>();
            foreach (GALVOTIAAgentController agent in hiders)
            {
                if (!agent.isDead)
                {
                    winner.Add(agent.AgentName);
                }
            }

            if (winner.Count == 0)
            {
                winner.Add(seekers[0].AgentName);
            }

            return winner;
        }

        public override bool CheckIfAttemptOver() {
            // Ends the attempt early only when time remains, nothing is decided yet and every
            // hider is dead. It returns true to end the attempt; after a game over it returns
            // false, leaving the game-over sequence running.
            if (timerTimeRemaining > 0 && !winners.Any())
            {
                if (hiders.All(h => h.isDead))
                {
                    winners = DetermineWinner();
                    HandleEndOfAttempt();
                    if (!gameOver) return true;
                }
            }

            return false;
        }
    }

}
