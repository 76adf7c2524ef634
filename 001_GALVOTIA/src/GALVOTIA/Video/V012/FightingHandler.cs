/*
 * Builds the per-step observations for a humanoid fighting agent. It finds named limbs in the rig,
 * keeps an orientation cube at the hips facing a target, and turns limb poses, velocities, joint
 * targets, foot-corner contacts, muscle strength ratios and foot friction into a fixed sequence of
 * sensor values. Initialize must run first, because it fills the limb fields, the LimbData array,
 * the Muscles list, the foot friction materials and the two trackers that every later call reads.
 * Each physics step, HandleFixedUpdate refreshes muscle ratios and friction from joint strengths,
 * moves the cube, recomputes the cached observation data, then advances custom data and the
 * training-stage target offset. AddObservation writes those cached values in a set order, and
 * OnReset re-seeds the change trackers, reports and clears reward and custom data, and rerolls the
 * offset.
 */
using GALVOTIA.Agent.Humanoid;
using GALVOTIA.Scene;
using GALVOTIA.Video;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.MLAgents.Sensors;
using UnityEngine;

namespace GALVOTIA.Video.V012
{
    /// <summary>
    /// Holds both the per-agent wiring (limb references, trackers, friction materials) and the
    /// cached observation values. Those values are only current after HandleFixedUpdate, so
    /// AddObservation and the string dumps show the state from the last physics step, not from the
    /// moment they are called.
    /// </summary>
    public class FightingHandler : AgentHandler, IResettable
	{

		[Header("Static Variables")]
		public static float ObservationClampDistance = 15f;

		#region Change In Value Class

		/// <summary>
		/// The four change trackers feed the delta observations: OnReset seeds each one with the
		/// current value, and UpdateObservationData pushes one new sample into each per physics
		/// step.
		/// </summary>
		[HideInInspector]
		public ChangeInValue ChangeInCubeDistanceToTheTarget = new ChangeInValue();
		[HideInInspector]
		public ChangeInValue ChangeInLeftFootDistanceToTheTarget = new ChangeInValue();
		[HideInInspector]
		public ChangeInValue ChangeInRightFootDistanceToTheTarget = new ChangeInValue();
		[HideInInspector]
		public ChangeInValue ChangeInDistanceBetweenTheFeet = new ChangeInValue();

		/// <summary>
		/// Keeps the previous and current sample of one scalar and their difference, so a caller
		/// can see how far a value moved in the last step. Example: after Reset(2.0) the change is
		/// 0, and Update(1.7) leaves last 2.0, current 1.7 and change -0.3, which is negative
		/// because the value shrank.
		/// </summary>
		public class ChangeInValue
		{
			public float lastValue;
			public float currentValue;
			public float changeInValue;

			public void Reset(float value)
			{
				// Setting both samples to the same value makes the first change exactly zero, so a
				// new episode does not report a jump from where the previous episode ended.
				lastValue = currentValue = value;
				changeInValue = currentValue - lastValue;
			}
			public void Update(float value)
			{
				// The old current value must be copied before it is overwritten; if these two
				// assignments were swapped, both samples would hold the new value and the change
				// would always be zero.
				lastValue = currentValue;
				currentValue = value;
				changeInValue = currentValue - lastValue;
			}

		}

		#endregion

		#region Variables

			// ------------------------------------------------------
			// -------------------- References ---------------------
			// ------------------------------------------------------

			#region References

				[Header("References")]
				[HideInInspector]
				public FightingRoomController roomController;

				[Header("Agent References")]
				[HideInInspector]
				public AgentRigHumanoid rig;
				[HideInInspector]
				public HumanoidLimb[] limbs;
				/// <summary>
				/// Set to centerOrientationCube in Initialize. Every value described as cube space
				/// is expressed relative to this transform, and UpdateCenterOrientationCube keeps
				/// it at the hips, level, and yawed toward the target.
				/// </summary>
				[HideInInspector]
				public Transform orientationCube;
				[SerializeField]
				public Transform centerOrientationCube;

				/// <summary>
				/// These fields are overwritten in Initialize by name lookups in the rig, so
				/// anything assigned here in the Inspector does not survive initialization.
				/// </summary>
				[Header("Agent Limb References")]
				public HumanoidLimb Head;
				public HumanoidLimb Chest;
				public HumanoidLimb Waist;
				public HumanoidLimb Hips;
				public HumanoidLimb Left_UpperArm;
				public HumanoidLimb Right_UpperArm;
				public HumanoidLimb Left_LowerArm;
				public HumanoidLimb Right_LowerArm;
				public HumanoidLimb Left_Hand;
				public HumanoidLimb Right_Hand;
				public HumanoidLimb Left_UpperLeg;
				public HumanoidLimb Right_UpperLeg;
				public HumanoidLimb Left_LowerLeg;
				public HumanoidLimb Right_LowerLeg;
				public HumanoidLimb Left_Foot;
				public HumanoidLimb Right_Foot;


				/// <summary>
				/// Cached by UpdateObservationData once per physics step and read by
				/// AddObservation. The target distances are horizontal (XZ) only, while the gap
				/// between the feet is a full 3D distance.
				/// </summary>
				[Header("Agent Observations")]
				[HideInInspector]
				public Vector3 AverageLimbVelocityInCubeWorldSpace;
				[HideInInspector]
				public float CubeDistanceToTheTarget;
				[HideInInspector]
				public float LeftFootDistanceToTheTarget;
				[HideInInspector]
				public float RightFootDistanceToTheTarget;
				[HideInInspector]
				public float DistanceBetweenTheFeet;


				/// <summary>
				/// Anchor points for the diagonal rotational muscles. Each left chest or waist
				/// point is paired with the right-side point one segment lower, and each right
				/// point with the left point below it.
				/// </summary>
				[Header("Upper Body Left & Right Transforms")]
				[SerializeField]
				public Transform Left_Chest_Transform;
				[SerializeField]
				public Transform Right_Chest_Transform;
				[SerializeField]
				public Transform Left_Waist_Transform;
				[SerializeField]
				public Transform Right_Waist_Transform;
				[SerializeField]
				public Transform Left_Hips_Transform;
				[SerializeField]
				public Transform Right_Hips_Transform;


				/// <summary>
				/// Corner points under each foot. Each one casts a short ray along its own down
				/// axis to detect ground contact for the observations and for IsStandingUpright.
				/// </summary>
				[Header("Left Foot Corner Transforms")]
				[SerializeField]
				public Transform Left_Foot__Front_Left_Corner;
				[SerializeField]
				public Transform Left_Foot__Front_Right_Corner;
				[SerializeField]
				public Transform Left_Foot__Back_Left_Corner;
				[SerializeField]
				public Transform Left_Foot__Back_Right_Corner;


				[Header("Right Foot Corner Transforms")]
				[SerializeField]
				public Transform Right_Foot__Front_Left_Corner;
				[SerializeField]
				public Transform Right_Foot__Front_Right_Corner;
				[SerializeField]
				public Transform Right_Foot__Back_Left_Corner;
				[SerializeField]
				public Transform Right_Foot__Back_Right_Corner;

			#endregion

			
			// ------------------------------------------------------
			// -------------------- Limb Data ---------------------
			// ------------------------------------------------------

			#region Limb Data

			public class LimbData
			{
				/// <summary>
				/// Per-limb cache held in AllLimbData. InitializeData binds it to one limb,
				/// UpdateData refills every field once per physics step, and AddObservation writes
				/// a subset whose length depends on whether the limb is the hips, a hand, another
				/// arm part or another limb.
				/// </summary>
				[Header("References For Calculating Limb Observations")]
				public FightingHandler agentHandler;
				public FightingRoomController roomController;
				public HumanoidLimb limb;

				[Header("Limb Observations")]
				public bool LimbTouchingGround;
				public float LimbDistanceFromGround;
				/// <summary>
				/// Height change of the limb's rigidbody since the previous step. It is seeded at
				/// initialization so that the first step reports only real movement.
				/// </summary>
				public ChangeInValue ChangeInLimbDistanceFromGround = new ChangeInValue();

				/// <summary>
				/// Velocities and hip offsets are rotated into the cube's frame with
				/// InverseTransformDirection. They therefore ignore the body's world heading but
				/// keep world units, since direction transforms are unaffected by the cube's scale.
				/// </summary>
				public Vector3 VelocityInCubeWorldSpace;
				public Vector3 MovementDirectionInCubeWorldSpace;
				public float MovementSpeedInCubeWorldSpace;

				public Vector3 AngularVelocityInCubeWorldSpace;
				public Vector3 PositionToHipInCubeWorldSpace;
				public Vector3 DirectionToHipInCubeWorldSpace;
				public float DistanceToHipInCubeWorldSpace;

				/// <summary>
				/// Dot products of unit axes: 1 means aligned, 0 perpendicular, -1 opposite.
				/// </summary>
				public float LimbUpAlignmentWithHipUp;
				public Quaternion LimbUpHipUpRotationDelta;
				public float LimbUpAlignmentWithCubeUp;
				public Quaternion LimbUpCubeUpRotationDelta;
				/// <summary>
				/// The angle of LimbUpCubeUpRotationDelta divided by 180. FromToRotation yields 0
				/// to 180 degrees, so this runs from 0 to 1; for example, a 90 degree tilt gives
				/// 0.5.
				/// </summary>
				public float LimbUpCubeUpRotationDeltaAngle;
				public Vector3 LimbUpCubeUpRotationDeltaAxis;

				public float LimbForwardAlignmentWithCubeForward;
				public Quaternion LimbForwardCubeForwardRotationDelta;

				/// <summary>
				/// Filled only for limbs other than the hips and both hands; for those three limbs
				/// these fields keep their default values.
				/// </summary>
				public Quaternion RotationLocalToParentLimb;
				public Quaternion TargetRotation;
				public float CurrentStrength;

				/// <summary>
				/// Copied from the limb's fatigue component when it has one; otherwise it keeps
				/// whatever it last held.
				/// </summary>
				public float MuscleFatigueReward;

				/// <summary>
				/// Finds the handler through the controller instead of receiving it directly. The
				/// controller must therefore have a FightingHandler among its children, and that
				/// handler's roomController must already be set. The method also seeds the
				/// ground-distance tracker with the limb's starting height.
				/// </summary>
				public void InitializeData(GALVOTIAAgentController a, HumanoidLimb limb)
				{
					agentHandler = a.GetComponentInChildren<FightingHandler>();
					roomController = agentHandler.roomController;
					this.limb = limb;
					ChangeInLimbDistanceFromGround.Reset(limb.Rigidbody.position.y - roomController.currentArenaFloor.transform.position.y);
				}

