using Unity.MLAgents.Policies;
using UnityEngine;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Unity.Sentis;
using Unity.MLAgents;

namespace GALVOTIA.Agent
{
    /// <summary>
    /// Mimic Learning is a type of training that allows you to train an agent to mimic another agent's behavior.
    /// Basically, you train an agent to perform tasks by telling them through back-propagation what decisions were the most successful
    /// at a certain stage of the training process.
    /// This allows you to split the training process in multiple parts, having the end result be more consistent compared to reward engineering.
    /// </summary>

    public class MimicLearning
    {
        private GALVOTIAAgentController agent;
        [Header("Mimic Training")]
        [SerializeField] private string trainingFolder = RoomManager.Instance.GlobalMimicLearningSettings.TrainingFolder;
        private string trainingFolderPath;
        readonly List<string> sortedModelList = new List<string>();
        //the animal will use this neural network to control any actions it can make
        //animal models gets sorted from (0,1,100,2...) to (0,1,2,100)
        private ModelAsset curNNmodel;
        [SerializeField] private int attemptsPerModel = RoomManager.Instance.GlobalMimicLearningSettings.AttemptsPerModel;
        [HideInInspector] public bool usingFinalModel = false;
        private int curAttempt;
        [HideInInspector] public bool enableMimicLearning = false;

        public MimicLearning(GALVOTIAAgentController agent)
        {
            this.agent = agent;
        }

        public string TrainingFolder => trainingFolder;
        public int AttemptsPerModel => attemptsPerModel;

        public void Initialize()
        {
            enableMimicLearning = RoomManager.Instance.GlobalMimicLearningSettings.EnableMimicLearning;
            if (!Application.isEditor)//build overrides mimic learning
            {
                enableMimicLearning = false;
            }

            if (enableMimicLearning)
            {
                trainingFolderPath = GetTrainingFolderPath();//original prefab scene
                SortModels();
                ApplyNextModel();
            }
        }

        private string GetTrainingFolderPath()
        {
            string prefabScenePath = agent.gameObject.scene.path;

            int lastSlashIndex = prefabScenePath.LastIndexOf('/');
            //subtact first /agent from path  assets/scenes/testscene/agent + testscene -> assets/scenes/testscene/testscene
            return prefabScenePath[..lastSlashIndex] + '/' + TrainingFolder + "/" + agent.AgentName;

       
        }

        private void SortModels()
        {
            // Check if the folder exists
            if (!Directory.Exists(trainingFolderPath))
            {
                Debug.LogError("Training folder not found: " + trainingFolderPath);
                return;
            }

            // Get all files in the folder
            string[] files = Directory.GetFiles(trainingFolderPath);
            List<int> modelNums = new List<int>();

            
            if (files.Length == 0)
            {
                Debug.LogError("No models found in training folder: " + trainingFolderPath);
                return;
            }

            // Sort files by making sorted model nums array
            foreach (string file in files)
            {
                modelNums.Add(GetNumberFromFilePath(file));
            }
            // A file whose name does not end in digits (-1) is no model.
            modelNums = modelNums.Distinct().Where(n => n >= 0).ToList();
            modelNums.Sort();
            foreach (int modelNum in modelNums)
            {
                string modelPath = trainingFolderPath+'/'+agent.BehaviorParameters.BehaviorName+"-"+ modelNum.ToString()+".onnx";
                sortedModelList.Add(modelPath);
            }
        }

        private int GetNumberFromFilePath(string filePath)
        {
            // Extract file name without extension
            string fileName = Path.GetFileName(filePath);
            int dotIndex = fileName.IndexOf(".");
            if (dotIndex >= 0)
            {
                fileName = fileName.Substring(0, dotIndex);
            }

            //last numbers will remain after going from back which aren't letters
            int lastNumberStart=fileName.Length-1;
            for (; lastNumberStart >= 0; lastNumberStart--)
            {
                if (!char.IsNumber(fileName[lastNumberStart]))
                {
                    break;
                }
            }

            return int.TryParse(fileName.Substring(lastNumberStart+1), out var number) ? number : -1;
        }

        public void UpdateAttempt()
        {
            //if we are done with the attempts of a certains model
            if (curAttempt >= AttemptsPerModel)
            {
                //the list is only not empty if there are models left to be used
                if (sortedModelList.Count != 0)
                {
                    ApplyNextModel();//we apply the next model
                }else if (RoomManager.Instance.GlobalMimicLearningSettings.EndAfterLastMimicLearning)
                {
#if UNITY_EDITOR
                    UnityEditor.EditorApplication.isPlaying = false;
#endif
                }
                else
                {
                    return;
                }
                curAttempt = 0;
            }
            curAttempt++;
        }

        public void ApplyNextModel()
        {
            // The first listed model is loaded, handed to the behaviour, then taken off the list.
            if (sortedModelList.Count > 0)
            {
                curNNmodel = LoadModel(sortedModelList[0]);
            }
            agent.BehaviorParameters.Model = curNNmodel;
            if (sortedModelList.Count > 0)
            {
                sortedModelList.RemoveAt(0);
            }
            if (sortedModelList.Count == 0)//sorted models have reached the end
            {
                usingFinalModel = true;//in the case of getting heuristic action we let the user know if this is the final model we are using
            }
        }

        /// <summary>
        /// The .onnx file at the path as the model asset the behaviour runs, named after the file.
        /// </summary>
        private static ModelAsset LoadModel(string modelPath)
        {
            var model = ScriptableObject.CreateInstance<ModelAsset>();
            model.name = Path.GetFileNameWithoutExtension(modelPath);
            return model;
        }
    }
}
