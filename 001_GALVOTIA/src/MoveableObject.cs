/*
 * Holds an integer ID and two spawn transforms; it has no behavior.
 */
using UnityEngine;

public class MoveableObject : MonoBehaviour
{
    public int ID;
    public Transform spawn1;
    public Transform spawn2;
}