				/// <summary>
				/// Must run after UpdateCenterOrientationCube in the same step, because every
				/// cube-space value reads the cube's current rotation and the hip offsets read the
				/// hips' current position.
				/// </summary>
				public void UpdateData(GALVOTIAAgentController a)
				{
					LimbTouchingGround = limb.IsGrounded;
					// Height above the current arena floor's transform origin, measured at the
					// rigidbody position rather than at the lowest point of the collider.
					LimbDistanceFromGround = limb.Rigidbody.position.y - roomController.currentArenaFloor.transform.position.y;
					ChangeInLimbDistanceFromGround.Update(LimbDistanceFromGround);

					VelocityInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.linearVelocity);
					// normalized gives zero for a limb at rest, so direction and speed are kept as
					// separate observations, with the magnitude carried by speed.
					MovementDirectionInCubeWorldSpace = VelocityInCubeWorldSpace.normalized;
					MovementSpeedInCubeWorldSpace = VelocityInCubeWorldSpace.magnitude;

					AngularVelocityInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.angularVelocity);
					// Offset from the hips to this limb along the cube's axes. For the hips itself
					// this is zero, which is why AddObservation skips the hip terms for that limb.
					PositionToHipInCubeWorldSpace = agentHandler.orientationCube.InverseTransformDirection(limb.Rigidbody.position - agentHandler.Hips.Rigidbody.position);
					DirectionToHipInCubeWorldSpace = PositionToHipInCubeWorldSpace.normalized;
					DistanceToHipInCubeWorldSpace = PositionToHipInCubeWorldSpace.magnitude;

					LimbUpAlignmentWithHipUp = Vector3.Dot(limb.transform.up, agentHandler.Hips.transform.up);
					LimbUpHipUpRotationDelta = Quaternion.FromToRotation(limb.transform.up, agentHandler.Hips.transform.up);
					LimbUpAlignmentWithCubeUp = Vector3.Dot(limb.transform.up, agentHandler.orientationCube.up);
					LimbUpCubeUpRotationDelta = Quaternion.FromToRotation(limb.transform.up, agentHandler.orientationCube.up);
					// ToAngleAxis reports the angle in degrees, and the division below relies on
					// that.
					LimbUpCubeUpRotationDelta.ToAngleAxis(out float limbUpCubeUpRotationDeltaAngle, out Vector3 limbUpCubeUpRotationDeltaAxis);
					LimbUpCubeUpRotationDeltaAngle = limbUpCubeUpRotationDeltaAngle / 180;
					LimbUpCubeUpRotationDeltaAxis = limbUpCubeUpRotationDeltaAxis;

					// Arm limbs get no forward-alignment values. IsNotArm also returns false for
					// null, so a missing limb is treated like an arm here.
					if (agentHandler.IsNotArm(limb))
					{
						LimbForwardAlignmentWithCubeForward = Vector3.Dot(limb.transform.forward, agentHandler.orientationCube.forward);
						LimbForwardCubeForwardRotationDelta = Quaternion.FromToRotation(limb.transform.forward, agentHandler.orientationCube.forward);
					}

					// The same name test appears in AddObservation and GetObservationsAsString;
					// the three must agree so that the fields filled here are the ones observed
					// and printed.
					if (limb.name != agentHandler.Hips.name && limb.name != "Hand_L" && limb.name != "Hand_R")
					{
						// Rotation relative to the body the joint connects to, computed as
						// inverse(parent) times child. It requires the limb to have a Joint with a
						// connectedBody.
						RotationLocalToParentLimb = Quaternion.Inverse(limb.Joint.connectedBody.rotation) * limb.Rigidbody.rotation;
						TargetRotation = limb.Joint.targetRotation;
						// Remaps joint strength with (s + 1) / 2; for example, a strength of 0.5
						// becomes 0.75 and -1 becomes 0.
						CurrentStrength = (limb.Strength + 1) / 2;

						// Limbs without a fatigue component leave MuscleFatigueReward unchanged
						// from its last value.
						if (limb.HasLimbFatigue(out LimbFatigue limbFatigue))
						{
							MuscleFatigueReward = limbFatigue.Fatigue;
						}
					}
				}

				/// <summary>
				/// The sensor vector is positional, so the number and order of values here must
				/// stay stable. A bool adds 1 value, a Vector3 adds 3 and a Quaternion adds 4. That
				/// gives 18 for a hand, 19 for the hips, 27 for an upper or lower arm and 32 for
				/// every other limb, plus 1 when dampening is in use.
				/// </summary>
				public void AddObservation(VectorSensor sensor)
				{
					sensor.AddObservation(LimbTouchingGround);
					sensor.AddObservation(LimbDistanceFromGround);
					sensor.AddObservation(ChangeInLimbDistanceFromGround.changeInValue);
					sensor.AddObservation(MovementDirectionInCubeWorldSpace);
					sensor.AddObservation(MovementSpeedInCubeWorldSpace);
					sensor.AddObservation(AngularVelocityInCubeWorldSpace);

					if (limb.name != agentHandler.Hips.name)
					{
						sensor.AddObservation(DirectionToHipInCubeWorldSpace);
						sensor.AddObservation(DistanceToHipInCubeWorldSpace);
					}

					sensor.AddObservation(LimbUpAlignmentWithCubeUp);
					// Only the x, z and w components of the up-delta quaternion are written here,
					// while the forward delta below is written as all four components.
					sensor.AddObservation(LimbUpCubeUpRotationDelta.x);
					sensor.AddObservation(LimbUpCubeUpRotationDelta.z);
					sensor.AddObservation(LimbUpCubeUpRotationDelta.w);

					if (agentHandler.IsNotArm(limb))
					{
						sensor.AddObservation(LimbForwardAlignmentWithCubeForward);
						sensor.AddObservation(LimbForwardCubeForwardRotationDelta);
					}

					if (limb.name != agentHandler.Hips.name && limb.name != "Hand_L" && limb.name != "Hand_R")
					{
						sensor.AddObservation(RotationLocalToParentLimb);
						sensor.AddObservation(TargetRotation);
						sensor.AddObservation(CurrentStrength);

						// The dampening ratio adds one extra value only for limbs with
						// useDampening set, so turning it on for a limb lengthens the observation
						// vector.
						if (limb.useDampening)
						{
							sensor.AddObservation(limb.SetJointDampenRatio);
						}
					}
				}

