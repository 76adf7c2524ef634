/*
 * Odin global configuration asset stored under Resources, exposing a single static separator
 * colour.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

[System.Serializable]
[GlobalConfig("Assets/Resources/GALVOTIA Config")]
public class GigaMenuConfig : GlobalConfig<GigaMenuConfig>
{
    public static Color32 SeparatorColor = new Color32(200, 132, 20, 255);
}
