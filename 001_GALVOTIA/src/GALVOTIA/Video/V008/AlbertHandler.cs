/*
 * Builds part of an ML-Agents observation vector from the agents named Kai and from dodgeballs.
 * FindKais wraps each Kai in the room in a KaiData. Each HandleObservation call refreshes those
 * entries from the observing agent's transform and keeps the three nearest. AddObservation then
 * writes the Kai values followed by the closest dodgeballs held by the agent's DodgeballHandler,
 * padding a group to three entries when it has more than one. That handler's room decides which
 * groups appear: ROOM_3 skips the KaiData values and ROOM_1 skips the dodgeball values.
 */
using System.Linq;
using GALVOTIA.Video.V008;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class AlbertHandler : AgentHandler
    {
        /// <summary>
        /// One entry per Kai, in the order the room helper returned them; a zero-length array, not
        /// null, when no Kai exists.
        /// </summary>
        public KaiData[] AllKaiData;
        /// <summary>
        /// Up to three entries of AllKaiData, nearest first; only HandleObservation sets it, so
        /// AddObservation writes whatever the last observation step left.
        /// </summary>
        public KaiData[] ClosestKaiData;
        private DodgeballHandler dodgeballHandler;

        public override int GetPriority() => 1;


        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            // Looked up here because AddObservation reads this handler's room and dodgeball arrays
            // on every call.
            dodgeballHandler = a.GetHandlerOfType<DodgeballHandler>();
            FindKais();        
        }

        public void FindKais()
        {
            var kais = Agent.roomController.Helper.GetAgentsByName("Kai");
            var count = kais.Count;
            AllKaiData = new KaiData[count];
            var i = 0;
            foreach (var kai in kais)
            {
                AllKaiData[i] = new KaiData();
                AllKaiData[i].InitializeKaiData(kai);
                i++;
            }
        }

        public override void HandleObservation(ObsData obsData)
        {
            // Nothing to refresh until FindKais has run; AddObservation runs it on demand.
            if (AllKaiData == null) return;
            
            foreach (var kaiData in AllKaiData)
            {
                kaiData.UpdateKaiData(Agent);
            }

            // OrderBy is stable, so equal distances keep AllKaiData order, and dead Kais with 9999
            // sort last. Example: distances 3, 9999, 5, 8 keep the entries at 3, 5 and 8.
            ClosestKaiData= AllKaiData
                .OrderBy(obj => obj.KaiDistance)
                .Take(3)
                .ToArray();
        }

        public override void AddObservation(VectorSensor sensor)
        {
            // A null array means FindKais has not run yet, so it runs before any values are
            // written.
            if (AllKaiData == null)
                FindKais();

            if (AllKaiData == null)
            {
                // Six values (a zero direction, a zero distance and two flags), the same count one
                // KaiData writes.
                sensor.AddObservation(Vector3.zero);
                sensor.AddObservation(0);
                sensor.AddObservation(true);
                sensor.AddObservation(false);
            }
            else 
            {
                if (dodgeballHandler.room != DodgeballHandler.Room.ROOM_3)
                {
                    // A single Kai gives its values; otherwise the closest Kais, at most three,
                    // each give theirs, and fewer than three are padded with empty Kais to keep a
                    // fixed length.
                    if (AllKaiData.Length == 1)
                    {
                        ClosestKaiData[0].AddObservation(sensor);
                    }
                    else
                    {
                        foreach (var kaiData in ClosestKaiData)
                            kaiData.AddObservation(sensor);
                        for (int i = ClosestKaiData.Length; i < 3; i++)
                            new KaiData().AddObservation(sensor);
                    }
                }
            }
            if (dodgeballHandler.room != DodgeballHandler.Room.ROOM_1) 
            { 
                // A single dodgeball writes only its own values with no padding. Otherwise the
                // closest ones are written, then empty entries up to three. Example: two closest
                // give one empty entry; with more than three, the count goes negative and the
                // padding loop does not run.
                if (dodgeballHandler.AllDodgeballData.Length == 1)
                {
                    dodgeballHandler.AllDodgeballData[0].AddObservation(sensor);
                }
                else
                {
                    int placeholders = 3 - dodgeballHandler.ClosestDodgeballs.Length;

                       
                    foreach (var data in dodgeballHandler.ClosestDodgeballs)
                    {
                        data.AddObservation(sensor);
                    }

                    for (int i = 0; i < placeholders; i++)
                    {
                        DodgeballHandler.DodgeballData.AddEmptyObservation(sensor);
                    }
                }
            }
        }


        public class KaiData
        {
            public Vector3 KaiDirection { get; private set; }
            private GALVOTIAAgentController kai;
            public bool KaiCanJump { get; private set; }
            public bool KaiIsHoldingBall { get; private set; }
            public float KaiDistance { get; private set; }
            

            public void InitializeKaiData(GALVOTIAAgentController kaiToInitialize)
            {
                this.kai = kaiToInitialize;
            }

            public void UpdateKaiData(GALVOTIAAgentController albert)
            {
                // Unit vector toward the Kai in the observing agent's local space; a Kai two units
                // straight ahead gives (0, 0, 1).
                KaiDirection = albert.transform.InverseTransformPoint(kai.transform.position).normalized;
                KaiCanJump = kai.isGrounded;
                KaiIsHoldingBall = kai.isHolding;
                if (kai.isDead)
                {
                    // Not clamped, so a dead Kai sorts last and also reports a value far outside
                    // the live range.
                    KaiDistance = 9999;
                }
                else
                {
                    // A Kai 12 units away yields 8; a distance is never negative, so only the
                    // upper bound ever applies.
                    KaiDistance = Mathf.Clamp(Vector3.Distance(albert.transform.position, kai.transform.position), -8, 8);
                }
            }

            /// <summary>
            /// Writes six values: three for the direction, then the distance and the two flags.
            /// </summary>
            public void AddObservation(VectorSensor sensor)
            {
                sensor.AddObservation(KaiDirection);
                sensor.AddObservation(KaiDistance);
                sensor.AddObservation(KaiCanJump);
                sensor.AddObservation(KaiIsHoldingBall);
            }
        }
    }
}
