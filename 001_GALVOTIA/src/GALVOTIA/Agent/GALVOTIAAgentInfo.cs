/*
 * Asset holding an agent's display name, rig type, rig prefab, colour and body material.
 */
using System;
using GALVOTIA.Agent.Abilities;
using UnityEngine;

namespace GALVOTIA.Agent
{
	[CreateAssetMenu(menuName = "GALVOTIA/Data/Agent Info")]
	public class GALVOTIAAgentInfo : ScriptableObject
	{
		/// <summary>
		/// Hides Object.name; the error flag makes any use through this type fail to compile,
		/// pointing callers to AgentName.
		/// </summary>
		[Obsolete("You are calling Agent.name, use AgentName instead. Did you mean to call GameObject.name?", true)]
		[HideInInspector]
		public string name;


		public string AgentName;
        public RigType RigType;
        public GameObject RigPrefab;
        public Color32 AgentColor;
        public Material BodyMaterial;
        
    }
}