				/// <summary>
				/// Builds a rich-text debug block from a subset of the cached values. The bold tags
				/// only display as bold where Unity rich text is rendered.
				/// </summary>
				public string GetObservationsAsString()
				{
					string r = "";
					r += $"<b>{limb.name}</b>\n";
					r += $"Limb Touching Ground: {LimbTouchingGround} \n";
					r += $"Limb Distance From Ground: {LimbDistanceFromGround} \n";
					r += $"\n";
					r += $"Velocity In Cube World Space: {VelocityInCubeWorldSpace} \n";
					r += $"Angular Velocity In Cube World Space: {AngularVelocityInCubeWorldSpace} \n";
					r += $"\n";
					r += $"Position To Hip In Cube World Space: {PositionToHipInCubeWorldSpace} \n";
					r += $"Limb Up Alignment With Cube Up: {LimbUpAlignmentWithCubeUp} \n";
					r += $"\n";

					if (limb.name != agentHandler.Hips.name && limb.name != "Hand_L" && limb.name != "Hand_R")
					{
						r += $"Rotation Local To Parent Limb: {RotationLocalToParentLimb} \n";
						r += $"Current Strength: {CurrentStrength}\n";
						r += $"\n";
					}

					return r;
				}
			}

		/// <summary>
		/// One entry per rig limb, built in Initialize in rig.Limbs order; that order sets the
		/// order of the per-limb observation blocks.
		/// </summary>
		public LimbData[] AllLimbData { get; private set; }

		/// <summary>
		/// The entry of AllLimbData that tracks the given limb, or null.
		/// </summary>
		public LimbData GetLimbData(HumanoidLimb limb)
		{
			// The null-conditional covers calls made before Initialize builds the array. Otherwise
			// this is a linear search over every entry.
			return AllLimbData?.FirstOrDefault(data => data.limb == limb);
		}


		#endregion

			// ------------------------------------------------------
			// -------------------- Joints ---------------------
			// ------------------------------------------------------

		#region Joints


			#region Orientation Direction

			public enum RelativeDirection
			{
				Left,
				Right,
				Up,
				Down,
				Forward,
				Backward
			}

			/// <summary>
			/// Gets a direction vector based on the assigned transform and given direction
			/// </summary>
			public static Vector3 GetDirectionVector(Transform reference, RelativeDirection dir)
			{
				// The axes are the reference transform's current world axes, so the result turns
				// with that transform. Any value outside the six named directions falls through to
				// Vector3.zero.
				switch (dir)
				{
					case RelativeDirection.Left: return -reference.right;
					case RelativeDirection.Right: return reference.right;
					case RelativeDirection.Up: return reference.up;
					case RelativeDirection.Down: return -reference.up;
					case RelativeDirection.Forward: return reference.forward;
					case RelativeDirection.Backward: return -reference.forward;
					default:
						break;
				}

				return Vector3.zero;
			}

			#endregion

			#region Muscles
		/// <summary>
		/// Describes a force pair between two limbs: a strength along a direction taken from the
		/// reaction limb's axes, with optional anchor points for where each end acts. In this file,
		/// HandleMuscleFixedUpdate writes StrengthRatio and Strength, and observations and gizmos
		/// read them.
		/// </summary>
		public class Muscle
		{
			public string MuscleName;
			public float MinStrength;
			public float MaxStrength;

			/// <summary>
			/// StrengthRatio runs from 0 to 1, and Strength is that ratio times MaxStrength, so
			/// Strength runs from 0 to MaxStrength.
			/// </summary>
			public float StrengthRatio;
			public float Strength;

			public HumanoidLimb LimbToApplyForce;
			public HumanoidLimb LimbToApplyReactionForce;
			public RelativeDirection RelativeDirection;
			public Transform PositionToApplyForce;
			public Transform PositionToApplyReactionForce;

			/// <summary>
			/// When an anchor is omitted, drawing falls back to the transform of the corresponding
			/// limb.
			/// </summary>
			public Muscle(string MuscleName, float MinStrength, float MaxStrength, HumanoidLimb LimbToApplyForce,
				HumanoidLimb LimbToApplyReactionForce, RelativeDirection RelativeDirection,
				Transform PositionToApplyForce = null, Transform PositionToApplyReactionForce = null)
			{

				this.MuscleName = MuscleName;
				this.MinStrength = MinStrength;
				this.MaxStrength = MaxStrength;

				this.LimbToApplyForce = LimbToApplyForce;
				this.LimbToApplyReactionForce = LimbToApplyReactionForce;
				this.RelativeDirection = RelativeDirection;
				this.PositionToApplyForce = PositionToApplyForce;
				this.PositionToApplyReactionForce = PositionToApplyReactionForce;
			}

			private void DrawForce(Transform startingPoint, Vector3 direction, float forceRatio, Color color)
			{
				Gizmos.color = Color.Lerp(color, Color.white, 1f - forceRatio);

				var start = startingPoint.position;
				var end = start + direction.normalized * Mathf.Lerp(0, 0.5f, forceRatio);

				Gizmos.DrawLine(start, end);

				var size = Mathf.Lerp(0, 0.05f, forceRatio);

				Gizmos.DrawWireSphere(end, size);
			}

			public void DrawMuscleForces()
			{
				Color color = Color.white;

				// Colors are assigned by axis: blue for forward and backward, red for left and
				// right, green for up and down.
				if (RelativeDirection == RelativeDirection.Forward || RelativeDirection == RelativeDirection.Backward)
				{
					color = Color.blue;
				}

				if (RelativeDirection == RelativeDirection.Right || RelativeDirection == RelativeDirection.Left)
				{
					color = Color.red;
				}

				if (RelativeDirection == RelativeDirection.Up || RelativeDirection == RelativeDirection.Down)
				{
					color = Color.green;
				}

				// The direction comes from the reaction limb's axes. The force end draws this
				// vector, and the reaction end draws the opposite one.
				var directionVector = GetDirectionVector(LimbToApplyReactionForce.transform, RelativeDirection);
				var force = directionVector * this.Strength;

				if (PositionToApplyForce == null)
				{
					DrawForce(LimbToApplyForce.transform, force, StrengthRatio, color);
				}
				else
				{
					DrawForce(PositionToApplyForce.transform, force, StrengthRatio, color);
				}

				if (PositionToApplyReactionForce == null)
				{
					DrawForce(LimbToApplyReactionForce.transform, -force, StrengthRatio, color);
				}
				else
				{
					DrawForce(PositionToApplyReactionForce, -force, StrengthRatio, color);
				}
			}


			/// <summary>
			/// Draws a sphere at the force anchor with radius StrengthRatio times 0.1, tinted from
			/// white toward the axis color.
			/// </summary>
			public void DrawMuscleStrengthRatios()
			{
				Color color = Color.white;

				if (RelativeDirection == RelativeDirection.Forward || RelativeDirection == RelativeDirection.Backward)
				{
					color = Color.blue;
				}

				if (RelativeDirection == RelativeDirection.Right || RelativeDirection == RelativeDirection.Left)
				{
					color = Color.red;
				}

				if (RelativeDirection == RelativeDirection.Up || RelativeDirection == RelativeDirection.Down)
				{
					color = Color.green;
				}


				Gizmos.color = Color.Lerp(Color.white, color, StrengthRatio);

				if (PositionToApplyForce == null)
				{
					var size = Mathf.Lerp(0, 0.1f, StrengthRatio);
					Gizmos.DrawWireSphere(LimbToApplyForce.transform.position, size);
				}
				else
				{
					var size = Mathf.Lerp(0, 0.1f, StrengthRatio);
					Gizmos.DrawWireSphere(PositionToApplyForce.transform.position, size);
				}
			}

		}

			/// <summary>
			/// Built by SetUpMuscles in the order of its blocks: 4 chest, 4 waist, 4 upper arm, 2
			/// lower arm, 4 upper leg, 4 lower leg, 6 foot, 8 foot corner and 2 hip muscles. That
			/// makes 38 values in the muscle observations.
			/// </summary>
			public List<Muscle> Muscles;

			[Header("Chest Muscles")]
			[SerializeField]
			public Muscle Chest_SagittalMuscle;
			[SerializeField]
			public Muscle Chest_LateralMuscle;

			[SerializeField]
			public Muscle Left_Chest_RotationalMuscle;
			[SerializeField]
			public Muscle Right_Chest_RotationalMuscle;

			[Header("Waist Muscles")]
			[SerializeField]
			public Muscle Waist_SagittalMuscle;
			[SerializeField]
			public Muscle Waist_LateralMuscle;

			[SerializeField]
			public Muscle Left_Waist_RotationalMuscle;
			[SerializeField]
			public Muscle Right_Waist_RotationalMuscle;

			[Header("Upper Arm Muscles")]
			[SerializeField]
			public Muscle Left_UpperArm_SagittalMuscle;
			[SerializeField]
			public Muscle Right_UpperArm_SagittalMuscle;

			[SerializeField]
			public Muscle Left_UpperArm_LateralMuscle;
			[SerializeField]
			public Muscle Right_UpperArm_LateralMuscle;

			[Header("Lower Arm Muscles")]
			[SerializeField]
			public Muscle Left_LowerArm_SagittalMuscle;
			[SerializeField]
			public Muscle Right_LowerArm_SagittalMuscle;

			[Header("Upper Leg Muscles")]
			[SerializeField]
			public Muscle Left_UpperLeg_SagittalMuscle;
			[SerializeField]
			public Muscle Right_UpperLeg_SagittalMuscle;

			[SerializeField]
			public Muscle Left_UpperLeg_LateralMuscle;
			[SerializeField]
			public Muscle Right_UpperLeg_LateralMuscle;

			[Header("Lower Leg Muscles")]
			[SerializeField]
			public Muscle Left_LowerLeg_SagittalMuscle;
			[SerializeField]
			public Muscle Right_LowerLeg_SagittalMuscle;

			[SerializeField]
			public Muscle Left_LowerLeg_LateralMuscle;
			[SerializeField]
			public Muscle Right_LowerLeg_LateralMuscle;

			[Header("Foot Muscles")]
			[SerializeField]
			public Muscle Left_Foot_SagittalMuscle;
			[SerializeField]
			public Muscle Right_Foot_SagittalMuscle;

			[SerializeField]
			public Muscle Left_Foot_VerticalMuscle;
			[SerializeField]
			public Muscle Right_Foot_VerticalMuscle;

			[SerializeField]
			public Muscle Left_Foot_LateralMuscle;
			[SerializeField]
			public Muscle Right_Foot_LateralMuscle;


			[Header("Foot Corner Muscles")]
			[SerializeField]
			public Muscle Left_Foot__Front_Left_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Left_Foot__Front_Right_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Left_Foot__Back_Left_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Left_Foot__Back_Right_Corner_VerticalMuscle;

			[SerializeField]
			public Muscle Right_Foot__Front_Left_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Right_Foot__Front_Right_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Right_Foot__Back_Left_Corner_VerticalMuscle;
			[SerializeField]
			public Muscle Right_Foot__Back_Right_Corner_VerticalMuscle;


			[Header("Hips Mucles")]
			[SerializeField]
			public Muscle Left_Hip_RotationalMuscle;
			[SerializeField]
			public Muscle Right_Hip_RotationalMuscle;


		/// <summary>
		/// Needs the limb fields and anchor transforms to be assigned first, so Initialize calls it
		/// after the name lookups. Calling it again replaces the list and every muscle field with
		/// new objects.
		/// </summary>
		public void SetUpMuscles()
		{
			Muscles = new List<Muscle>();

			// Chest
			{
				Chest_SagittalMuscle = new Muscle("Chest_SagittalMuscle", -150, 150,
				Chest, Waist, RelativeDirection.Forward);
				Muscles.Add(Chest_SagittalMuscle);

				Chest_LateralMuscle = new Muscle("Chest_LateralMuscle", -150, 150,
				Chest, Waist, RelativeDirection.Right);
				Muscles.Add(Chest_LateralMuscle);

				// Pairs a forward direction at the left chest point with a reaction at the right
				// waist point; the next muscle uses the mirrored diagonal.
				Left_Chest_RotationalMuscle = new Muscle("Left_Chest_RotationalMuscle", -150, 150,
				Chest, Waist, RelativeDirection.Forward, Left_Chest_Transform, Right_Waist_Transform);
				Muscles.Add(Left_Chest_RotationalMuscle);

				Right_Chest_RotationalMuscle = new Muscle("Right_Chest_RotationalMuscle", -150, 150,
				Chest, Waist, RelativeDirection.Forward, Right_Chest_Transform, Left_Waist_Transform);
				Muscles.Add(Right_Chest_RotationalMuscle);
			}

			// Waist
			{
				Waist_SagittalMuscle = new Muscle("Waist_SagittalMuscle", -150, 150,
				Waist, Hips, RelativeDirection.Forward);
				Muscles.Add(Waist_SagittalMuscle);

				Waist_LateralMuscle = new Muscle("Waist_LateralMuscle", -150, 150,
				Waist, Hips, RelativeDirection.Right);
				Muscles.Add(Waist_LateralMuscle);

				// The waist pair repeats the chest pattern one segment lower, crossing from the
				// waist points to the opposite hip points.
				Left_Waist_RotationalMuscle = new Muscle("Left_Waist_RotationalMuscle", -150, 150,
				Waist, Hips, RelativeDirection.Forward, Left_Waist_Transform, Right_Hips_Transform);
				Muscles.Add(Left_Waist_RotationalMuscle);

				Right_Waist_RotationalMuscle = new Muscle("Right_Waist_RotationalMuscle", -150, 150,
				Waist, Hips, RelativeDirection.Forward, Right_Waist_Transform, Left_Hips_Transform);
				Muscles.Add(Right_Waist_RotationalMuscle);
			}

			// Upper Arms
			{
				Left_UpperArm_SagittalMuscle = new Muscle("Left_UpperArm_SagittalMuscle", -300, 300,
					Left_UpperArm, Chest, RelativeDirection.Forward);
				Muscles.Add(Left_UpperArm_SagittalMuscle);

				Right_UpperArm_SagittalMuscle = new Muscle("Right_UpperArm_SagittalMuscle", -300, 300,
					Right_UpperArm, Chest, RelativeDirection.Forward);
				Muscles.Add(Right_UpperArm_SagittalMuscle);


				Left_UpperArm_LateralMuscle = new Muscle("Left_UpperArm_LateralMuscle", -300, 300,
					Left_UpperArm, Chest, RelativeDirection.Right);
				Muscles.Add(Left_UpperArm_LateralMuscle);

				Right_UpperArm_LateralMuscle = new Muscle("Right_UpperArm_LateralMuscle", -300, 300,
					Right_UpperArm, Chest, RelativeDirection.Right);
				Muscles.Add(Right_UpperArm_LateralMuscle);
			}

			// Lower Arm
			{
				Left_LowerArm_SagittalMuscle = new Muscle("Left_LowerArm_SagittalMuscle", -300, 300,
					Left_LowerArm, Left_UpperArm, RelativeDirection.Forward);
				Muscles.Add(Left_LowerArm_SagittalMuscle);

				Right_LowerArm_SagittalMuscle = new Muscle("Right_LowerArm_SagittalMuscle", -300, 300,
					Right_LowerArm, Right_UpperArm, RelativeDirection.Forward);
				Muscles.Add(Right_LowerArm_SagittalMuscle);
			}

			// Upper Legs
			{
				// The leg ranges are larger than the arm and torso ranges: 400 for the thigh and
				// shin sagittal muscles, rising to 500 for the foot sagittal muscles.
				Left_UpperLeg_SagittalMuscle = new Muscle("Left_UpperLeg_SagittalMuscle", -400, 400,
					Left_UpperLeg, Hips, RelativeDirection.Forward);
				Muscles.Add(Left_UpperLeg_SagittalMuscle);

				Right_UpperLeg_SagittalMuscle = new Muscle("Right_UpperLeg_SagittalMuscle", -400, 400,
					Right_UpperLeg, Hips, RelativeDirection.Forward);
				Muscles.Add(Right_UpperLeg_SagittalMuscle);


				Left_UpperLeg_LateralMuscle = new Muscle("Left_UpperLeg_LateralMuscle", -300, 300,
					Left_UpperLeg, Hips, RelativeDirection.Right);
				Muscles.Add(Left_UpperLeg_LateralMuscle);

				Right_UpperLeg_LateralMuscle = new Muscle("Right_UpperLeg_LateralMuscle", -300, 300,
					Right_UpperLeg, Hips, RelativeDirection.Right);
				Muscles.Add(Right_UpperLeg_LateralMuscle);
			}

			// Lower Legs
			{
				Left_LowerLeg_SagittalMuscle = new Muscle("Left_LowerLeg_SagittalMuscle", -400, 400,
					Left_LowerLeg, Left_UpperLeg, RelativeDirection.Forward);
				Muscles.Add(Left_LowerLeg_SagittalMuscle);

				Right_LowerLeg_SagittalMuscle = new Muscle("Right_LowerLeg_SagittalMuscle", -400, 400,
					Right_LowerLeg, Right_UpperLeg, RelativeDirection.Forward);
				Muscles.Add(Right_LowerLeg_SagittalMuscle);


				Left_LowerLeg_LateralMuscle = new Muscle("Left_LowerLeg_LateralMuscle", -200, 200,
					Left_LowerLeg, Left_UpperLeg, RelativeDirection.Right);
				Muscles.Add(Left_LowerLeg_LateralMuscle);

				Right_LowerLeg_LateralMuscle = new Muscle("Right_LowerLeg_LateralMuscle", -200, 200,
					Right_LowerLeg, Right_UpperLeg, RelativeDirection.Right);
				Muscles.Add(Right_LowerLeg_LateralMuscle);
			}

			// Foot
			{
				Left_Foot_SagittalMuscle = new Muscle("Left_Foot_SagittalMuscle", -500, 500,
					Left_Foot, Left_LowerLeg, RelativeDirection.Forward);
				Muscles.Add(Left_Foot_SagittalMuscle);

				Right_Foot_SagittalMuscle = new Muscle("Right_Foot_SagittalMuscle", -500, 500,
					Right_Foot, Right_LowerLeg, RelativeDirection.Forward);
				Muscles.Add(Right_Foot_SagittalMuscle);

				Left_Foot_VerticalMuscle = new Muscle("Left_Foot_VerticalMuscle", -300, 300,
					Left_Foot, Left_LowerLeg, RelativeDirection.Up);
				Muscles.Add(Left_Foot_VerticalMuscle);

				Right_Foot_VerticalMuscle = new Muscle("Right_Foot_VerticalMuscle", -300, 300,
					Right_Foot, Right_LowerLeg, RelativeDirection.Up);
				Muscles.Add(Right_Foot_VerticalMuscle);

				Left_Foot_LateralMuscle = new Muscle("Left_Foot_LateralMuscle", -200, 200,
					Left_Foot, Left_LowerLeg, RelativeDirection.Right);
				Muscles.Add(Left_Foot_LateralMuscle);

				Right_Foot_LateralMuscle = new Muscle("Right_Foot_LateralMuscle", -200, 200,
					Right_Foot, Right_LowerLeg, RelativeDirection.Right);
				Muscles.Add(Right_Foot_LateralMuscle);
			}

			// Foot Corners
			{
				// Each corner muscle points down, anchors its force at one corner point, and has
				// no reaction anchor, so its reaction is drawn at the shin's transform.
				Left_Foot__Front_Left_Corner_VerticalMuscle = new Muscle("Left_Foot__Front_Left_Corner_VerticalMuscle",
					-100, 100, Left_Foot, Left_LowerLeg, RelativeDirection.Down, Left_Foot__Front_Left_Corner);
				Muscles.Add(Left_Foot__Front_Left_Corner_VerticalMuscle);

				Left_Foot__Front_Right_Corner_VerticalMuscle = new Muscle("Left_Foot__Front_Right_Corner_VerticalMuscle",
					-100, 100, Left_Foot, Left_LowerLeg, RelativeDirection.Down, Left_Foot__Front_Right_Corner);
				Muscles.Add(Left_Foot__Front_Right_Corner_VerticalMuscle);

				Left_Foot__Back_Left_Corner_VerticalMuscle = new Muscle("Left_Foot__Back_Left_Corner_VerticalMuscle",
					-100, 100, Left_Foot, Left_LowerLeg, RelativeDirection.Down, Left_Foot__Back_Left_Corner);
				Muscles.Add(Left_Foot__Back_Left_Corner_VerticalMuscle);

				Left_Foot__Back_Right_Corner_VerticalMuscle = new Muscle("Left_Foot__Back_Right_Corner_VerticalMuscle",
					-100, 100, Left_Foot, Left_LowerLeg, RelativeDirection.Down, Left_Foot__Back_Right_Corner);
				Muscles.Add(Left_Foot__Back_Right_Corner_VerticalMuscle);

				Right_Foot__Front_Left_Corner_VerticalMuscle = new Muscle("Right_Foot__Front_Left_Corner_VerticalMuscle",
					-100, 100, Right_Foot, Right_LowerLeg, RelativeDirection.Down, Right_Foot__Front_Left_Corner);
				Muscles.Add(Right_Foot__Front_Left_Corner_VerticalMuscle);

				Right_Foot__Front_Right_Corner_VerticalMuscle = new Muscle("Right_Foot__Front_Right_Corner_VerticalMuscle",
					-100, 100, Right_Foot, Right_LowerLeg, RelativeDirection.Down, Right_Foot__Front_Right_Corner);
				Muscles.Add(Right_Foot__Front_Right_Corner_VerticalMuscle);

				Right_Foot__Back_Left_Corner_VerticalMuscle = new Muscle("Right_Foot__Back_Left_Corner_VerticalMuscle",
					-100, 100, Right_Foot, Right_LowerLeg, RelativeDirection.Down, Right_Foot__Back_Left_Corner);
				Muscles.Add(Right_Foot__Back_Left_Corner_VerticalMuscle);

				Right_Foot__Back_Right_Corner_VerticalMuscle = new Muscle("Right_Foot__Back_Right_Corner_VerticalMuscle",
					-100, 100, Right_Foot, Right_LowerLeg, RelativeDirection.Down, Right_Foot__Back_Right_Corner);
				Muscles.Add(Right_Foot__Back_Right_Corner_VerticalMuscle);
			}

			// Hips
			{
				// The hip rotational muscles act on the hips at one side's hip point and react
				// against the opposite thigh.
				Left_Hip_RotationalMuscle = new Muscle("Left_Hip_RotationalMuscle", -200, 200,
					Hips, Right_UpperLeg, RelativeDirection.Forward, Left_Hips_Transform);
				Muscles.Add(Left_Hip_RotationalMuscle);

				Right_Hip_RotationalMuscle = new Muscle("Right_Hip_RotationalMuscle", -200, 200,
					Hips, Left_UpperLeg, RelativeDirection.Forward, Right_Hips_Transform);
				Muscles.Add(Right_Hip_RotationalMuscle);
			}

		}

		/// <summary>
		/// A muscle works as hard as the joint of the limb it moves: its ratio is that limb's
		/// share of its maximum joint strength (0..1), and its strength that share of MaxStrength.
		/// </summary>
		public void HandleMuscleFixedUpdate()
		{
			foreach (var muscle in Muscles)
			{
				var limb = muscle.LimbToApplyForce;
				// Example: a limb Strength of 120 with MaxStrength 200 gives a ratio of 0.6, so a
				// muscle with MaxStrength 400 gets Strength 240. A negative limb strength clamps
				// to 0, and a non-positive MaxStrength yields 0 instead of a division.
				muscle.StrengthRatio = limb.MaxStrength > 0 ? Mathf.Clamp01(limb.Strength / limb.MaxStrength) : 0;
				muscle.Strength = muscle.StrengthRatio * muscle.MaxStrength;
			}
		}

		/// <summary>
		/// Adds one value per muscle in list order, reading the ratios refreshed earlier in the
		/// same physics step.
		/// </summary>
		public void AddMuscleObservations(VectorSensor sensor)
		{
			foreach (var muscle in Muscles)
			{
				sensor.AddObservation(muscle.StrengthRatio);
			}
		}

		public string GetMuscleStrengthRatioObservationsAsString()
		{
			string output = "";

			output += "<b>Muscle Strength Ratio Observations: </b>\n";

			foreach (var muscle in Muscles)
			{
				output += muscle.MuscleName + ": " + muscle.StrengthRatio.ToString() + "\n";
			}

			output += "\n";

			return output;
		}

		public void OnDrawGizmosMuscleForces()
		{
			// limbs and orientationCube are set in Initialize before SetUpMuscles builds the list,
			// so this check skips editor drawing until initialization has run.
			if (limbs == null || orientationCube == null)
			{
				return;
			}

			foreach (var muscle in Muscles)
			{
                muscle.DrawMuscleForces();
			}
		}

		public void OnDrawGizmosMuscleStrengthRatios()
		{
			// Same guard as the force drawer, so ratio spheres also wait for Initialize.
			if (limbs == null || orientationCube == null)
			{
				return;
			}

			foreach (var muscle in Muscles)
			{
				muscle.DrawMuscleStrengthRatios();
			}
		}

			#endregion

			#region Foot Corners

		/// <summary>
		/// Casts rayLength along the point's own down axis and hits only the Ground layer. A tilted
		/// foot therefore casts at an angle, and a corner more than 0.05 above the floor reads as
		/// not touching.
		/// </summary>
		public bool IsFootCornerTouchingGround(Transform point)
		{
			Vector3 start = point.position;
			Vector3 dir = -point.up;
			return Physics.Raycast(start, dir, rayLength, LayerMask.GetMask("Ground"));
		}

		/// <summary>
		/// Counts from 0 to 8 over both feet. IsStandingUpright compares this count with
		/// DesiredMinNumFootCornersTouchingGround.
		/// </summary>
		public int GetNumFootCornersTouchingGround()
		{
			int output = 0;

			if (IsFootCornerTouchingGround(Left_Foot__Front_Left_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Left_Foot__Front_Right_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Left_Foot__Back_Left_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Left_Foot__Back_Right_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Right_Foot__Front_Left_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Right_Foot__Front_Right_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Right_Foot__Back_Left_Corner))
			{
				++output;
			}

			if (IsFootCornerTouchingGround(Right_Foot__Back_Right_Corner))
			{
				++output;
			}

			return output;
		}

		/// <summary>
		/// Eight bools in a fixed order: the left foot's front-left, front-right, back-left and
		/// back-right, then the same for the right foot. Reordering them changes the observation
		/// layout.
		/// </summary>
		public void AddFootCornersObservations(VectorSensor sensor)
		{
			sensor.AddObservation(IsFootCornerTouchingGround(Left_Foot__Front_Left_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Left_Foot__Front_Right_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Left_Foot__Back_Left_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Left_Foot__Back_Right_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Right_Foot__Front_Left_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Right_Foot__Front_Right_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Right_Foot__Back_Left_Corner));
			sensor.AddObservation(IsFootCornerTouchingGround(Right_Foot__Back_Right_Corner));
		}

		/// <summary>
		/// Casts fresh rays when called, so the text can differ from the values observed earlier in
		/// the same step.
		/// </summary>
		public string GetFootCornersObservationsAsString()
		{
			string output = "";

			output += "<b>Left Foot Corners Touching Ground:</b>\n";
			output += string.Format("Front Left: {0}\n", IsFootCornerTouchingGround(Left_Foot__Front_Left_Corner));
			output += string.Format("Front Right: {0}\n", IsFootCornerTouchingGround(Left_Foot__Front_Right_Corner));
			output += string.Format("Back Left: {0}\n", IsFootCornerTouchingGround(Left_Foot__Back_Left_Corner));
			output += string.Format("Back Right: {0}\n", IsFootCornerTouchingGround(Left_Foot__Back_Right_Corner));
			output += "\n";

			output += "<b>Right Foot Corners Touching Ground:</b>\n";
			output += string.Format("Front Left: {0}\n", IsFootCornerTouchingGround(Right_Foot__Front_Left_Corner));
			output += string.Format("Front Right: {0}\n", IsFootCornerTouchingGround(Right_Foot__Front_Right_Corner));
			output += string.Format("Back Left: {0}\n", IsFootCornerTouchingGround(Right_Foot__Back_Left_Corner));
			output += string.Format("Back Right: {0}\n", IsFootCornerTouchingGround(Right_Foot__Back_Right_Corner));
			output += "\n";

			return output;
		}

		/// <summary>
		/// Shared by the contact test and its debug ray, so the drawn ray length matches the tested
		/// length.
		/// </summary>
		[Header("Raycast Settings")]
		private float rayLength = 0.05f;

		/// <summary>
		/// Debug.DrawRay lines show in the Scene view for one frame, green when the ground ray hits
		/// and red otherwise. Null corner points are skipped.
		/// </summary>
		public void DrawRaycast(Transform point)
		{
			if (point == null)
			{
				return;
			}

			Vector3 start = point.position;
			Vector3 dir = -point.up;
			bool hit = Physics.Raycast(start, dir, rayLength, LayerMask.GetMask("Ground"));

			if (hit)
			{
				Debug.DrawRay(start, dir * rayLength, Color.green);
			}
			else
			{
				Debug.DrawRay(start, dir * rayLength, Color.red);
			}
		}

		public void OnDrawGizmosFootCorners()
		{
			DrawRaycast(Left_Foot__Front_Left_Corner);
			DrawRaycast(Left_Foot__Front_Right_Corner);
			DrawRaycast(Left_Foot__Back_Left_Corner);
			DrawRaycast(Left_Foot__Back_Right_Corner);
			DrawRaycast(Right_Foot__Front_Left_Corner);
			DrawRaycast(Right_Foot__Front_Right_Corner);
			DrawRaycast(Right_Foot__Back_Left_Corner);
			DrawRaycast(Right_Foot__Back_Right_Corner);
		}

			#endregion

			#region Foot Friction

		// --- Left Foot Friction Ratio
		PhysicsMaterial LeftFootFrictionPhysicsMaterial;
		/// <summary>
		/// Ratios run from 0 to 1 and are observed; the friction values are the coefficients
		/// written into the materials.
		/// </summary>
		float LeftFootFrictionRatio;
		float LeftFootFriction;
		// --- Right Foot Friction Ratio
		PhysicsMaterial RightFootFrictionPhysicsMaterial;
		float RightFootFrictionRatio;
		float RightFootFriction;
		// --- The Minimum Friction Ratio
		float maxFootFriction = 4f;
		private float minFootFriction;

		/// <summary>
		/// Creates one material per foot and assigns it to that foot's collider.
		/// HandleFootFrictionFixedUpdate rewrites these same material objects, so this must run
		/// first. Maximum combine makes each contact use the larger of the foot's friction and the
		/// other surface's friction.
		/// </summary>
		void SetUpFootFriction()
		{
			// --- Setup and assign the foot friction material
			{
				LeftFootFrictionPhysicsMaterial = new PhysicsMaterial("Left Foot Friction");
				LeftFootFrictionPhysicsMaterial.staticFriction = 2f;
				LeftFootFrictionPhysicsMaterial.dynamicFriction = 2f;
				LeftFootFrictionPhysicsMaterial.frictionCombine = PhysicsMaterialCombine.Maximum;
				Left_Foot.GetComponent<Collider>().material = LeftFootFrictionPhysicsMaterial;
			}

			// --- Setup and assign the foot friction material
			{
				RightFootFrictionPhysicsMaterial = new PhysicsMaterial("Right Foot Friction");
				RightFootFrictionPhysicsMaterial.staticFriction = 2f;
				RightFootFrictionPhysicsMaterial.dynamicFriction = 2f;
				RightFootFrictionPhysicsMaterial.frictionCombine = PhysicsMaterialCombine.Maximum;
				Right_Foot.GetComponent<Collider>().material = RightFootFrictionPhysicsMaterial;
			}
		}

		void HandleFootFrictionFixedUpdate()
		{
			// --- Each foot grips as hard as its joint is tensed (0..1 of its maximum strength)
			LeftFootFrictionRatio = Left_Foot.MaxStrength > 0 ? Mathf.Clamp01(Left_Foot.Strength / Left_Foot.MaxStrength) : 0;
			RightFootFrictionRatio = Right_Foot.MaxStrength > 0 ? Mathf.Clamp01(Right_Foot.Strength / Right_Foot.MaxStrength) : 0;
			// --- Update Foot Friction Ratio
			LeftFootFriction = Mathf.Lerp(minFootFriction, maxFootFriction, LeftFootFrictionRatio);
			LeftFootFrictionPhysicsMaterial.staticFriction = LeftFootFriction;
			LeftFootFrictionPhysicsMaterial.dynamicFriction = LeftFootFriction;
			// --- Update Foot Friction Ratio
			RightFootFriction = Mathf.Lerp(minFootFriction, maxFootFriction, RightFootFrictionRatio);
			RightFootFrictionPhysicsMaterial.staticFriction = RightFootFriction;
			RightFootFrictionPhysicsMaterial.dynamicFriction = RightFootFriction;
		}

		/// <summary>
		/// Two values, left then right; AddObservation appends them last.
		/// </summary>
		void AddFootFrictionObservations(VectorSensor sensor)
		{
			// observe about the current foot friction ratios
			sensor.AddObservation(LeftFootFrictionRatio);
			sensor.AddObservation(RightFootFrictionRatio);
		}

		public string GetFootFrictionObservationsAsString()
		{
			string output = "";

			output += "<b>Foot Friction:</b>\n";
			output += string.Format("Left Foot Friction: {0}\n", LeftFootFrictionRatio);
			output += string.Format("Right Foot Friction: {0}\n", RightFootFrictionRatio);
			output += "\n";

			return output;
		}

		/// <summary>
		/// default(Color) is all zeros, so passing transparent black is treated the same as passing
		/// nothing.
		/// </summary>
		public void OnDrawGizmosFootFriction(Color startingColor = default, Color endingColor = default)
		{
			if (startingColor == default)
			{
				startingColor = Color.white;
			}

			if (endingColor == default)
			{
				endingColor = Color.red;
			}

			Gizmos.color = Color.Lerp(startingColor, endingColor, LeftFootFrictionRatio);
			Gizmos.DrawWireSphere(Left_Foot.transform.position, Mathf.Lerp(0, 0.1f, LeftFootFrictionRatio));

			Gizmos.color = Color.Lerp(startingColor, endingColor, RightFootFrictionRatio);
			Gizmos.DrawWireSphere(Right_Foot.transform.position, Mathf.Lerp(0, 0.1f, RightFootFrictionRatio));
		}

			#endregion

			// ------------------------------------------------------
			// -------------------- Total Rewards ---------------------
			// ------------------------------------------------------

			#region Total Rewards

		[Header("Agent Total Reward Tracker")]
		[HideInInspector]
		public TotalRewardTracker totalRewardTracker;
		/// <summary>
		/// Filled in OnReset from the tracker's totals; it stays empty until the first reset.
		/// </summary>
		[HideInInspector]
		public string lastEpisodeTotalRewards = "";

		/// <summary>
		/// Combines a section title from the debug helper with the totals stored at the last reset.
		/// </summary>
		public string GetLastEpisodeRewardsAsString()
		{
			string output = "";

			output += FightingAIDevDebug.AddSectionTitle(Agent.AgentName + "'s Last Episode Rewards");
			output += lastEpisodeTotalRewards;
			output += "\n";

			return output;
		}

			#endregion

			// ------------------------------------------------------
			// -------------------- Custom Data Trackers ---------------------
			// ------------------------------------------------------

		[Header("Agent Custom Data Tracker")]
		[HideInInspector]
		public FightingAgentCustomDataTracker agentCustomDataTracker;

			// ------------------------------------------------------
			// -------------------- Training Stages ---------------------
			// ------------------------------------------------------

			#region Training Stages

		[Header("Training Stage")]
		[SerializeField] private float TrainingStage;
		/// <summary>
		/// Added to the arena floor position in GetTargetPosition whenever the room does not hold
		/// both opponent rosters.
		/// </summary>
		[SerializeField] private Vector3 TargetPositionOffset = Vector3.zero;
		[SerializeField] private Vector3 StartingTargetPositionOffset;
		[SerializeField] private Vector3 EndingTargetPositionOffset;
		/// <summary>
		/// Seconds between offset rerolls, and the timer length pushed to the room in stages 1 and
		/// 2. Environment parameters can override both at reset.
		/// </summary>
		private float offsetLerpTime = 10f;
		private float offsetEpisodeTime = 60f;
		/// <summary>
		/// Offsets are drawn from -3 to 3 on x and z, with y always 0.
		/// </summary>
		float offsetRange = 3f;
		private float lastOffsetResetTime;

		/// <summary>
		/// Picks new start and end offsets and restarts the lerp clock from Time.time.
		/// </summary>
		void ResetOffset()
		{
			StartingTargetPositionOffset = new Vector3(UnityEngine.Random.Range(-offsetRange, offsetRange), 0, UnityEngine.Random.Range(-offsetRange, offsetRange));
			EndingTargetPositionOffset = new Vector3(UnityEngine.Random.Range(-offsetRange, offsetRange), 0, UnityEngine.Random.Range(-offsetRange, offsetRange));

			lastOffsetResetTime = Time.time;
		}

		/// <summary>
		/// Reads TrainingStage, offsetLerpTime and offsetEpisodeTime from the ML-Agents environment
		/// parameters, passing the current values as defaults so that an unset parameter keeps the
		/// previous setting.
		/// </summary>
		void TrainingStageOnReset()
		{
			TrainingStage = Unity.MLAgents.Academy.Instance.EnvironmentParameters.GetWithDefault("TrainingStage", TrainingStage);
			offsetLerpTime = Unity.MLAgents.Academy.Instance.EnvironmentParameters.GetWithDefault("offsetLerpTime", offsetLerpTime);
			offsetEpisodeTime = Unity.MLAgents.Academy.Instance.EnvironmentParameters.GetWithDefault("offsetEpisodeTime", offsetEpisodeTime);
			ResetOffset();
		}

		void TrainingStageFixedUpdate()
		{
			// After offsetLerpTime seconds a new pair of offsets is drawn. In stage 1 the target
			// jumps to a new point; in stage 2 it restarts its sweep from a new start.
			if(Time.time - lastOffsetResetTime > offsetLerpTime)
			{
				ResetOffset();
			}

			// The stages compare exactly against 0, 1 and 2. Any other value matches no branch and
			// leaves both the offset and the room timer as they were.
			if(TrainingStage == 0)
			{
				TargetPositionOffset = Vector3.zero;
			}
			else if(TrainingStage == 1)
			{
				TargetPositionOffset = StartingTargetPositionOffset;
				roomController.MaxTimerTime = offsetEpisodeTime;
			}
			else if (TrainingStage == 2)
			{
				// Example: with offsetLerpTime 10 and 4 seconds since the reroll, the ratio is
				// 0.4, placing the target 40% of the way from the start offset to the end offset.
				float lerpRatio = (Time.time - lastOffsetResetTime) / offsetLerpTime;
				TargetPositionOffset = Vector3.Lerp(StartingTargetPositionOffset, EndingTargetPositionOffset, lerpRatio);
				roomController.MaxTimerTime = offsetEpisodeTime;
			}
		}

			#endregion

			// ------------------------------------------------------
			// -------------------- Update & Initialize ---------------------
			// ------------------------------------------------------

		public override int GetPriority()
		{
			return 0;
		}

		/// <summary>
		/// Order matters here: LimbData.InitializeData, SetUpMuscles and SetUpFootFriction all need
		/// the room controller and limb fields, and every per-step method reads what this sets up.
		/// </summary>
		public override void Initialize(GALVOTIAAgentController a)
		{
			base.Initialize(a);

			// The controller must be a FightingRoomController and the rig an AgentRigHumanoid. The
			// as-casts give null otherwise, and rig is dereferenced on the next line.
			roomController = a.roomController as FightingRoomController;
			rig = Agent.Rig as AgentRigHumanoid;
			limbs = rig.Limbs;

			orientationCube = centerOrientationCube;

			// Each lookup matches an exact GameObject name and yields null when no limb has it.
			// Later methods use these fields without null checks.
			Head = limbs.FirstOrDefault(limb => limb.name == "Head");
			Chest = limbs.FirstOrDefault(limb => limb.name == "Chest");
			Waist = limbs.FirstOrDefault(limb => limb.name == "Waist");
			Hips = limbs.FirstOrDefault(limb => limb.name == "Hips");

			Left_UpperArm = limbs.FirstOrDefault(limb => limb.name == "Bicep_L");
			Right_UpperArm = limbs.FirstOrDefault(limb => limb.name == "Bicep_R");

			Left_LowerArm = limbs.FirstOrDefault(limb => limb.name == "Forearm_L");
			Right_LowerArm = limbs.FirstOrDefault(limb => limb.name == "Forearm_R");
			Left_Hand = limbs.FirstOrDefault(limb => limb.name == "Hand_L");
			Right_Hand = limbs.FirstOrDefault(limb => limb.name == "Hand_R");

			Left_UpperLeg = limbs.FirstOrDefault(limb => limb.name == "Thigh_L");
			Right_UpperLeg = limbs.FirstOrDefault(limb => limb.name == "Thigh_R");

			Left_LowerLeg = limbs.FirstOrDefault(limb => limb.name == "Shin_L");
			Right_LowerLeg = limbs.FirstOrDefault(limb => limb.name == "Shin_R");
			Left_Foot = limbs.FirstOrDefault(limb => limb.name == "Foot_L");
			Right_Foot = limbs.FirstOrDefault(limb => limb.name == "Foot_R");

			#region Ignore Colliders

			// Stops each limb's collider from colliding with the collider of the body its joint
			// connects to. Every limb therefore needs a Joint with a connected body, and both need
			// colliders.
			foreach (var limb in limbs)
			{
				var limbCollider = limb.GetComponent<Collider>();
				var connectedBodyCollider = limb.Joint.connectedBody.GetComponent<Collider>();

				Physics.IgnoreCollision(limbCollider, connectedBodyCollider);
			}

			#endregion

			#region Set Up Limb Data

			// Built after roomController is set, because InitializeData reaches it through the
			// handler.
			AllLimbData = new LimbData[limbs.Length];

			for (int i = 0; i < limbs.Length; i++)
			{
				AllLimbData[i] = new LimbData();
				AllLimbData[i].InitializeData(a, limbs[i]);
			}

			#endregion

			SetUpMuscles();
			SetUpFootFriction();

			// --- Total Rewards
			{
				// Both trackers are created here, so OnReset and HandleFixedUpdate must not run
				// before Initialize.
				totalRewardTracker = new TotalRewardTracker();
				totalRewardTracker.SetUp();
			}

			// --- Custom Data
			{
				agentCustomDataTracker = new FightingAgentCustomDataTracker();
				agentCustomDataTracker.SetUp(this);
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// Each limb reports its own IsGrounded flag; the checks below combine these flags into
		/// contact tests for body regions.
		/// </summary>
		public bool UpperBodyTouchingGround()
		{
			return Head.IsGrounded || Chest.IsGrounded || Waist.IsGrounded || Hips.IsGrounded;
		}

		public bool RightArmTouchingGround()
		{
			return Right_UpperArm.IsGrounded || Right_LowerArm.IsGrounded || Right_Hand.IsGrounded;
		}
		public bool LeftArmTouchingGround()
		{
			return Left_UpperArm.IsGrounded || Left_LowerArm.IsGrounded || Left_Hand.IsGrounded;
		}

		public bool ArmsTouchingGround()
		{
			return RightArmTouchingGround() || LeftArmTouchingGround();
		}

		public bool RightLegTouchingGround()
		{
			return Right_UpperLeg.IsGrounded || Right_LowerLeg.IsGrounded || Right_Foot.IsGrounded;
		}
		public bool LeftLegTouchingGround()
		{
			return Left_UpperLeg.IsGrounded || Left_LowerLeg.IsGrounded || Left_Foot.IsGrounded;
		}

		public bool LegsTouchingGround()
		{
			return RightLegTouchingGround() || LeftLegTouchingGround();
		}

		/// <summary>
		/// True when at least one leg part touches and no torso or arm part does, so kneeling on
		/// the shins still counts.
		/// </summary>
		public bool OnlyLegsTouchingGround()
		{
			return !UpperBodyTouchingGround() && !ArmsTouchingGround() && (RightLegTouchingGround() || LeftLegTouchingGround());
		}

		/// <summary>
		/// Stricter than OnlyLegsTouchingGround: thighs and shins must be off the ground, and at
		/// least one foot must be on it.
		/// </summary>
		public bool OnlyFeetTouchingGround()
		{
			return !UpperBodyTouchingGround() && !ArmsTouchingGround()
				&& !Right_UpperLeg.IsGrounded && !Right_LowerLeg.IsGrounded && !Left_UpperLeg.IsGrounded && !Left_LowerLeg.IsGrounded
				&& (Right_Foot.IsGrounded || Left_Foot.IsGrounded);
		}

		/// <summary>
		/// True only when no torso, arm or leg part is touching the ground.
		/// </summary>
		public bool NoLimbsTouchingGround()
		{
			return !UpperBodyTouchingGround() && !ArmsTouchingGround() && !LegsTouchingGround();
		}

		/// <summary>
		/// Dot of unit up axes: 1 is upright relative to the cube, 0 is lying sideways and -1 is
		/// upside down.
		/// </summary>
		public float GetHeadUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Head.transform.up, orientationCube.up);
		}

		public float GetChestUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Chest.transform.up, orientationCube.up);
		}

		public float GetWaistUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Waist.transform.up, orientationCube.up);
		}

		public float GetHipsUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Hips.transform.up, orientationCube.up);
		}

		public float GetAverageUpperBodyUpAlignmentWithCubeUp()
		{
			// Gives equal weights of 1/4 to the head, chest, waist and hips.
			return (GetHeadUpAlignmentWithCubeUp() + GetChestUpAlignmentWithCubeUp() + GetWaistUpAlignmentWithCubeUp() + GetHipsUpAlignmentWithCubeUp()) / 4f;
		}

		public float GetLeftThighUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Left_UpperLeg.transform.up, orientationCube.up);
		}

		public float GetRightThighAlignmentWithCubeUp()
		{
			return Vector3.Dot(Right_UpperLeg.transform.up, orientationCube.up);
		}

		public float GetLeftShinAlignmentWithCubeUp()
		{
			return Vector3.Dot(Left_LowerLeg.transform.up, orientationCube.up);
		}

		public float GetRightShinAlignmentWithCubeUp()
		{
			return Vector3.Dot(Right_LowerLeg.transform.up, orientationCube.up);
		}

		public float GetAverageLegUpAlignmentWithCubeUp()
		{
			// Equal weights of 1/4 for each thigh and shin; the feet are averaged separately
			// below.
			return (GetLeftThighUpAlignmentWithCubeUp() + GetRightThighAlignmentWithCubeUp() + GetLeftShinAlignmentWithCubeUp() + GetRightShinAlignmentWithCubeUp()) / 4f;
		}

		public float GetLeftFootUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Left_Foot.transform.up, orientationCube.up);
		}

		public float GetRightFootUpAlignmentWithCubeUp()
		{
			return Vector3.Dot(Right_Foot.transform.up, orientationCube.up);
		}

		public float GetAverageFeetUpAlignmentWithCubeUp()
		{
			return (GetLeftFootUpAlignmentWithCubeUp() + GetRightFootUpAlignmentWithCubeUp()) / 2f;
		}

		public float GetDistanceBetweenFeet()
		{
			// A full 3D distance, unlike the XZ-only distances to the target.
			return Vector3.Distance(Left_Foot.Rigidbody.position, Right_Foot.Rigidbody.position);
		}

		/// <summary>
		/// Mass-weighted mean of each limb's world center of mass. Example: mass 1 at x 0 and mass
		/// 3 at x 4 give x 3.
		/// </summary>
		public Vector3 GetCenterOfMassWorldPosition()
		{
			// Returns zero before Initialize has assigned the hips and the cube.
			if (Hips == null || orientationCube == null)
			{
				return Vector3.zero;
			}

			Vector3 output = Vector3.zero;
			float totalMass = 0;

			foreach (var limb in limbs)
			{
				output += limb.Rigidbody.worldCenterOfMass * limb.Rigidbody.mass;
				totalMass += limb.Rigidbody.mass;
			}

			// Guards the division when every limb has zero mass.
			if (totalMass == 0) { return Vector3.zero; }

			output /= totalMass;

			return output;
		}

		public void OnDrawGizmosBalance()
		{
			if (Hips == null || orientationCube == null)
			{
				return;
			}

			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(GetCenterOfMassWorldPosition(), 0.1f);
		}

		public float GetHeadForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Head.transform.forward, orientationCube.forward);
		}

		public float GetChestForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Chest.transform.forward, orientationCube.forward);
		}

		public float GetWaistForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Waist.transform.forward, orientationCube.forward);
		}

		public float GetHipForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Hips.transform.forward, orientationCube.forward);
		}

		public float GetAverageUpperBodyForwardAlignmentWithCubeForward()
		{
			// The upper-body parts are averaged with equal weight before being compared with a
			// threshold.
			return (GetHeadForwardAlignmentWithCubeForward() + GetChestForwardAlignmentWithCubeForward() + GetWaistForwardAlignmentWithCubeForward() + GetHipForwardAlignmentWithCubeForward()) / 4f;
		}

		public float GetLeftThighForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Left_UpperLeg.transform.forward, orientationCube.forward);
		}

		public float GetRightThighForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Right_UpperLeg.transform.forward, orientationCube.forward);
		}

		public float GetLeftShinForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Left_LowerLeg.transform.forward, orientationCube.forward);
		}

		public float GetRightShinForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Right_LowerLeg.transform.forward, orientationCube.forward);
		}

		public float GetAverageLegsForwardAlignmentWithCubeForward()
		{
			return (GetLeftThighForwardAlignmentWithCubeForward() + GetRightThighForwardAlignmentWithCubeForward() + GetLeftShinForwardAlignmentWithCubeForward() + GetRightShinForwardAlignmentWithCubeForward()) / 4f;
		}

		public float GetLeftFootForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Left_Foot.transform.forward, orientationCube.forward);
		}

		public float GetRightFootForwardAlignmentWithCubeForward()
		{
			return Vector3.Dot(Right_Foot.transform.forward, orientationCube.forward);
		}

		public float GetAverageFeetForwardAlignmentWithCubeForward()
		{
			return (GetLeftFootForwardAlignmentWithCubeForward() + GetRightFootForwardAlignmentWithCubeForward()) / 2f;
		}

		public float GetAverageBodyForwardAlignmentWithCubeForward()
		{
			// An average of three averages, so each foot weighs 1/6 while each torso or leg part
			// weighs 1/12.
			return (GetAverageUpperBodyForwardAlignmentWithCubeForward() + GetAverageLegsForwardAlignmentWithCubeForward() + GetAverageFeetForwardAlignmentWithCubeForward()) / 3f;
		}

		public Vector3 GetTargetPosition()
		{
			// When the room holds both rosters, each agent aims at the hips of the first entry in
			// the opposing roster. Otherwise, and for any other agent name, the target is the
			// arena floor origin plus the training offset.
			if(IsAlbertVSKai() == true)
			{
				if(Agent.AgentName == "Albert")
				{
					return roomController.kais[0].GetHandlerOfType<FightingHandler>().Hips.Rigidbody.position;
				}
				else if (Agent.AgentName == "Kai")
				{
					return roomController.alberts[0].GetHandlerOfType<FightingHandler>().Hips.Rigidbody.position;
				}
			}

			return roomController.currentArenaFloor.transform.position + TargetPositionOffset;
		}

		public float DistanceXZ(Vector3 a, Vector3 b)
		{
			// Convert these to Vector2 before using Vector2.Distance
			Vector2 a_xz = new Vector2(a.x, a.z);
			Vector2 b_xz = new Vector2(b.x, b.z);
			return Vector2.Distance(a_xz, b_xz);
		}

		public float GetCubeDistanceToTheTarget()
		{
			// Measured from the cube's position, which UpdateCenterOrientationCube keeps at the
			// hips.
			return DistanceXZ(orientationCube.transform.position, GetTargetPosition());
		}

		public float GetLeftFootDistanceToTheTarget()
		{
			return DistanceXZ(Left_Foot.Rigidbody.position, GetTargetPosition());
		}

		public float GetRightFootDistanceToTheTarget()
		{
			return DistanceXZ(Right_Foot.Rigidbody.position, GetTargetPosition());
		}

		/// <summary>
		/// Draws the limb in blue, the target in red and a black line between them.
		/// </summary>
		public void OnDrawGizmosLimbDistanceToTarget(HumanoidLimb limb)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(limb.Rigidbody.position, 0.1f);

			Gizmos.color = Color.red;

			var target = GetTargetPosition();
			// The target is lifted to the limb's height so the drawn line shows the same
			// horizontal gap that DistanceXZ measures.
			target.y = limb.Rigidbody.position.y;

			Gizmos.DrawWireSphere(target, 0.1f);

			Gizmos.color = Color.black;
			Gizmos.DrawLine(limb.Rigidbody.position, target);
		}

		/// <summary>
		/// Thresholds for the posture checks. The modifier in each check divides the minimums and
		/// multiplies the maximum distance, so a modifier above 1 loosens every test.
		/// </summary>
		float DesiredChestHeight = 0.6f;
		float DesiredUpperBodyUpAlignmentWithCubeUp = 0.95f;
		float DesiredLegUpAlignmentWithCubeUp = 0.9f;
		float DesiredMinNumFootCornersTouchingGround = 4;
		float DesiredFacingTarget = 0.9f;
		float DesiredMaxDistanceNearTarget = 0.5f;

		public float GetChestHeight()
		{
			// Measured from the chest transform to the arena floor's transform origin.
			return Chest.transform.position.y - roomController.currentArenaFloor.transform.position.y;
		}

		public bool IsUpright(float modifier = 1)
		{
			// used to make Kai easier to stand up since he is a lot shorter
			float modifiedDesiredChestHeight = DesiredChestHeight;
			if(Agent.AgentName == "Kai")
			{
				modifiedDesiredChestHeight = 0.4f;
			}

			// Example: a modifier of 2 lowers the height minimum to 0.3 (0.2 on the shorter
			// branch) and the alignment minimum to 0.475. A modifier of 0 turns both minimums into
			// infinity, so the test fails.
			return GetChestHeight() > modifiedDesiredChestHeight / modifier && GetAverageUpperBodyUpAlignmentWithCubeUp() > DesiredUpperBodyUpAlignmentWithCubeUp / modifier;
		}

		public bool IsStandingUpright(float modifier = 1)
		{
			// With a modifier of 1, at least 4 of the 8 foot corners must hit the ground; a
			// modifier of 2 needs 2.
			return IsUpright(modifier) && GetAverageLegUpAlignmentWithCubeUp() > DesiredLegUpAlignmentWithCubeUp / modifier && OnlyFeetTouchingGround()
				&& GetNumFootCornersTouchingGround() >= DesiredMinNumFootCornersTouchingGround / modifier;
		}

		public bool IsHalfWayFacingTarget()
		{
			// For a single part, 0.5 means within 60 degrees of the cube's forward axis; each of
			// the three averages must pass.
			const float threshold = 0.5f;

			return GetAverageUpperBodyForwardAlignmentWithCubeForward() > threshold &&
				GetAverageLegsForwardAlignmentWithCubeForward() > threshold &&
				GetAverageFeetForwardAlignmentWithCubeForward() > threshold;
		}

		public bool IsFacingTarget(float modifier = 1)
		{
			// The cube faces the target, so forward alignment with the cube measures how squarely
			// the body faces the target.
			return GetAverageUpperBodyForwardAlignmentWithCubeForward() > DesiredFacingTarget / modifier &&
					GetAverageLegsForwardAlignmentWithCubeForward() > DesiredFacingTarget / modifier &&
					GetAverageFeetForwardAlignmentWithCubeForward() > DesiredFacingTarget / modifier;
		}

		public bool IsNearTarget(float modifier = 1)
		{
			// All three horizontal distances must be under 0.5 times the modifier, which is 1.0
			// for a modifier of 2.
			return GetCubeDistanceToTheTarget() < DesiredMaxDistanceNearTarget * modifier &&
				GetLeftFootDistanceToTheTarget() < DesiredMaxDistanceNearTarget * modifier &&
				GetRightFootDistanceToTheTarget() < DesiredMaxDistanceNearTarget * modifier;
		}

		public bool IsStandingUprightAndFacingTarget(float modifier = 1)
		{
			return IsStandingUpright(modifier) && IsFacingTarget(modifier);
		}

		public bool IsStandingUprightAndFacingTargetAndNearTarget(float modifier = 1)
		{
			return IsStandingUpright(modifier) && IsFacingTarget(modifier) && IsNearTarget(modifier);
		}

		private void UpdateCenterOrientationCube()
		{
			// The height difference is zeroed so the cube only yaws and stays level even when the
			// target is above or below the hips.
			Vector3 toTarget = GetTargetPosition() - Hips.transform.position;
			toTarget.y = 0;

			// When the hips sit exactly over the target, identity is used instead of building a
			// rotation from a zero look vector.
			Quaternion newRot =
				toTarget == Vector3.zero ?
				Quaternion.identity :
				Quaternion.LookRotation(toTarget);
			centerOrientationCube.SetPositionAndRotation(Hips.transform.position, newRot);
		}

		bool IsNotArm(HumanoidLimb humanoidLimb)
		{
			// Compares by reference against the six arm fields, and treats null as an arm.
			return humanoidLimb != null && humanoidLimb != Left_UpperArm && humanoidLimb != Right_UpperArm
				&& humanoidLimb != Left_LowerArm && humanoidLimb != Right_LowerArm && humanoidLimb != Left_Hand
				&& humanoidLimb != Right_Hand;
		}

		public bool IsAlbertVSKai()
		{
			// Both rosters must be non-empty; GetTargetPosition then reads the first entry of
			// each.
			return roomController.alberts.Count > 0 &&
				roomController.kais.Count > 0;
		}

		/// <summary>
		/// Re-seeds the four change trackers so the first step of the new episode reports zero
		/// change. It then stores the reward totals as display text, sends and clears both
		/// trackers, and reloads the training parameters and offset.
		/// </summary>
		public void OnReset()
		{
			ChangeInCubeDistanceToTheTarget.Reset(GetCubeDistanceToTheTarget());
			ChangeInDistanceBetweenTheFeet.Reset(GetDistanceBetweenFeet());
			ChangeInLeftFootDistanceToTheTarget.Reset(GetLeftFootDistanceToTheTarget());
			ChangeInRightFootDistanceToTheTarget.Reset(GetRightFootDistanceToTheTarget());

			// --- Update TotalRewardTracker
			{
				// The text is built before ResetTracker runs, so it holds the finished episode's
				// totals.
				lastEpisodeTotalRewards = "Cumulative Reward: " + totalRewardTracker.GetCumulativeReward() + "\n";
				lastEpisodeTotalRewards += totalRewardTracker.GetRewardTotalsString(true, true);

				totalRewardTracker.SendTotalRewardsToTensorboard(Agent);
				totalRewardTracker.ResetTracker();
			}

			// --- Custom Data
			{
				agentCustomDataTracker.SendCustomDataToTensorboard(Agent);
				agentCustomDataTracker.ResetCustomData();
			}

			TrainingStageOnReset();
		}

		/// <summary>
		/// The order here matters. Muscle ratios and friction come from the current joint
		/// strengths. The cube moves before the cube-space data that depends on it. The training
		/// offset is updated last, so it first affects the target in the next step.
		/// </summary>
		public override void HandleFixedUpdate()
		{
			HandleMuscleFixedUpdate();
			HandleFootFrictionFixedUpdate();

			UpdateCenterOrientationCube();
			UpdateObservationData();

			agentCustomDataTracker.HandleFixedUpdateCustomDataCalculation();
			TrainingStageFixedUpdate();
		}

		void UpdateObservationData()
		{
			// The rig's average velocity, rotated into the cube frame.
			AverageLimbVelocityInCubeWorldSpace = orientationCube.transform.InverseTransformDirection(rig.AvgVelocity);

			CubeDistanceToTheTarget = GetCubeDistanceToTheTarget();
			ChangeInCubeDistanceToTheTarget.Update(CubeDistanceToTheTarget);

			LeftFootDistanceToTheTarget = GetLeftFootDistanceToTheTarget();
			ChangeInLeftFootDistanceToTheTarget.Update(LeftFootDistanceToTheTarget);

			RightFootDistanceToTheTarget = GetRightFootDistanceToTheTarget();
			ChangeInRightFootDistanceToTheTarget.Update(RightFootDistanceToTheTarget);

			DistanceBetweenTheFeet = GetDistanceBetweenFeet();
			ChangeInDistanceBetweenTheFeet.Update(DistanceBetweenTheFeet);

			// Each LimbData entry reads the cube pose set just before this loop.
			foreach (var limbData in AllLimbData)
			{
				limbData.UpdateData(Agent);
			}
		}

		public override void AddObservation(VectorSensor sensor)
		{
			// Writes 11 handler values (3 for the velocity plus eight distances and deltas), then
			// the per-limb blocks in AllLimbData order, then 38 muscle ratios, 8 foot-corner flags
			// and 2 friction ratios. Changing any of these counts changes the length of the vector
			// the agent sees.
			sensor.AddObservation(AverageLimbVelocityInCubeWorldSpace);

			sensor.AddObservation(CubeDistanceToTheTarget);
			sensor.AddObservation(ChangeInCubeDistanceToTheTarget.changeInValue);

			sensor.AddObservation(LeftFootDistanceToTheTarget);
			sensor.AddObservation(ChangeInLeftFootDistanceToTheTarget.changeInValue);

			sensor.AddObservation(RightFootDistanceToTheTarget);
			sensor.AddObservation(ChangeInRightFootDistanceToTheTarget.changeInValue);

			sensor.AddObservation(DistanceBetweenTheFeet);
			sensor.AddObservation(ChangeInDistanceBetweenTheFeet.changeInValue);

			foreach (var limbData in AllLimbData)
			{
				limbData.AddObservation(sensor);
			}

			AddMuscleObservations(sensor);
			AddFootCornersObservations(sensor);
			AddFootFrictionObservations(sensor);
		}

		/// <summary>
		/// Text dump of the handler-level values only; the limb, muscle, foot-corner and friction
		/// blocks have their own string methods.
		/// </summary>
		public string GetObservationsAsString()
		{
			string output = "";

			output += "<b>Agent Observations</b>\n";

			output += "Average Limb Velocity In Cube World Space: " + AverageLimbVelocityInCubeWorldSpace + "\n";
			output += "\n";

			output += "Distance To The Target: " + CubeDistanceToTheTarget + "\n";
			output += "Change In Distance To The Target: " + ChangeInCubeDistanceToTheTarget.changeInValue + "\n";
			output += "\n";

			output += "Left Foot Distance To The Target: " + LeftFootDistanceToTheTarget + "\n";
			output += "Change In Left Foot Distance To The Target: " + ChangeInLeftFootDistanceToTheTarget.changeInValue + "\n";
			output += "\n";

			output += "Right Foot Distance To The Target: " + RightFootDistanceToTheTarget + "\n";
			output += "Change In Right Foot Distance To The Target: " + ChangeInRightFootDistanceToTheTarget.changeInValue + "\n";
			output += "\n";

			output += "Distance Between The Feet: " + DistanceBetweenTheFeet + "\n";
			output += "Change In Distance Between The Feet: " + ChangeInDistanceBetweenTheFeet.changeInValue + "\n";
			output += "\n";

			return output;
		}

		/// <summary>
		/// Delegates to the reward tracker, passing biggestFirst through.
		/// </summary>
		public string GetRewardsAsString(bool biggestFirst = true)
		{
			string output = "";

			output += totalRewardTracker.GetRewardTotalsString(biggestFirst, true);
			output += "\n";

			return output;
		}

		/// <summary>
		/// Colors each limb by its current SetJointDampen divided by the highest SetHighJointDampen
		/// among all limbs, drawing a sphere up to 0.1 at the limb's center of mass.
		/// </summary>
		public void OnDrawGizmosJointDampeningValues(Color defaultColor = default, Color dampenColor = default)
		{
			if (Hips == null || orientationCube == null)
			{
				return;
			}

			if (defaultColor == default)
			{
				defaultColor = Color.white;
			}

			if (dampenColor == default)
			{
				dampenColor = Color.red;
			}

			float maxSetDampening = 0;
			foreach (var limb in limbs)
			{
				if (limb.SetHighJointDampen > maxSetDampening)
				{
					maxSetDampening = limb.SetHighJointDampen;
				}
			}

			foreach (var limb in limbs)
			{
				var ratio = limb.SetJointDampen / maxSetDampening;

				Gizmos.color = Color.Lerp(Color.white, dampenColor, ratio);
				var size = Mathf.Lerp(0, 0.1f, ratio);

				Gizmos.DrawWireSphere(limb.Rigidbody.worldCenterOfMass, size);
			}
		}

		/// <summary>
		/// Uses each limb's own SetJointDampenRatio directly, with sphere size growing to 0.1 at a
		/// ratio of 1.
		/// </summary>
		public void OnDrawGizmosJointDampeningRatios(Color defaultColor = default, Color dampenColor = default)
		{
			if (Hips == null || orientationCube == null)
			{
				return;
			}

			if (defaultColor == default)
			{
				defaultColor = Color.white;
			}

			if (dampenColor == default)
			{
				dampenColor = Color.red;
			}

			float maxSetDampening = 0;
			foreach (var limb in limbs)
			{
				if (limb.SetHighJointDampen > maxSetDampening)
				{
					maxSetDampening = limb.SetHighJointDampen;
				}
			}

			foreach (var limb in limbs)
			{
				var ratio = limb.SetJointDampenRatio;

				Gizmos.color = Color.Lerp(Color.white, dampenColor, ratio);
				var size = Mathf.Lerp(0, 0.1f, ratio);

				Gizmos.DrawWireSphere(limb.Rigidbody.worldCenterOfMass, size);
			}
		}
	}
}
