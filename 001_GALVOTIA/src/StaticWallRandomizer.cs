/*
 * Places a set of movable walls at random on every attempt start. On RoomStart, CreateWalls
 * gathers the child FreezableObject walls, inactive ones included, and instantiates the prefab
 * under this object until at least amountToEnable walls exist. On AttemptStart, Randomize gives
 * each gathered wall a random local X and Z within the configured ranges, a fixed local Y of -0.24
 * and a random turn about the up axis.
 */
using System.Collections.Generic;
using GALVOTIA.Video.V010;
using UnityEngine;

public class StaticWallRandomizer : MonoBehaviour
{
    [SerializeField]
    private int amountToEnable = 4;

    [SerializeField]
    private float xLow = -5, xHigh = 5, zLow = -2, zHigh = 7;

    [SerializeField]
    private GameObject moveableObjectPrefab;
    private List<GameObject> moveableObjects = new List<GameObject>();

    private void RandomizeWall(GameObject wall)
    {
        var pos = new Vector3(Random.Range(xLow, xHigh), -0.24f, Random.Range(zLow, zHigh));
        var rot = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);
        wall.transform.SetLocalPositionAndRotation(pos, rot);
    }

    private void Awake()
    {
        PhasePublisher.Subscribe(Phases.AttemptStart, () =>
        {
            this.Randomize();
        });
        PhasePublisher.Subscribe(Phases.RoomStart, () =>
        {
            this.CreateWalls();
        });
    }

    private void CreateWalls()
    {
        foreach (var obj in this.transform.GetComponentsInChildren<FreezableObject>(true))
        {
            this.moveableObjects.Add(obj.gameObject);
        }

        //if level design did not provide enough wall objects: add some more
        var diff = this.amountToEnable - this.moveableObjects.Count;
        // When the children already reach amountToEnable the difference is zero or negative and
        // nothing is added; extra walls are kept, e.g. 6 children with an amount of 4 keep all 6.
        for (int i = 0; i < diff; i++)
        {
            var go = GameObject.Instantiate(this.moveableObjectPrefab);
            // SetParent keeps the world position; RandomizeWall sets the local position on each
            // attempt start.
            go.transform.SetParent(this.transform);
            this.moveableObjects.Add(go);
        }
    }

    private void Randomize()
    {
        foreach (var obj in this.moveableObjects)
        {
            this.RandomizeWall(obj);
        }
    }
}
