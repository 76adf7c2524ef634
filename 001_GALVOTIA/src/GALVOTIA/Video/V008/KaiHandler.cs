/*
 * Adds Kai's view of its opponent and of nearby balls to the observation. Initialize fetches the
 * agent's DodgeballHandler and the first Albert in the room. HandleObservation caches Albert's
 * direction, grounded state, holding state and distance. AddObservation writes those six values,
 * then ball blocks from the DodgeballHandler's nearest-ball list according to its room setting.
 */
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V008
{
    public class KaiHandler : AgentHandler
    {
        public Vector3 AlbertDirection { get; private set; }
        public bool AlbertCanJump { get; private set; }
        public bool AlbertIsHoldingBall { get; private set; }
        public float AlbertDistance { get; private set; }

        private GALVOTIAAgentController albert;

        private DodgeballHandler dodgeballHandler;

        public override int GetPriority()
        {
            return 1;
        }

        public override void Initialize(GALVOTIAAgentController a)
        {
            base.Initialize(a);
            dodgeballHandler = a.GetHandlerOfType<DodgeballHandler>();
            FindAlbert();
        }

        public void FindAlbert()
        {
            var albertList = Agent.roomController.Helper.GetAgentsByName("Albert", true);
            // Takes the first Albert returned; any other Alberts are ignored.
            albert = albertList[0];
        }

        public override void HandleObservation(ObsData obsData)
        {
            if (albert == null)
            {
                return;
            }

            AlbertDirection = Agent.transform.InverseTransformPoint(albert.transform.position).normalized;

            AlbertCanJump = albert.isGrounded;
            AlbertIsHoldingBall = albert.isHolding;

            if (albert.isDead)
            {
                // A dead Albert reads 9999, far beyond the cap of 8 used while alive; the
                // direction and state above are still updated.
                AlbertDistance = 9999f;
                return;
            }

            // A living Albert 10 units away reads 8.
            AlbertDistance = Mathf.Clamp(Vector3.Distance(Agent.transform.position, albert.transform.position), -8f,
                8f);
        }

        public override void AddObservation(VectorSensor sensor)
        {
            if (albert == null)
            {
                // The placeholder keeps the same six values when no Albert was found.
                sensor.AddObservation(Vector3.zero);
                sensor.AddObservation(0);
                sensor.AddObservation(true);
                sensor.AddObservation(false);
            }
            else
            {
                sensor.AddObservation(AlbertDirection);
                sensor.AddObservation(AlbertDistance);
                sensor.AddObservation(AlbertCanJump);
                sensor.AddObservation(AlbertIsHoldingBall);
            }

            if (dodgeballHandler.room == DodgeballHandler.Room.ROOM_4)
            {
                // ROOM_4 writes the three nearest balls (33 values) and needs three entries in
                // ClosestDodgeballs.
                dodgeballHandler.ClosestDodgeballs[0].AddObservation(sensor);
                dodgeballHandler.ClosestDodgeballs[1].AddObservation(sensor);
                dodgeballHandler.ClosestDodgeballs[2].AddObservation(sensor);
            }
            else if (dodgeballHandler.room != DodgeballHandler.Room.ROOM_1)
            {
                // Rooms other than ROOM_1 and ROOM_4 write only the nearest ball; in ROOM_1 the
                // ball blocks come from DodgeballHandler itself.
                dodgeballHandler.ClosestDodgeballs[0].AddObservation(sensor);
            }
        }
    }
}
