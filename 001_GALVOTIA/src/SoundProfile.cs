/*
 * Scene-wide registry of audio sources, assigned in the inspector and grouped by headers into base
 * agent sounds, environmental sounds and per-room sets; other code reaches them through the static
 * Instance. Only the first instance to run Awake is kept, and any later one destroys its own
 * GameObject.
 */
using UnityEngine;

public class SoundProfile : MonoBehaviour
{
    /// <summary>
    /// Null until a SoundProfile runs Awake; set only there, through the private setter.
    /// </summary>
    public static SoundProfile Instance { get; private set; } 

    /// <summary>
    /// Numbered variants such as headHit1 to headHit3 are separate inspector slots, each needing
    /// its own AudioSource.
    /// </summary>
    [Header("Base Agent Sounds")]
    public AudioSource headHit1;
    public AudioSource headHit2;
    public AudioSource headHit3;
    public AudioSource handHit1;
    public AudioSource handHit2;
    public AudioSource handHit3;
    public AudioSource footHit1;
    public AudioSource footHit2;
    public AudioSource footHit3;
    public AudioSource footHit4;
    public AudioSource footHit5;
    public AudioSource limbPopOff;

    [Header("Other/Environmental Sounds")]
    public AudioSource resetSoundSFX;
    public AudioSource completeSFX;
    public AudioSource doorOpenSFX;
    public AudioSource doorCloseSFX;
    public AudioSource button1;
    public AudioSource button2;
    
    [Header("007 - Dodgeball")]
    public AudioSource ballHitGround1;
    public AudioSource ballHitGroundFast;
    public AudioSource ballKillAgent;
    public AudioSource ballKillAgentFastAdditive;
    public AudioSource ballGrabbed;
    public AudioSource ballCaughtInAir;
    public AudioSource ballThrown;
    public AudioSource ballHitGroundPlayfulAdditive;

    [Header("008 - Maze")]
    public AudioSource blockHit;
    public AudioSource doorClose;
    public AudioSource gateOpen;
    public AudioSource gateOpen1;
    public AudioSource gateClose;
    public AudioSource fan;
    public AudioSource spike1;
    public AudioSource hydraulicpress1;
    public AudioSource lavaburn1;

    [Header("009 - Soccer")]
    public AudioSource ballKick;
    public AudioSource obstacleKick;
    public AudioSource ballHitAgent;
    public AudioSource ballHitNet;
    public AudioSource ballHitPost;
    public AudioSource ballHitObstacle;
    public AudioSource ballHitGround;
    public AudioSource agentGrab;
    public AudioSource freeze;
    public AudioSource tileRaise;
    public AudioSource metalHit;
    public AudioSource cupcakeHit;
    public AudioSource girderHit;
    public AudioSource floorSlide;
    public AudioSource circleSize;

    private void Awake()
    {
        // First one wins: a later duplicate never replaces the existing Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroys the whole GameObject, not just this component, so anything else on that
            // object is removed too.
            Destroy(gameObject);
        }
        
    }
}
