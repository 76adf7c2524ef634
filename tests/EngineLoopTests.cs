/*
 * Checks that SimpleRotate, set to 90 degrees per second about Y, has turned its object 90 degrees
 * after 50 fixed steps, which the test counts as one second.
 */
using UnityEngine;
using Xunit;

namespace GALVOTIA.Tests
{
    public class EngineLoopTests : SceneTest
    {
        [Fact]
        public void SimpleRotateTurnsItsObjectEachFixedStep()
        {
            var go = new GameObject("Fan");
            var rotate = go.AddComponent<SimpleRotate>();
            rotate.speed = 90f;
            rotate.axis = SimpleRotate.Axis.Y;

            EngineLoop.Step(50); // one second

            Assert.Equal(90f, go.transform.eulerAngles.y, 2);
        }
    }
}
