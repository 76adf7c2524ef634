/*
 * Swaps a killed agent's body for loose debris during recording and hides the body during
 * training. Everything is restored when the agent resets. Initialize subscribes to the agent's
 * kill and reset events, and OnDisable removes those subscriptions. ExplodeAgent turns on the
 * debris holder, gives each piece the rig's velocity and hides the body. ResetExplosion shows the
 * body again and returns the debris to its starting pose at the rig. Agent.isDead and IsExploded
 * carry the state between these paths.
 */
using System.Collections.Generic;
using GALVOTIA;
using UnityEngine;
using GALVOTIA.Agent;
using GALVOTIA.Modules;
using Sirenix.Utilities;

//This changes the agent's model from the colored humanoid to a group of cubes if the agent is killed during the recording phase.
public class ExplodeController : Module
{
    public List<GameObject> agentPartsToHide;
    public GameObject allDebris;
    BoxCollider agentCollider;
    DebrisScript[] debrisList;
    AgentRigSimple simpleRig;
    Rigidbody rb;
    public bool IsExploded { get; private set; }

    protected override ModuleType GetModuleType() => ModuleType.Agent;

    protected override void Initialize()
    {
        base.Initialize();
        Agent.OnAgentKilled += HandleAgentKilled;
        Agent.OnAgentReset += ResetExplosion;
        if (Agent.Rig is AgentRigSimple)
        {
            simpleRig = Agent.Rig as AgentRigSimple;
            rb = simpleRig.Rb;
        }

        debrisList = GetComponentsInChildren<DebrisScript>(true);
    }

    void OnDisable()
    {
        if (Agent == null) return;
        Agent.OnAgentKilled -= HandleAgentKilled;
        Agent.OnAgentReset -= ResetExplosion;
    }

    public void HandleAgentKilled()
    {
        // Repeated kill events stop here, so each death is handled once until ResetExplosion
        // clears isDead.
        if (Agent.isDead) return;

        Agent.isDead = true;

        if (SessionType.IsRecording && !IsExploded)
        {
            ExplodeAgent();
            return;
        }

        if (SessionType.IsTraining)
        {
            RemoveAgentFromTraining();
        }
    }

    public void RemoveAgentFromTraining()
    {
        HideAgentBody();
    }

    public void ExplodeAgent()
    {
        if (!SessionType.IsRecording)
        {
            return;
        }

        if (!Agent.IsCube)
        {
            return;
        }

        // Explosion also needs the simple rig's Rigidbody, whose velocity is copied to the debris
        // below.
        if (!rb)
        {
            return;
        }

        Agent.PlayRandomSoundEffect("hand");

        allDebris.SetActive(true);

        foreach (DebrisScript d in GetComponentsInChildren<DebrisScript>())
        {
            if (d.rb == null)
            {
                d.rb = d.GetComponent<Rigidbody>();
            }

            // Each piece starts with the body's velocity, so the debris carries on the agent's
            // motion.
            d.rb.linearVelocity = simpleRig.Rb.linearVelocity;
        }

        HideAgentBody();
        IsExploded = true;
    }

    private void HideAgentBody()
    {
        foreach (GameObject child in agentPartsToHide)
        {
            // The ground detector and the interaction trigger stay active with only their
            // BoxCollider turned off, so their scripts keep running. Every other listed part is
            // deactivated.
            if (child.GetComponent<DetectGroundedController>())
            {
                child.GetComponent<BoxCollider>().enabled = false;
            }
            else if (child.GetComponent<AgentInteractionTrigger>())
            {
                child.GetComponent<BoxCollider>().enabled = false;
            }
            else if (child != null)
            {
                child.SetActive(false);
            }
        }

        // simpleRig and rb are set only for AgentRigSimple rigs; other rigs keep their body.
        if (simpleRig)
        {
            simpleRig.Collider.enabled = false;
            rb.isKinematic = true;
        }
        Agent.Helper.DisableAgent();
    }

    public void ResetExplosion()
    {
        // The reset is skipped until the rig reports Initialized, and isDead stays set until then.
        if (!Agent.Rig.Initialized)
        {
            return;
        }

        Agent.isDead = false;
        IsExploded = false;

        if (agentPartsToHide.IsNullOrEmpty())
        {
            Debug.Log("ExplodeController doesn't have anything to hide.", this);
        }

        foreach (GameObject child in agentPartsToHide)
        {
            if (child.GetComponent<DetectGroundedController>())
            {
                child.GetComponent<BoxCollider>().enabled = true;
            }
            else if (child.GetComponent<AgentInteractionTrigger>())
            {
                child.GetComponent<BoxCollider>().enabled = true;
            }
            else if (child != null)
            {
                child.SetActive(true);
            }
        }

        if (simpleRig)
        {
            simpleRig.Collider.enabled = true;
            rb.isKinematic = false;
        }

        foreach (DebrisScript d in GetComponentsInChildren<DebrisScript>())
        {
            d.ResetDebris();
        }

        // The debris has just been put back to its local spawn poses, so moving the holder to the
        // rig's pose makes the next explosion start where the agent stands.
        allDebris.transform.SetPositionAndRotation(Agent.Rig.transform.position, Agent.Rig.transform.rotation);

        allDebris.SetActive(false);
    }

    /// <summary>
    /// Fills rb on every child DebrisScript, inactive children included, from that piece's own
    /// GameObject.
    /// </summary>
    void Odin_DebugSetAllChildDebrisRefs()
    {
        foreach (var d in GetComponentsInChildren<DebrisScript>(true))
        {
            d.rb = d.GetComponent<Rigidbody>();
        }
    }
}
