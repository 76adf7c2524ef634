/*
 * A Unity component allowed once per GameObject and run in edit mode too, holding static settings
 * that all start false.
 */
using UnityEngine;

namespace BlackBox
{
	[DisallowMultipleComponent]
	[ExecuteAlways]
	[HelpURL("https://docs.example/v/black-box")]
	public class BlackBox : MonoBehaviour
	{
		/// <summary>
		/// Static fields are shared by every instance and are not serialized by Unity.
		/// </summary>
		public static bool LockingDisabled = false;
		public static bool ApplyDisabledByDefault = false;
		public static bool HideTransformByDefault = false;
		public static bool UnlockWhenNestedByDefault = false;
		public static bool UnlockIfVariantRootByDefault = false;
	}
}
