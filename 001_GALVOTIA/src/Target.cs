/*
 * Serializable record pairing a transform and pressure plate with a hit flag.
 */
using System;
using UnityEngine;

[Serializable]
public class Target
{
    public Transform transform;
    public PressurePlateExample pressurePlateExample;
    public bool isHit;
}
