/*
 * When the training parameter --server_record_training equals "true", records the screen for the
 * configured number of seconds as numbered PNG files under persistentDataPath/ScreenRecorder, then
 * quits the application. Start reads the parameters, and StartServerRecording fixes the frame rate
 * at 50 with vSync off and starts a coroutine that captures one frame per rendered frame.
 */
using System.Collections;
using System.IO;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ServerRecorder : MonoBehaviour
{
    private readonly int frameRate = 50;
    string serverRecordTraining = "false";
    string serverRecordOnnxPath = "";
    string serverRecordDuration = "10";
    private int maxFrames;
    

    private Texture2D readTexture;
    private string savePath;
    private int frameNumber = 0;
    private bool recordingStarted = false;
    
    public GALVOTIAAgentController serverRecorderAgent;

    void Start()
    {
        serverRecordTraining = GALVOTIA.TrainingServer.TrainingParams.GetEnvironmentParameter("--server_record_training");
        serverRecordOnnxPath = GALVOTIA.TrainingServer.TrainingParams.GetEnvironmentParameter("--server_record_onnx");
        serverRecordDuration = GALVOTIA.TrainingServer.TrainingParams.GetEnvironmentParameter("--server_record_duration");
        
        if (serverRecordTraining == "true")
        {
            Debug.Log("STARTING TO SERVER RECORD -----------------------------------");
            // Duration must parse as a whole number of seconds; int.Parse throws on anything else.
            StartServerRecording(int.Parse(serverRecordDuration));
        }
    }
    
    private void StartServerRecording(int duration)
    {
        if (recordingStarted) return;
        recordingStarted = true;

        Application.targetFrameRate = frameRate;
        QualitySettings.vSyncCount = 0;
        // Frames, not seconds: a duration of 10 gives 500 frames, written frame0000.png to
        // frame0499.png.
        maxFrames = frameRate * duration;

        savePath = Application.persistentDataPath + "/ScreenRecorder";
        Debug.Log("Recorder save path: " + savePath);

        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }

        var cam = GetComponent<Camera>();
        readTexture = new Texture2D(cam.pixelWidth, cam.pixelHeight, TextureFormat.RGB24, false);

        StartCoroutine(CaptureAndSaveFrames());
    }

    private IEnumerator CaptureAndSaveFrames()
    {
        while (frameNumber < maxFrames)
        {
            // Reading after the frame has finished rendering captures the completed image.
            yield return new WaitForEndOfFrame();

            readTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            readTexture.Apply();

            byte[] bytes = readTexture.EncodeToPNG();
            string filePath = $"{savePath}/frame{frameNumber:D04}.png";

            try
            {
                File.WriteAllBytes(filePath, bytes);
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to save frame: " + e.Message);
                // The first failed write ends the loop and falls through to quitting.
                break;
            }

            frameNumber++;
        }

        Debug.Log("Recording complete. Exiting.");
        // Runs after the last frame or a failed write alike; Application.Quit has no effect in the
        // editor.
        Application.Quit();
    }
}
