/*
 * Builds a serialized string ID for a limb from its parent's name, its own name, both side values
 * and its type, so same-named limbs under differently named parents get different IDs.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid
{
[System.Serializable]
public class LimbID
{
    [field: SerializeField]
    public string ID { get; private set; }
    public LimbID(HumanoidLimb limb)
    {
        var limbSide = limb.LimbSide;
        var zLimbSide = limb.zLimbSide;
        var limbType = limb.LimbType;

        string limbName = limb.gameObject.name;
        // A limb with no parent gets "root" as the first part of the ID.
        string parentName = limb.transform.parent ? limb.transform.parent.name : "root";

        ID = $"{parentName}/{limbName}_{zLimbSide}{limbSide}_{limbType}";
    }
}
}
