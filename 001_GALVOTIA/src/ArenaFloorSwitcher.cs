using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MEC;
using UnityEngine;

/// <summary>
/// Drives the arena through stages 0..3: floor height, platform scale, circles, spawn areas, wall
/// colours and camera, all indexed by stage.
/// </summary>
public class ArenaFloorSwitcher : MonoBehaviour
{
    // what stage the arena is at passable to other objects
    public int stage;

    // Stage Settings
    public int stageOneAttempts = 1000;
    public int stageTwoAttempts = 2000;
    public int stageThreeAttempts = 3000;

    // floor
    public GameObject floor;
    public GameObject camera;

    public List<GameObject> platforms;
    public List<GameObject> circles; // List for circles

    // spawn Areas per stage
    public List<GameObject> albertSpawnAreas;
    public List<GameObject> kaiSpawnAreas;

    // heights for floor arena transition
    public List<float> stageHeightFloor;

    // wall colors
    public List<GameObject> walls;

    // camera positions
    public List<Vector3> cameraPos;

    public float scaleSpeed = 1f;
    public Ease scaleEase = Ease.OutQuad;

    public float roomTransitionScaleSpeed = 2f;

    public float colorLerpDuration = 0.5f;
    public Ease colorLerpEase = Ease.OutQuad;

    private List<Material> wallMaterials = new List<Material>();

    public Color stage00Color;
    public Color stage01Color;
    public Color stage02Color;
    public Color stage03Color;
    public Color stage03LineColor;
    public Color stage03EmissionColor;

    public bool isOnIntro = false;
    public bool isInTraining = false;

    private List<Vector3> initialScales;
    private bool isTransitioning = false;
    private List<bool> circleInitialized; // Circle initialization flags
    private List<Vector3> initialCircleScales; // Initial circle scales
    private Sequence wallColorTweenSequence; // Tween for wall color transition
    private List<Color> initialTiledColors; // Store initial _TiledTextureColor values

