using System.Linq;
using GALVOTIA.Scene;
using GALVOTIA.Video.V016;
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    /// <summary>Issue 12: the V016 bombs passed between humanoids.</summary>
    public class BombTests : SceneTest
    {
        /// <summary>
        /// A room under a RoomManager with humanoids Albert and Kai (three units along x), each with a bomb
        /// handler, and a bomb manager holding one bomb nearer Albert.
        /// </summary>
        private static Bomb Room(bool recording, out GALVOTIAAgentController albert, out GALVOTIAAgentController kai)
        {
            var manager = FightPlatesBuild.Managers(recording);
            manager.gameObject.SetActive(false);
            var sounds = new GameObject("Sounds").AddComponent<SoundProfile>(); // limbs sound as they hit while recording
            foreach (var field in typeof(SoundProfile).GetFields().Where(f => f.FieldType == typeof(AudioSource)))
                field.SetValue(sounds, sounds.gameObject.AddComponent<AudioSource>());
            var roomGo = new GameObject("Room");
            roomGo.transform.SetParent(manager.transform, false);
            roomGo.AddComponent<V013RoomController>();
            albert = Agent("Albert", roomGo.transform, Vector3.zero);
            kai = Agent("Kai", roomGo.transform, new Vector3(3, 0, 0));
            var bombs = CubeBuild.Child("Bombs", roomGo.transform, Vector3.zero);
            bombs.AddComponent<BombManager>();
            var bomb = CubeBuild.Child("Bomb", bombs.transform, new Vector3(0.5f, 0, 0)).AddComponent<Bomb>();
            manager.gameObject.SetActive(true);
            return bomb;
        }

        private static GALVOTIAAgentController Agent(string name, Transform room, Vector3 at)
        {
            var agent = FightPlatesBuild.Humanoid(name, room, at, out _);
            CubeBuild.Child("BombHandler", agent.transform, Vector3.zero).AddComponent<BombAgentHandler>();
            agent.gameObject.SetActive(true);
            return agent;
        }

        [Fact]
        public void TheBombCannotBePassedBackAtOnce()
        {
            var bomb = Room(false, out var albert, out var kai);
            EngineLoop.Run(6f); // Albert has held the bomb for a while
            kai.Rig.transform.position = albert.Rig.transform.position; // Kai walks into Albert and takes it
            EngineLoop.Run(0.4f);
            Assert.Same(kai, bomb.AgentCurrentlyAttachedTo.agent);

            kai.Rig.transform.position += Vector3.right; // steps back and bumps into Albert again
            EngineLoop.Step(1);
            kai.Rig.transform.position -= Vector3.right;
            EngineLoop.Step(1);
            Assert.Same(kai, bomb.AgentCurrentlyAttachedTo?.agent);
        }

        [Fact]
        public void TheHolderTouchingADeadBodyKeepsTheBomb()
        {
            var bomb = Room(true, out var albert, out var kai);
            EngineLoop.Run(6f);
            kai.KillAgent(); // his body stays where he fell
            EngineLoop.Run(0.5f);
            albert.Rig.transform.position = kai.Rig.transform.position;
            EngineLoop.Run(0.5f);
            Assert.Same(albert, bomb.AgentCurrentlyAttachedTo?.agent);
        }
    }
}
