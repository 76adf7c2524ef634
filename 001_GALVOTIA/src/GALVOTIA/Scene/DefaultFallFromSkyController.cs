/*
 * Adds no members, so it behaves exactly as FallFromSkyController does.
 */
using UnityEngine;

namespace GALVOTIA.Scene
{
    public class DefaultFallFromSkyController : FallFromSkyController
    {
        
    }
}