    /// <summary>
    /// Wall materials are read through renderer.material, so each wall gets its own instance and
    /// the colour tweens do not touch shared assets.
    /// </summary>
    private void Start()
    {
        InitializePlatforms();
        foreach (var wall in walls)
        {
            MeshRenderer meshRenderer = wall.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                wallMaterials.Add(meshRenderer.material);
            }
        }
        // Store the initial _TiledTextureColor values after wallMaterials is populated
        initialTiledColors = new List<Color>();
        foreach (var mat in wallMaterials)
        {
            initialTiledColors.Add(mat.GetColor("_TiledTextureColor"));
        }
        if (!isOnIntro)
        {
            UpdateStageVisuals();
        }
    }

    /// <summary>
    /// initialScales and circleInitialized are filled per platform, initialCircleScales per circle,
    /// so later code indexes them by stage and needs platforms and circles to have at least stage+1
    /// entries.
    /// </summary>
    private void InitializePlatforms()
    {
        // Initialize list of initial scales and circle flags
        initialScales = new List<Vector3>();
        circleInitialized = new List<bool>();
        initialCircleScales = new List<Vector3>();

        for (int i = 0; i < platforms.Count; i++)
        {
            initialScales.Add(platforms[i].transform.localScale);
            circleInitialized.Add(false); // Initialize circle flags as false
            if (isOnIntro)
            {
                // In the intro the largest (last) platform is shown, and stage starts at
                // platforms.Count - 1 so ShrinkDirectlyToSmallest can work backward to 0.
                platforms[i].SetActive(i == platforms.Count-1);
            }
            else
            {
                platforms[i].SetActive(i == 0); // Activate only the first platform
            }
        }

        // Initialize circle visibility and scales
        for (int i = 0; i < circles.Count; i++)
        {
            if (circles[i] != null)
            {
                initialCircleScales.Add(circles[i].transform.localScale); // Store initial scale
                if (!isInTraining && i == 0)
                {
                    circles[i].SetActive(true); // Enable only the first circle initially
                }
            }
            else
            {
                // A placeholder keeps initialCircleScales aligned with circle indices even when a
                // slot is empty.
                initialCircleScales.Add(Vector3.one); // Fallback scale if circle is null
            }
        }
        if (isOnIntro)
        {
            stage = platforms.Count - 1;
        }
    }

    /// <summary>
    /// Polls the recording room every frame; stage only advances on exact attempt counts, so this
    /// check must run on the frame where the count equals a threshold.
    /// </summary>
    private void Update()
    {
        if (isOnIntro)
        {
            return;
        }

        // Check if we're already transitioning or if RoomManager is invalid
        if (isTransitioning ||
            RoomManager.Instance == null ||
            RoomManager.Instance.CurrentRecordingRoom == null)
        {
            return;
        }

        SwapStage(RoomManager.Instance.CurrentRecordingRoom.AttemptCount);
    }

    public void IntroSwapStage()
    {
        ShrinkDirectlyToSmallest();
    }

    public void SwapStage(int attempt)
    {
        // Check if we're already transitioning or at max stage
        if (isTransitioning || stage >= platforms.Count)
        {
            return;
        }

        int targetStage = stage;

        // Determine what stage we should be at based on the attempt count
        if (attempt == stageOneAttempts)
        {
            targetStage = 1;
        }
        else if (attempt == stageTwoAttempts)
        {
            targetStage = 2;
        }
        else if (attempt == stageThreeAttempts)
        {
            targetStage = 3;
        }

        // Only start a new transition if we actually need to change stages
        if (targetStage > stage)
        {
            Timing.RunCoroutine(TransitionToStage(targetStage));
        }
    }

    public void ShrinkDirectlyToSmallest()
    {
        if (isTransitioning) return;
        Timing.RunCoroutine(ShrinkDirectlyToSmallestCoroutine());
    }

    /// <summary>
    /// Scales platforms[3] down to platform 0's original scale. Duration is distance over
    /// scaleSpeed: a scale change of length 4 at speed 1 takes 4 s.
    /// </summary>
    public IEnumerator<float> ShrinkDirectlyToSmallestCoroutine()
    {
        isTransitioning = true;

        // Target the first platform's original scale (index 0)
        Vector3 targetScale = initialScales[0];
        // Fixed index 3 means this needs at least four platforms.
        float duration = Vector3.Distance(platforms[3].transform.localScale, targetScale) / scaleSpeed;

        platforms[3].transform.DOScale(targetScale, duration)
            .SetEase(scaleEase);

        yield return Timing.WaitForSeconds(duration);

        stage = 0;
        isTransitioning = false;
    }

    /// <summary>
    /// Halves X and Z of platform 0's original scale but keeps its height, so the surface shrinks
    /// without thinning.
    /// </summary>
    public IEnumerator<float> ShrinkToHalfSizeCoroutine()
    {
        if (isTransitioning) yield break;
        isTransitioning = true;

        // Calculate target scale - half size but keep original Y
        Vector3 targetPlatformScale = initialScales[0] * 0.5f;
        targetPlatformScale.y = initialScales[0].y;

        // Find the current active platform (for training mode) or use the first one (default mode)
        GameObject activePlatform = isInTraining ?
            platforms.FirstOrDefault(p => p.activeSelf) :
            platforms[0];

        GameObject currentCircle = circles[0];

        if (activePlatform == null || currentCircle == null)
        {
            Debug.LogError("Missing objects for scaling");
            isTransitioning = false;
            yield break;
        }

        // Calculate duration based on distance and speed
        float duration = Vector3.Distance(activePlatform.transform.localScale, targetPlatformScale) / roomTransitionScaleSpeed;

        // Scale down the platform
        activePlatform.transform.DOScale(targetPlatformScale, duration)
           .SetEase(scaleEase);

        yield return Timing.WaitForSeconds(duration);

        isTransitioning = false;
    }

    /// <summary>
    /// Steps one stage at a time so that every intermediate stage runs its floor, visuals and scale
    /// tweens, even when targetStage jumps by more than one.
    /// </summary>
    private IEnumerator<float> TransitionToStage(int targetStage)
    {
        isTransitioning = true;

        while (stage < targetStage)
        {
            stage++;

            // Ensure we don't go beyond our configured data
            if (stage >= 1 && stage - 1 < stageHeightFloor.Count)
            {
                LerpFloor(stage - 1);
            }

            UpdateStageVisuals();

            if (isInTraining)
            {
                // Simply swap platform visibility
                platforms[stage-1].SetActive(false);
                platforms[stage].SetActive(true);
            }
            else
            {
                // Outside training, only platforms[0] is ever scaled; the other platforms serve
                // only as the source of target scales.
                var targetScale = initialScales[stage];

                // Calculate duration based on distance between current and target scale
                float duration = Vector3.Distance(platforms[0].transform.localScale, targetScale) / scaleSpeed;

                platforms[0].transform.DOScale(targetScale, duration)
                    .SetEase(scaleEase)
                    .OnStart(() =>
                    {
                        // Random pitch between 95% and 105% of normal playback
                        SoundProfile.Instance.circleSize.PlayWithPitch(0.95f, 1.05f);
                    })
                    .OnComplete(() =>
                    {
                        SoundProfile.Instance.circleSize.DOFade(0, 0.2f)
                            .OnComplete(() =>
                            {
                                SoundProfile.Instance.circleSize.Stop();
                            });
                    });
                // Volume is set after the tween is built but before OnStart fires on a later
                // update, so playback starts at 0.1 and fades out on completion.
                SoundProfile.Instance.circleSize.volume = 0.1f;

                // Grow the stage circle alongside the platform scaling
                if (stage < circles.Count && circles[stage] != null)
                {
                    // Set initial scale to 0
                    circles[stage].transform.localScale = Vector3.zero;

                    // Scale up to initial scale with easing
                    circles[stage].transform.DOScale(
                        initialCircleScales[stage],
                        duration
                    ).SetEase(scaleEase);
                }

                // Lerp camera by stage
                camera.transform.DOMove(cameraPos[targetStage], colorLerpDuration).SetEase(Ease.InOutCubic);

                yield return Timing.WaitForSeconds(duration);
            }
        }

        isTransitioning = false;
    }

    private void LerpFloor(int heightIndex)
    {
        float targetYPos = 0f;
        if (heightIndex >= 0 && heightIndex < stageHeightFloor.Count)
        {
            targetYPos = stageHeightFloor[heightIndex];
        }

        Transform floorTransform = floor.transform;
        Vector3 targetPosition = new Vector3(
            floorTransform.localPosition.x,
            targetYPos,
            floorTransform.localPosition.z
        );

        float distance = Mathf.Abs(floorTransform.localPosition.y - targetPosition.y);
        // Floor move duration is vertical distance over scaleSpeed; a 2-unit drop at speed 1 takes
        // 2 s, with the slide sound fading over that same time.
        float duration = distance / scaleSpeed;
        floorTransform.DOLocalMove(targetPosition, duration)
            .SetEase(scaleEase)
            .OnStart(() =>
            {
                SoundProfile.Instance.floorSlide.PlayWithPitch(0.95f, 1.05f);
                SoundProfile.Instance.floorSlide.DOFade(0, duration);
            })
            .OnComplete(() =>
            {
                SoundProfile.Instance.floorSlide.Stop();
            });
        SoundProfile.Instance.floorSlide.volume = 0.1f;
    }

    private void UpdateStageVisuals()
    {
        // Spawn areas are only touched for indices below circles.Count, so spawn areas past the
        // circle count never change state.
        for (int i = 0; i < circles.Count; i++)
        {
            bool active = (i == stage);

            // Handle circles
            if (circles[i] != null)
            {
                // In training mode, all circles are visible
                // In normal mode, only the active one is visible after initialization
                if (!isInTraining && i == 0)
                {
                    // First circle always stays active in normal mode
                    circles[i].SetActive(true);
                    if (!circleInitialized[i])
                    {
                        circleInitialized[i] = true;
                    }
                }
                else if (active && !circleInitialized[i])
                {
                    // Only initialize (and scale up) when transitioning into a stage for the first time
                    circles[i].SetActive(true);
                    if (!isInTraining)
                    {
                        circles[i].transform.localScale = Vector3.zero;
                        circles[i].transform.DOScale(initialCircleScales[i], 0.3f).SetEase(Ease.OutBack);
                    }
                    circleInitialized[i] = true;
                }
                else if (isInTraining)
                {
                    circles[i].SetActive(active);
                }
            }

            if (i < kaiSpawnAreas.Count && kaiSpawnAreas[i] != null)
            {
                kaiSpawnAreas[i].SetActive(active);
            }

            if (i < albertSpawnAreas.Count && albertSpawnAreas[i] != null)
            {
                albertSpawnAreas[i].SetActive(active);
            }
        }

        if (walls.Count > 0)
        {
            LerpWallColor();
        }
    }

    private void LerpWallColor()
    {
        if (wallMaterials.Count == 0) return;

        // Any running wall tween is killed first so that two stage changes close together cannot
        // fight over the same material properties.
        if (wallColorTweenSequence != null && wallColorTweenSequence.IsActive())
        {
            wallColorTweenSequence.Kill();
        }

        wallColorTweenSequence = DOTween.Sequence();
        var targetColor = GetStageColor(stage);

        for (var i = 0; i < wallMaterials.Count; i++)
        {
            var mat = wallMaterials[i];
            wallColorTweenSequence.Join(
                mat.DOColor(targetColor, "_WallColor", colorLerpDuration)
                    .SetEase(colorLerpEase)
            );

            // Stages 1 and 2 tint the tile texture with the wall colour and apply the emission
            // colour; stage 3 switches to the line colour and fades tile opacity to 1. Stage 0
            // only changes _WallColor.
            if (stage < 3 && stage >= 1)
            {
                wallColorTweenSequence.Join(
                    mat.DOColor(targetColor, "_TiledTextureColor", colorLerpDuration)
                        .SetEase(colorLerpEase)
                );
                wallColorTweenSequence.Join(
                    mat.DOColor(stage03EmissionColor, "_WallColorEmission", colorLerpDuration)
                        .SetEase(colorLerpEase)
                );
            }
            else if (stage == 3)
            {
                wallColorTweenSequence.Join(
                    mat.DOColor(stage03LineColor, "_TiledTextureColor", colorLerpDuration)
                        .SetEase(colorLerpEase)
                );
                wallColorTweenSequence.Join(
                    DOTween.To(
                        () => mat.GetFloat("_TiledTextureOpacity"),
                        x => mat.SetFloat("_TiledTextureOpacity", x),
                        1f,
                        colorLerpDuration
                    ).SetEase(colorLerpEase)
                );
            }
        }
    }

    /// <summary>
    /// Any stage outside 1 to 3, including 0, falls back to stage00Color.
    /// </summary>
    private Color GetStageColor(int stage)
    {
        switch (stage)
        {
            case 1:
                return stage01Color;
            case 2:
                return stage02Color;
            case 3:
                return stage03Color;
            default:
                return stage00Color;
        }
    }
}
