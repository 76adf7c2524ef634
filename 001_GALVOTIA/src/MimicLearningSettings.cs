using System;
using UnityEngine;

/// <summary>
/// Scene-wide settings of mimic learning, kept on the RoomManager
/// (RoomManager.GlobalMimicLearningSettings). Each agent's MimicLearning copies TrainingFolder and
/// AttemptsPerModel when the agent initializes.
/// </summary>
[Serializable]
public class MimicLearningSettings
{
    [Tooltip("Agents switch through the trained models of TrainingFolder, one model per AttemptsPerModel attempts.")]
    public bool EnableMimicLearning;

    [Tooltip("Stops play mode after the last model has had its attempts.")]
    public bool EndAfterLastMimicLearning;

    [Tooltip("Folder beside the scene that holds one subfolder of models per agent name.")]
    public string TrainingFolder = "";

    public int AttemptsPerModel = 1;
}
