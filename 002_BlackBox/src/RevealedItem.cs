/*
 * Serializable data types: each RevealedItem names a GameObject, Component and path under a
 * RevealType, and RevealedItemsList groups items with visibility and grouping flags.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Serialization = UnityEngine.Serialization;

namespace BlackBox
{
	[Serializable]
	public enum RevealType
	{
		ComponentProperty,
		GameObjectProperty,
		Method,
		EntireComponent,
		ObjectReference,
	}

	[Serializable]
	public struct RevealedItem
	{
		public string revealedAs;
		public GameObject gameObject;
		public Component component;
		/// <summary>
		/// Lets data saved under the old field name propertyPath still load into path.
		/// </summary>
		[Serialization.FormerlySerializedAs("propertyPath")]
		public string path;
		public RevealType revealType;
	}

	[Serializable]
	public struct RevealedItemsList
	{
		public string listName;
		public bool isVisible;
		public bool groupByGameObjects;
		public RevealedItem[] revealedItems;
	}
}
