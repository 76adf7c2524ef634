/*
 * Tracks a fatigue level for one humanoid limb. Strength actions add effort scaled by the rig's
 * total mass, and hits by non-foot limbs on ground, wall or obstacle tags add more through a
 * negative reward factor. Each physics step decays the value, clamps it to 0 to maxFatigue and
 * records the velocity that the next collision uses. The collision handler is subscribed in Start
 * and removed in OnDisable; optional debug tinting colours the mesh by fatigue.
 */
using UnityEngine;

namespace GALVOTIA.Agent.Humanoid {
	public class LimbFatigue : MonoBehaviour {
		[SerializeField] private float fatigueDecayMultiplier = 1;
		[SerializeField] private float maxFatigue = 100f;
		public bool Debug_FatigueInPlayMode;

		private AgentRigHumanoid rig;
		private HumanoidLimb _limb;
		/// <summary>
		/// Fetched on first access. Start's access sets _limb, which HandleCollision later reads
		/// directly.
		/// </summary>
		public HumanoidLimb Limb => _limb ??= GetComponent<HumanoidLimb>();

		private Rigidbody _rb;
		public Vector3 PrevVelocity { get; private set; }

		private float _fatigue;
		public float Fatigue => _fatigue;

		[SerializeField] private float _rewardLimbHit = -0.02f;

		private void Awake() {
			_rb = GetComponent<Rigidbody>();
			rig = GetComponentInParent<AgentRigHumanoid>();
		}

		private void Start() {
			Limb.OnLimbCollisionEnter += HandleCollision;
		}

		private void OnDisable() {
			Limb.OnLimbCollisionEnter -= HandleCollision;
		}

		private void OnValidate() {
			if (Limb == null) {
				Debug.LogError("Humanoid Rig: LimbFatigue needs to be on a gameobject with a humanoid limb!");
			}
		}

		public void ResetFatigue() {
			// Resets to a small random value between 0 and 0.2 rather than exactly zero.
			_fatigue = Random.Range(0f, 0.2f);
		}

		private void FixedUpdate() {
			var decayRate = Time.fixedDeltaTime * fatigueDecayMultiplier;

			// With a fixed step of 0.02 and a multiplier of 1, fatigue is multiplied by 0.98 each
			// step. Clamp01 keeps the factor from going negative when decayRate exceeds 1.
			_fatigue *= Mathf.Clamp01(1 - decayRate);

			if (_fatigue > 1e3f) {
				Debug.LogWarning($"Fatigue explosion on {name}: {_fatigue}");
			}

			_fatigue = Mathf.Clamp(_fatigue, 0f, maxFatigue);

			// Mathf.Clamp passes NaN through unchanged, so this check still catches it after
			// clamping.
			if (float.IsNaN(_fatigue)) {
				Debug.LogError("Fatigue is NaN on " + name + "! Resetting to 0.");
				_fatigue = 0f;
				return; // skip further fatigue calcs this frame
			}

			// Stored at the end of each step, so a collision callback sees the velocity from
			// before the impact changed it.
			PrevVelocity = _rb.linearVelocity;

			if (Debug_FatigueInPlayMode) {
				DoDebug_FatigueInPlayMode();
			}
		}

		// This could even be gradual based on force
		public void UpdateFatigueFromStrength(float actionValueInput) {
			float mass = Limb.Rig.TotalMass;

			if (float.IsNaN(actionValueInput)) {
				Debug.LogWarning("Invalid actionValueInput (NaN) on " + name + "!");
				return;
			}

			if (mass <= Mathf.Epsilon) {
				Debug.LogError($"Agent mass is invalid ({mass}) on {name}!");
				return;
			}

			// Effort grows with the square of the input. For example, 0.5 on a rig of total mass
			// 60 adds 0.25 × 3 / 60 = 0.0125.
			var effort = (actionValueInput * actionValueInput * 3f) / mass;
			_fatigue += effort;
		}

		private void HandleCollision(HumanoidLimb limb, Collision collision) {
			if (_limb.LimbType == LimbType.Foot) return;

			var tag = collision.gameObject.tag;

			var isGround = tag == "ground";
			var isWall = tag == "wall";
			var isObstacle = tag == "obstacle";

			if (!isWall && !isGround && !isObstacle) return;

			// _rewardLimbHit is negative, so the product is negative and subtracting it raises
			// fatigue. For example, squared speed 4, mass 2 and -0.02 give -0.16, so fatigue rises
			// by 0.16.
			var collisionMomentum =
				PrevVelocity.sqrMagnitude *
				_rb.mass *
				_rewardLimbHit;

			_fatigue -= collisionMomentum;
		}

		private void DoDebug_FatigueInPlayMode() {
			var meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer == null) return;

			var normalizedFatigue = Mathf.InverseLerp(0f, maxFatigue, _fatigue);

			var grad = GetComponentInParent<AgentRigHumanoid>().debug_fatigueGradient;
			var color = grad.Evaluate(normalizedFatigue);

			meshRenderer.material.SetColor("_BaseColor", color);
		}

		public Color GetFatigueColor() {
			var normalizedFatigue = Mathf.InverseLerp(0f, maxFatigue, _fatigue);
			// Uses the rig cached in Awake, whereas the debug tint looks the rig up again on each
			// call.
			return rig.debug_fatigueGradient.Evaluate(normalizedFatigue);
		}
	}
}
