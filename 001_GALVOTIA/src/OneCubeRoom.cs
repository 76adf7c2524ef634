/*
 * Room controller that adds only a list of transforms to RoomController.
 */
using System.Collections.Generic;
using UnityEngine;

public class OneCubeRoom : RoomController
{
    private List<Transform> roomObjects;
}
