/*
 * Keeps a queue of inactive windPlanePrefab copies, filled with poolSize objects in Start.
 * GetPooledObject activates and hands out a queued copy, or instantiates a new active one when the
 * queue is empty; ReturnObjectToPool deactivates and queues any object, so extra copies join the
 * pool once returned.
 */
using System.Collections.Generic;
using UnityEngine;

public class WindPoolingSystem : MonoBehaviour
{
    public GameObject windPlanePrefab;
    public int poolSize = 10;

    private Queue<GameObject> poolQueue;

    private void Start()
    {
        poolQueue = new Queue<GameObject>();

        for (int i = 0; i < poolSize; i++)
        {
            GameObject obj = Instantiate(windPlanePrefab);
            obj.SetActive(false);
            poolQueue.Enqueue(obj);
        }
    }

    public GameObject GetPooledObject()
    {
        if (poolQueue.Count > 0)
        {
            GameObject obj = poolQueue.Dequeue();
            obj.SetActive(true);
            return obj;
        }
        else
        {
            return Instantiate(windPlanePrefab);
        }
    }

    public void ReturnObjectToPool(GameObject obj)
    {
        obj.SetActive(false);
        poolQueue.Enqueue(obj);
    }
}
