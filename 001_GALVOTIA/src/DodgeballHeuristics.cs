/*
 * Turns player input into ML-Agents heuristic actions for dodgeball. Input callbacks and the
 * optional slider store the latest jump X and grab state in fields, and ApplyHeuristics copies
 * them into the action buffer at the configured indices whenever heuristics are requested.
 */
using GALVOTIA;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DodgeballHeuristics : CustomHeuristics
{
    private HeuristicActions ha;
    [SerializeField]
    private float x;

    [SerializeField]
    private int xContinuousIndex;

    //Discrete Actions
    [SerializeField]
    private int grabDiscreteIndex;
    private int grabValue = 0;
    [SerializeField]
    private int throwIndex;
    private int throwValue = 0;

    [SerializeField] private Slider xSlider;

    private void OnEnable()
    {
        // A fresh input action set is built on each enable. Grab stays 1 only while its button is
        // held, because started sets it and canceled clears it.
        ha = new HeuristicActions();
        ha._008Dodgeball.JumpX.performed += OnJumpX;
        ha._008Dodgeball.Grab.started += context => { grabValue = 1; };
        ha._008Dodgeball.Grab.canceled += context => { grabValue = 0;};
        ha._008Dodgeball.Release.started += context => { throwValue = 1; };
        ha._008Dodgeball.Release.canceled += context => { throwValue = 0;};
        ha.Enable();

        // Dragging the slider writes x directly, so the slider and the JumpX action share one
        // value.
        xSlider?.onValueChanged.AddListener((value) => { x = value; });
    }

    private void OnDisable()
    {
        ha.Disable();
    }

    private void OnJumpX(InputAction.CallbackContext context)
    {
        x = context.ReadValue<float>();
        xSlider.value = x;
        Debug.Log($"Heuristics X: {x}");
    }

    private void OnGrab(InputAction.CallbackContext context)
    {
        grabValue = (int)context.ReadValue<float>();
        Debug.Log($"grab value {grabValue}"  );
    }
    
    private void OnRelease(InputAction.CallbackContext context)
    {
        throwValue = (int)context.ReadValue<float>();
    }

    public override void ApplyHeuristics(in ActionBuffers actionsOut)
    {
        var continuousAction = actionsOut.ContinuousActions;
        // Both indices have to fall inside the agent's continuous and discrete action sizes, or
        // indexing the buffer throws.
        continuousAction[xContinuousIndex] = x;

        var discreteActions = actionsOut.DiscreteActions;
        discreteActions[grabDiscreteIndex] = grabValue;
    }
}
