using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace GALVOTIA.Dev
{
    
    /// <summary>
    /// One timing sample. The milliseconds are whole numbers when they come from a Stopwatch, and
    /// frames counts Time.frameCount steps.
    /// </summary>
    [System.Serializable]
    public struct BenchmarkResult
    {
        public float milliseconds;
        public int frames;

        public BenchmarkResult(float ms, int frameCount)
        {
            milliseconds = ms;
            frames = frameCount;
        }

        /// <summary>
        /// For example, 500 ms over 30 frames gives 60 FPS. Zero milliseconds returns 0 rather than
        /// dividing by zero, so runs under 1 ms report 0 FPS.
        /// </summary>
        public float GetFPS()
        {
            return milliseconds > 0 ? (frames * 1000f) / milliseconds : 0f;
        }

        public float GetSeconds()
        {
            return milliseconds / 1000f;
        }
    }
    
    /// <summary>
    /// Named stopwatch timers. _completedTimers keeps only the latest result per name, while
    /// _benchmarkHistory keeps every run as a formatted line.
    /// </summary>
    public class Benchmark : MonoBehaviour
    {
        private static Benchmark _instance;
        /// <summary>
        /// Finds an existing Benchmark, or creates a persistent one, so the static methods work
        /// without any scene setup.
        /// </summary>
        public static Benchmark Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<Benchmark>();
                    if (_instance == null)
                    {
                        GameObject go = new GameObject("Benchmark Manager");
                        _instance = go.AddComponent<Benchmark>();
                        DontDestroyOnLoad(go);
                    }
                }
                return _instance;
            }
        }

        private Dictionary<string, Stopwatch> _activeTimers = new Dictionary<string, Stopwatch>();
        private Dictionary<string, int> _activeTimerStartFrames = new Dictionary<string, int>();
        private Dictionary<string, BenchmarkResult> _completedTimers = new Dictionary<string, BenchmarkResult>();
        private List<string> _benchmarkHistory = new List<string>();

        private void Awake()
        {
            // A second Benchmark destroys its whole GameObject, including any other components on
            // it.
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Start a benchmark timer with the given name.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        public static void StartTimer(string benchmarkName)
        {
            // Restarting a running name first stops it, so the earlier run is recorded, logged and
            // added to history.
            if (Instance._activeTimers.ContainsKey(benchmarkName))
            {
                Debug.LogWarning($"Benchmark '{benchmarkName}' is already running. Stopping previous timer.");
                StopTimer(benchmarkName);
            }

            var stopwatch = new Stopwatch();
            stopwatch.Start();
            Instance._activeTimers[benchmarkName] = stopwatch;
            // Frames are measured against this frame. Starting and stopping in the same frame
            // gives 0 frames.
            Instance._activeTimerStartFrames[benchmarkName] = Time.frameCount;
            Debug.Log($"[BENCHMARK] Started: {benchmarkName}");
        }

        /// <summary>
        /// Stop a benchmark timer and log the result.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <param name="logToConsole">Whether to log the result to console</param>
        /// <returns>BenchmarkResult containing milliseconds and frames</returns>
        public static BenchmarkResult StopTimer(string benchmarkName, bool logToConsole = true)
        {
            // A name that is not running records nothing and returns a zero result.
            if (!Instance._activeTimers.ContainsKey(benchmarkName))
            {
                Debug.LogWarning($"Benchmark '{benchmarkName}' is not running.");
                return new BenchmarkResult(0, 0);
            }

            var stopwatch = Instance._activeTimers[benchmarkName];
            stopwatch.Stop();
            
            // ElapsedMilliseconds is a whole number, so sub-millisecond time is dropped.
            float milliseconds = stopwatch.ElapsedMilliseconds;
            float seconds = milliseconds / 1000f;
            int startFrame = Instance._activeTimerStartFrames[benchmarkName];
            int endFrame = Time.frameCount;
            int frames = endFrame - startFrame;

            Instance._activeTimers.Remove(benchmarkName);
            Instance._activeTimerStartFrames.Remove(benchmarkName);
            Instance._completedTimers[benchmarkName] = new BenchmarkResult(milliseconds, frames);

            // GetBenchmarkResults parses this exact text. Changing the name, colon, "ms", dash or
            // "frames" layout breaks per-name statistics.
            string result = $"[BENCHMARK] {benchmarkName}: {milliseconds:F2}ms ({seconds:F4}s) - {frames} frames - {new BenchmarkResult(milliseconds, frames).GetFPS():F1} FPS";
            Instance._benchmarkHistory.Add(result);

            if (logToConsole)
            {
                Debug.Log(result);
            }

            return new BenchmarkResult(milliseconds, frames);
        }

        /// <summary>
        /// Get the current elapsed time for an active benchmark without stopping it.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>BenchmarkResult containing milliseconds and frames</returns>
        public static BenchmarkResult GetElapsedTime(string benchmarkName)
        {
            // Unknown names give a zero result instead of a warning.
            if (!Instance._activeTimers.ContainsKey(benchmarkName))
            {
                return new BenchmarkResult(0, 0);
            }

            float milliseconds = Instance._activeTimers[benchmarkName].ElapsedMilliseconds;
            int startFrame = Instance._activeTimerStartFrames[benchmarkName];
            int currentFrame = Time.frameCount;
            int frames = currentFrame - startFrame;

            return new BenchmarkResult(milliseconds, frames);
        }

        /// <summary>
        /// Get the current elapsed time in milliseconds for an active benchmark without stopping it.
        /// </summary>
        public static float GetElapsedTimeMs(string benchmarkName)
        {
            return GetElapsedTime(benchmarkName).milliseconds;
        }

        /// <summary>
        /// Get the current elapsed time in seconds for an active benchmark without stopping it.
        /// </summary>
        public static float GetElapsedTimeSeconds(string benchmarkName)
        {
            return GetElapsedTime(benchmarkName).GetSeconds();
        }

        /// <summary>
        /// Get the current elapsed frame count for an active benchmark without stopping it.
        /// </summary>
        public static int GetElapsedFrames(string benchmarkName)
        {
            return GetElapsedTime(benchmarkName).frames;
        }

        /// <summary>
        /// Get the current elapsed FPS for an active benchmark without stopping it.
        /// </summary>
        public static float GetElapsedFPS(string benchmarkName)
        {
            return GetElapsedTime(benchmarkName).GetFPS();
        }

        /// <summary>
        /// Check if a benchmark timer is currently running.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>True if the timer is running, false otherwise</returns>
        public static bool IsTimerRunning(string benchmarkName)
        {
            return Instance._activeTimers.ContainsKey(benchmarkName);
        }

        /// <summary>
        /// Get the result of the last completed run of a benchmark.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>BenchmarkResult containing milliseconds and frames</returns>
        public static BenchmarkResult GetCompletedTime(string benchmarkName)
        {
            // Only the most recent completed run of this name is returned.
            if (Instance._completedTimers.ContainsKey(benchmarkName))
            {
                return Instance._completedTimers[benchmarkName];
            }
            return new BenchmarkResult(0, 0);
        }

        /// <summary>
        /// Get the last completed time for a benchmark in milliseconds.
        /// </summary>
        public static float GetCompletedTimeMs(string benchmarkName)
        {
            return GetCompletedTime(benchmarkName).milliseconds;
        }

        /// <summary>
        /// Get the last completed time for a benchmark in seconds.
        /// </summary>
        public static float GetCompletedTimeSeconds(string benchmarkName)
        {
            return GetCompletedTime(benchmarkName).GetSeconds();
        }

        /// <summary>
        /// Get the total frame count for a completed benchmark.
        /// </summary>
        public static int GetCompletedFrames(string benchmarkName)
        {
            return GetCompletedTime(benchmarkName).frames;
        }

        /// <summary>
        /// Get the FPS for a completed benchmark.
        /// </summary>
        public static float GetCompletedFPS(string benchmarkName)
        {
            return GetCompletedTime(benchmarkName).GetFPS();
        }

        /// <summary>
        /// Log a custom benchmark message.
        /// </summary>
        /// <param name="message">Message to log</param>
        public static void LogBenchmark(string message)
        {
            string logMessage = $"[BENCHMARK] {message}";
            Instance._benchmarkHistory.Add(logMessage);
            Debug.Log(logMessage);
        }

        /// <summary>
        /// Get the benchmark history.
        /// </summary>
        /// <returns>List of benchmark messages</returns>
        public static List<string> GetBenchmarkHistory()
        {
            // Returns a copy, so callers cannot change the stored history.
            return new List<string>(Instance._benchmarkHistory);
        }

        /// <summary>
        /// Clear the benchmark history.
        /// </summary>
        public static void ClearHistory()
        {
            // Clearing the history also empties the per-name statistics, because those are rebuilt
            // from history.
            Instance._benchmarkHistory.Clear();
            Instance._completedTimers.Clear();
            Debug.Log("[BENCHMARK] History cleared");
        }

        /// <summary>
        /// Stop all running benchmark timers.
        /// </summary>
        public static void StopAllTimers()
        {
            // The keys are copied first because StopTimer removes entries from _activeTimers
            // during the loop.
            var timerNames = new List<string>(Instance._activeTimers.Keys);
            foreach (var name in timerNames)
            {
                StopTimer(name);
            }
        }

        /// <summary>
        /// Print a summary of all completed benchmarks.
        /// </summary>
        public static void PrintSummary()
        {
            if (Instance._completedTimers.Count == 0)
            {
                Debug.Log("[BENCHMARK] No completed benchmarks to summarize");
                return;
            }

            Debug.Log("[BENCHMARK] === SUMMARY ===");
            foreach (var kvp in Instance._completedTimers)
            {
                var result = kvp.Value;
                float seconds = result.GetSeconds();
                float fps = result.GetFPS();
                Debug.Log($"[BENCHMARK] {kvp.Key}: {result.milliseconds:F2}ms ({seconds:F4}s) - {result.frames} frames - {fps:F1} FPS");
            }
            Debug.Log("[BENCHMARK] ================");
        }

        /// <summary>
        /// Get the average benchmark time across all completed benchmarks.
        /// </summary>
        /// <returns>Average BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetAverage()
        {
            // Averages the latest result of each distinct name, not every run.
            if (Instance._completedTimers.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            float totalMs = 0f;
            int totalFrames = 0;
            foreach (var result in Instance._completedTimers.Values)
            {
                totalMs += result.milliseconds;
                totalFrames += result.frames;
            }

            // Frames use integer division and truncate. For example, 10 total frames over 3 names
            // gives 3.
            return new BenchmarkResult(totalMs / Instance._completedTimers.Count, totalFrames / Instance._completedTimers.Count);
        }

        /// <summary>
        /// Get the average benchmark time for a specific benchmark name (including multiple runs).
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>Average BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetAverage(string benchmarkName)
        {
            // Uses every recorded run of this name, parsed back from history.
            var results = GetBenchmarkResults(benchmarkName);
            if (results.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            float totalMs = 0f;
            int totalFrames = 0;
            foreach (var result in results)
            {
                totalMs += result.milliseconds;
                totalFrames += result.frames;
            }

            return new BenchmarkResult(totalMs / results.Count, totalFrames / results.Count);
        }

        /// <summary>
        /// Get the minimum benchmark time across all completed benchmarks.
        /// </summary>
        /// <returns>Minimum BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetMinimum()
        {
            if (Instance._completedTimers.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            // Milliseconds and frames take their minimum separately, so the result can mix values
            // from different runs.
            float minMs = float.MaxValue;
            int minFrames = int.MaxValue;
            foreach (var result in Instance._completedTimers.Values)
            {
                if (result.milliseconds < minMs)
                    minMs = result.milliseconds;
                if (result.frames < minFrames)
                    minFrames = result.frames;
            }

            return new BenchmarkResult(minMs, minFrames);
        }

        /// <summary>
        /// Get the minimum benchmark time for a specific benchmark name.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>Minimum BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetMinimum(string benchmarkName)
        {
            var results = GetBenchmarkResults(benchmarkName);
            if (results.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            float minMs = float.MaxValue;
            int minFrames = int.MaxValue;
            foreach (var result in results)
            {
                if (result.milliseconds < minMs)
                    minMs = result.milliseconds;
                if (result.frames < minFrames)
                    minFrames = result.frames;
            }

            return new BenchmarkResult(minMs, minFrames);
        }

        /// <summary>
        /// Get the maximum benchmark time across all completed benchmarks.
        /// </summary>
        /// <returns>Maximum BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetMaximum()
        {
            if (Instance._completedTimers.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            // Starting at 0 works because elapsed time and frame counts are never negative.
            float maxMs = 0f;
            int maxFrames = 0;
            foreach (var result in Instance._completedTimers.Values)
            {
                if (result.milliseconds > maxMs)
                    maxMs = result.milliseconds;
                if (result.frames > maxFrames)
                    maxFrames = result.frames;
            }

            return new BenchmarkResult(maxMs, maxFrames);
        }

        /// <summary>
        /// Get the maximum benchmark time for a specific benchmark name.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>Maximum BenchmarkResult with milliseconds and frames</returns>
        public static BenchmarkResult GetMaximum(string benchmarkName)
        {
            var results = GetBenchmarkResults(benchmarkName);
            if (results.Count == 0)
            {
                return new BenchmarkResult(0, 0);
            }

            float maxMs = 0f;
            int maxFrames = 0;
            foreach (var result in results)
            {
                if (result.milliseconds > maxMs)
                    maxMs = result.milliseconds;
                if (result.frames > maxFrames)
                    maxFrames = result.frames;
            }

            return new BenchmarkResult(maxMs, maxFrames);
        }

        /// <summary>
        /// Print detailed statistics (min, max, average) for all completed benchmarks.
        /// </summary>
        public static void PrintStatistics()
        {
            // The figures cover the latest run of each name only.
            if (Instance._completedTimers.Count == 0)
            {
                Debug.Log("[BENCHMARK] No completed benchmarks for statistics");
                return;
            }

            var average = GetAverage();
            var min = GetMinimum();
            var max = GetMaximum();
            int count = Instance._completedTimers.Count;

            Debug.Log("[BENCHMARK] === STATISTICS ===");
            Debug.Log($"[BENCHMARK] Total benchmarks: {count}");
            Debug.Log($"[BENCHMARK] Average: {average.milliseconds:F2}ms ({average.GetSeconds():F4}s) - {average.frames} frames - {average.GetFPS():F1} FPS");
            Debug.Log($"[BENCHMARK] Minimum: {min.milliseconds:F2}ms ({min.GetSeconds():F4}s) - {min.frames} frames - {min.GetFPS():F1} FPS");
            Debug.Log($"[BENCHMARK] Maximum: {max.milliseconds:F2}ms ({max.GetSeconds():F4}s) - {max.frames} frames - {max.GetFPS():F1} FPS");
            Debug.Log("[BENCHMARK] ==================");
        }

        /// <summary>
        /// Print detailed statistics (min, max, average) for a specific benchmark.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        public static void PrintStatistics(string benchmarkName)
        {
            var results = GetBenchmarkResults(benchmarkName);
            if (results.Count == 0)
            {
                Debug.Log($"[BENCHMARK] No completed benchmarks found for '{benchmarkName}'");
                return;
            }

            var average = GetAverage(benchmarkName);
            var min = GetMinimum(benchmarkName);
            var max = GetMaximum(benchmarkName);
            int count = results.Count;

            Debug.Log($"[BENCHMARK] === STATISTICS FOR '{benchmarkName}' ===");
            Debug.Log($"[BENCHMARK] Total runs: {count}");
            Debug.Log($"[BENCHMARK] Average: {average.milliseconds:F2}ms ({average.GetSeconds():F4}s) - {average.frames} frames - {average.GetFPS():F1} FPS");
            Debug.Log($"[BENCHMARK] Minimum: {min.milliseconds:F2}ms ({min.GetSeconds():F4}s) - {min.frames} frames - {min.GetFPS():F1} FPS");
            Debug.Log($"[BENCHMARK] Maximum: {max.milliseconds:F2}ms ({max.GetSeconds():F4}s) - {max.frames} frames - {max.GetFPS():F1} FPS");
            Debug.Log("[BENCHMARK] ======================================");
        }

        /// <summary>
        /// Helper method to get all benchmark results for a specific benchmark name from history.
        /// </summary>
        /// <param name="benchmarkName">Name of the benchmark</param>
        /// <returns>List of BenchmarkResult objects</returns>
        private static List<BenchmarkResult> GetBenchmarkResults(string benchmarkName)
        {
            // Custom LogBenchmark messages share the history, so one starting with the same name
            // and colon is parsed as well.
            var results = new List<BenchmarkResult>();
            foreach (string entry in Instance._benchmarkHistory)
            {
                // For example, "[BENCHMARK] Load: 12.00ms (0.0120s) - 3 frames - 250.0 FPS" yields
                // 12 ms and 3 frames.
                if (entry.Contains($"[BENCHMARK] {benchmarkName}:"))
                {
                    // Extract the millisecond and frame values from the history entry
                    // Format: [BENCHMARK] Name: XXms (XXs) - XXX frames - XXF FPS
                    int msIndex = entry.IndexOf("ms", entry.IndexOf(":"));
                    if (msIndex > 0)
                    {
                        int colonIndex = entry.IndexOf(":");
                        // The milliseconds are the text between the first colon and the first
                        // "ms" after it. They are parsed with the current culture, just as they
                        // were formatted.
                        if (colonIndex > 0 && float.TryParse(entry.Substring(colonIndex + 1, msIndex - colonIndex - 1).Trim(), out float ms))
                        {
                            // Try to extract frames
                            int framesIndex = entry.IndexOf("frames");
                            if (framesIndex > 0)
                            {
                                // The frame count is the text between the last dash before
                                // "frames" and the word itself.
                                int dashIndex = entry.LastIndexOf("-", framesIndex);
                                if (dashIndex > 0)
                                {
                                    if (int.TryParse(entry.Substring(dashIndex + 1, framesIndex - dashIndex - 1).Trim(), out int frames))
                                    {
                                        results.Add(new BenchmarkResult(ms, frames));
                                    }
                                    else
                                    {
                                        // If the milliseconds parse but the frames cannot be read,
                                        // the run still counts, with 0 frames.
                                        results.Add(new BenchmarkResult(ms, 0));
                                    }
                                }
                                else
                                {
                                    results.Add(new BenchmarkResult(ms, 0));
                                }
                            }
                            else
                            {
                                results.Add(new BenchmarkResult(ms, 0));
                            }
                        }
                    }
                }
            }
            return results;
        }

        private void OnDestroy()
        {
            // Timers are stopped before _instance is cleared. Otherwise the Instance calls inside
            // StopTimer would look up or create another Benchmark.
            if (_instance == this)
            {
                StopAllTimers();
                _instance = null;
            }
        }
    }
}
