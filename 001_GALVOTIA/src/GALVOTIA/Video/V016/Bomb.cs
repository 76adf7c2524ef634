using UnityEngine;
using DG.Tweening;
using GALVOTIA.Agent.Humanoid;

namespace GALVOTIA.Video.V016{
/// <summary>
/// Bomb that follows an agent's attach point each physics step and, while recording, blinks and
/// darkens as the shared countdown runs out.
/// </summary>
public class Bomb : MonoBehaviour
{
    public BombAgentHandler   AgentCurrentlyAttachedTo;

    private BombManager bombManager;
    
    [SerializeField] private float timeLeftToStartBlinkingAt = 2f;  // Time when blinking should start
    [SerializeField] private float blinkingMinInterval = 0.1f;                 // Final blink interval (fast blinking)
    [SerializeField] private float blinkingMaxInterval = .5f;                // Initial blink interval (slow blinking)
    
    [Header("VFX - Transfer Settings")]
    public float TimeToTransfer = .5f;
    [SerializeField] private float attachTweenDuration = .3f;
    private float timeAttachedToAgent = 0;

    [Header("VFX - Blinking Light Settings")]
    [SerializeField] private Light blinkingLight;
    
    private Vector3 initialSize;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private Renderer meshRenderer;

    void Start()
    {
        meshRenderer = GetComponent<Renderer>();
        
        bombManager = GetComponentInParent<BombManager>();
        initialSize = transform.localScale;
        initialPosition = transform.position;  // Store the original position
        initialRotation = transform.rotation;  // Store the original rotation
    }

    public bool IsAbleToBeTransferred()
    {
        // Counts time since the last attach; with the default 0.5 s, a bomb cannot pass on again
        // within half a second of being attached.
        return timeAttachedToAgent > TimeToTransfer;
    }

    public void Detatch()
    {
        // Kills any running move or rotate tween so a pending OnComplete cannot reattach the bomb
        // after the reset.
        transform.DOKill();
        AgentCurrentlyAttachedTo = null;
    }
    
    public void ResetToInitialPosition()
    {
        transform.position = initialPosition;
        transform.rotation = initialRotation;
    }
    
    public void AttachToAgent(BombAgentHandler agent)
    {
        timeAttachedToAgent = 0;
        Transform bombAttachPoint = agent.GetBombAttachPoint();
        
        Vector3 targetPosition = bombAttachPoint.position;
        Quaternion targetRotation = bombAttachPoint.rotation;

        // The holder is cleared when the move starts so FixedUpdate stops snapping the bomb to the
        // old agent while it flies over.
        transform.DOMove(targetPosition, attachTweenDuration)
                 .OnStart(() => { AgentCurrentlyAttachedTo = null; })
                 .SetEase(Ease.OutQuad);

        transform.DORotateQuaternion(targetRotation, attachTweenDuration)
                 .SetEase(Ease.OutQuad)
                 .OnComplete(() => { 
                     // The new holder is set only when the rotation tween completes, so for
                     // attachTweenDuration the bomb belongs to nobody.
                     AgentCurrentlyAttachedTo = agent; 
                     transform.localScale = initialSize;
                 });
    }

    public void Explode()
    {
        if (AgentCurrentlyAttachedTo != null)
        {
            // The agent is killed in both modes; only the limb explosion effect is left out during
            // training.
            AgentCurrentlyAttachedTo.agent.KillAgent();

            AgentRigHumanoid rig = AgentCurrentlyAttachedTo.agent.Rig as AgentRigHumanoid;
            if (SessionType.IsTraining){ 
                return;
            }
            rig?.ExplodeAllLimbs();
        }
    }

    private void FixedUpdate()
    {
        // This timer keeps growing until the next attach sets it back to zero.
        timeAttachedToAgent+= Time.fixedDeltaTime;
        if(AgentCurrentlyAttachedTo)
        {
            transform.SetPositionAndRotation(AgentCurrentlyAttachedTo.GetBombAttachPoint().position,
                                             AgentCurrentlyAttachedTo.GetBombAttachPoint().rotation);
        }
        if(SessionType.IsRecording)
        {
            HandleBlinkingLight();
            HandleMeshTurningRed(); 
        }
    }

    private void HandleMeshTurningRed()
    {
        if (bombManager && blinkingLight)
        {
            float timeLeft = bombManager.timeLeft;
            if (timeLeft < timeLeftToStartBlinkingAt)
            {
                // Goes from 1 at the blinking threshold to 0 at zero, so red fades to black; e.g.
                // 1 s left with a 2 s threshold gives 0.5.
                float blinkingProgress = Mathf.Clamp01(timeLeft / timeLeftToStartBlinkingAt);
                
                Color blinkingColor = new Color(blinkingProgress, 0, 0);
                meshRenderer.material.color = blinkingColor;
            }
        }
    }
    
    private void HandleBlinkingLight()
    {
        if (bombManager && blinkingLight)
        {
            // Get the time left until the bomb explodes
            float timeLeft = bombManager.timeLeft;

            // Only begin blinking if the remaining time is less than the configured threshold
            if (timeLeft < timeLeftToStartBlinkingAt)
            {
                // Interpolate the blinking interval so it gradually speeds up as the bomb approaches 0 seconds
                float t = 1 - (timeLeft / timeLeftToStartBlinkingAt); // t goes from 0 (at start of blinking) to 1 (near bomb explosion)
                // Interval shrinks from the max to the min; with defaults, 1 s left gives t = 0.5
                // and an interval of 0.3 s.
                float currentBlinkInterval = Mathf.Lerp(blinkingMaxInterval, blinkingMinInterval, t);

                // Use a sine wave to control the intensity for a smooth blink
                float intensity = Mathf.Sin((Time.time / currentBlinkInterval) * Mathf.PI); 
                // The sine is positive for one interval and negative for the next, so the light is
                // on for one interval and off for the next.
                blinkingLight.enabled = intensity > 0;
            }
            else
            {
                // If not close to explosion, keep the light on by default
                blinkingLight.enabled = true;
            }
        }
    }
}
}
