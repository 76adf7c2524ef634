/*
 * Raises floor tiles under spawnedObjectsContainer to random heights, either once at Start in
 * static mode or at each attempt start in dynamic mode. In dynamic mode BeginSequence lowers every
 * tile and refills heightUsage through ResetTiles. Once OnAttemptNumber has reported an attempt at
 * or past the threshold, it then raises a set of randomly chosen single panels and
 * howManyLinesToRaise lines that walk from tile to neighbouring tile. heightUsage is shared by
 * both raising paths and counts how often each entry of heights has been used this attempt, capped
 * per entry by maxInstances. Its keys exist only after ResetTiles, so that must run before any
 * raise.
 */
using System.Collections.Generic;
using System.Linq;
using GALVOTIA.Scene;
using GALVOTIA.Video.V016;
using Drawing;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

public class FloorPopupController : MonoBehaviourGizmos, IAttemptNumberListener
{
    /// <summary>
    /// Grid step between neighbouring tiles; a neighbour must sit at exactly position plus or minus
    /// scaleOfTiles on X or Z, because lookups compare positions with Vector3 ==, which allows only
    /// a tiny tolerance.
    /// </summary>
    [SerializeField]
    private float scaleOfTiles = 0.5f;

    /// <summary>
    /// Duration of the tween that lowers each tile to local Y 0 in ResetTiles.
    /// </summary>
    [SerializeField]
    private float timeToLowerExact = 0.25f;

    /// <summary>
    /// True re-randomizes tiles at every AttemptStart; false raises every panel once at Start to
    /// its authored height, unless FallFromSky is set.
    /// </summary>
    [SerializeField]
    private bool isDynamic;

    /// <summary>
    /// When false every raise passes a time of 0, so tiles jump to height instead of tweening up.
    /// </summary>
    [SerializeField]
    private bool shouldAnimateFloor;

    /// <summary>
    /// OnAttemptNumber arms raising once an attempt number reaches this value; before that
    /// BeginSequence only lowers tiles.
    /// </summary>
    [VideoConfig("Floor Popup Controller")]
    [SerializeField]
    private int OnWhichAttemptToStartRaising = 500;

    [SerializeField]
    private Color enabledColor;

    [SerializeField]
    private Color disabledColor;
    public AudioClip risingSound;

    /// <summary>
    /// For single and static panels the rise time is height times this value, e.g. height 2 with
    /// 0.25 gives 0.5 s; line tiles use this value alone as their time.
    /// </summary>
    [SerializeField]
    private float timeToRaiseMultiplier;

    /// <summary>
    /// Upper bound on single panels raised per attempt; ChoosePanelsToRaise clamps it to the number
    /// of raisable panels.
    /// </summary>
    [VideoConfig("Floor Popup Controller")]
    [SerializeField]
    private int numOfIndividualPanelsToRaise;

    /// <summary>
    /// Steps per line in RaiseTilesInLine; a line can end earlier when it is blocked or every
    /// height is capped.
    /// </summary>
    [VideoConfig("Floor Popup Controller")]
    [SerializeField]
    private int numOfTilesInLine;

    [VideoConfig("Floor Popup Controller")]
    [SerializeField]
    private int howManyLinesToRaise=2;

    /// <summary>
    /// Set by OnAttemptNumber and never cleared here, so raising stays on for later attempts.
    /// </summary>
    private bool isReadyToRaise = false;
    /// <summary>
    /// Uses per height this attempt, keyed by PanelHeights.amount; entries with the same amount
    /// share one counter.
    /// </summary>
    private Dictionary<float, int> heightUsage = new Dictionary<float, int>();

    /// <summary>
    /// Heights a tile may be raised by; the constructor default caps each at 100 uses per attempt.
    /// </summary>
    [SerializeField]
    private PanelHeights[] heights =
    {
        new(1f),
        new(2f),
    };

    public GameObject spawnedObjectsContainer;

    private FloorPopupPanel[] panels;
    public bool isEditingMode;

    /// <summary>
    /// Panels are gathered before subscribing because BeginSequence and RaiseStaticPanels iterate
    /// them.
    /// </summary>
    void Start()
    {
        this.FindPanels();

        PhasePublisher.Subscribe(Phases.AttemptStart, () =>
        {
            if (this.isDynamic)
            {
                this.BeginSequence();
            }
        });

        // With FallFromSky set, static panels are not raised here at all.
        if (!this.isDynamic && !RoomManager.Instance.GlobalRecordingSettings.FallFromSky)
        {
            this.RaiseStaticPanels();
        }
    }

    private void FindPanels()
    {
        this.panels = this.spawnedObjectsContainer.GetComponentsInChildren<FloorPopupPanel>();
    }

    /// <summary>
    /// Raises each panel from ChoosePanelsToRaise by a height drawn at random among entries still
    /// under their cap, and counts that use.
    /// </summary>
    private void CheckAndRaisePanels()
    {
        foreach (var panel in this.ChoosePanelsToRaise())
        {
            PanelHeights chosenHeight;
            // Once every height is at its cap no more panels are raised; otherwise this retries
            // until a height under its cap is found.
            if (this.heights.All(h => this.heightUsage[h.amount] >= h.maxInstances)) break;
            do
            {
                // Integer Random.Range excludes its upper bound, so i is always a valid index into
                // heights.
                var i = Random.Range(0, this.heights.Length);
                chosenHeight = this.heights[i];
            } while (this.heightUsage[chosenHeight.amount] >= chosenHeight.maxInstances);

            this.heightUsage[chosenHeight.amount]++;

            // e.g. amount 2 with multiplier 0.3 gives a 0.6 s rise.
            var time = chosenHeight.amount * this.timeToRaiseMultiplier;
            if (!this.shouldAnimateFloor) time = 0;
            panel.Raise(chosenHeight.amount, time);
        }
    }
    private void ResetTiles()
    {
        // Reset all tiles to lower position before the sequence
        this.panels.ForEach(p => p.ResetPos(this.timeToLowerExact));

        // Clear heightUsage after resetting panels
        this.heightUsage.Clear();
        // Re-adds a zero counter for each height so the indexer lookups in the raising paths find
        // their keys.
        foreach (var h in this.heights)
            this.heightUsage[h.amount] = 0;
    }
    /// <summary>
    /// Flattens each panel and raises it by its own height, read from localPosition.y in dynamic
    /// mode or from initPosition.y recorded in FloorPopupPanel.Awake otherwise. Because Raise first
    /// tweens to local Y 0 and then adds the amount to that, the panel ends at that height, e.g. an
    /// authored Y of 1.5 ends at 1.5.
    /// </summary>
    internal void RaiseStaticPanels()
    {
        foreach (var panel in this.panels)
        {
            float height;
            if (isDynamic)
            {
                height = panel.transform.localPosition.y;
            }
            else
            {
                height = panel.initPosition.y;
            }
            var time = height * this.timeToRaiseMultiplier;
            if (!this.shouldAnimateFloor) time = 0;
            this.SetFlat(panel);
            // noResetAnimation shortens the drop to Y 0 inside Raise to 0.01 s.
            panel.Raise(height, time, 1, true);
        }
    }

    /// <summary>
    /// Snaps every panel to local Y 0 with a zero-length tween.
    /// </summary>
    internal void SetAllFlat()
    {
        foreach (var panel in this.panels)
        {
            this.SetFlat(panel);
        }
    }

    private void SetFlat(FloorPopupPanel panel)
    {
        panel.ResetPos(0);
    }

    /// <summary>
    /// Picks distinct raisable panels by drawing at random and redrawing duplicates. The count is
    /// the smaller of numOfIndividualPanelsToRaise and the raisable count, e.g. 5 requested with 3
    /// raisable gives all 3. If 100 draws for one slot all hit panels already chosen, the shorter
    /// list so far is returned.
    /// </summary>
    private List<FloorPopupPanel> ChoosePanelsToRaise()
    {
        var panelsToReturn = new List<FloorPopupPanel>();
        var raisablePanels = this.panels.Where(p => p.Raisable).ToList();

        // Ensure we don't try to raise more panels than exist, or more than there are raisable panels
        int actualPanelsToRaise = Mathf.Min(this.numOfIndividualPanelsToRaise, raisablePanels.Count);

        if (actualPanelsToRaise == 0 || raisablePanels.Count == 0)
        {
            Debug.LogWarning("No raisable panels available to raise.");
            return panelsToReturn;
        }

        for (int i = 0; i < actualPanelsToRaise; i++)
        {
            FloorPopupPanel randompanel;
            var attempts = 0;
            do
            {
                randompanel = raisablePanels[Random.Range(0, raisablePanels.Count)];
                attempts++;
                if (attempts >= 100) // Safety to prevent infinite loop
                {
                    Debug.LogWarning("Failed to find a unique raisable panel after maximum attempts.");
                    return panelsToReturn;
                }
            } while (panelsToReturn.Contains(randompanel));

            panelsToReturn.Add(randompanel);
        }

        return panelsToReturn;
    }

    private void InvertAll()
    {
        this.panels.ForEach(p => p.Raisable = !p.Raisable);
    }

    /// <summary>
    /// Tiles are lowered on every attempt, but raising waits for isReadyToRaise; single panels go
    /// before the lines, and both draw from the same heightUsage budget.
    /// </summary>
    private void BeginSequence()
    {
        if (!isDynamic) return;
        ResetTiles();
        if (!isReadyToRaise) return;
        CheckAndRaisePanels();
        for (int i = 0; i < this.howManyLinesToRaise; i++)
        {
            this.RaiseTilesInLine();
        }
    }

    /// <summary>
    /// Same steps as BeginSequence without the isDynamic and isReadyToRaise gates.
    /// </summary>
    public void ForceBeginSequence()
    {
        ResetTiles();
        CheckAndRaisePanels();
        for (int i = 0; i < this.howManyLinesToRaise; i++)
        {
            this.RaiseTilesInLine();
        }
    }

    /// <summary>
    /// Reaching the threshold arms raising for this and later attempts; smaller numbers leave the
    /// flag as it is.
    /// </summary>
    public void OnAttemptNumber(int num)
    {
        if (num >= this.OnWhichAttemptToStartRaising)
        {
            this.isReadyToRaise = true;
        }
    }

    /// <summary>
    /// One selectable rise amount and how many tiles may use it per attempt.
    /// </summary>
    [System.Serializable]
    private struct PanelHeights
    {
        public float amount;
        public int maxInstances;

        public PanelHeights(float amt, int maxInstances = 100)
        {
            this.amount = amt;
            this.maxInstances = maxInstances;
        }
    }

    /// <summary>
    /// Starts at a random raisable panel and raises up to numOfTilesInLine tiles, each step moving
    /// to the adjacent raisable tile in the current direction that this line has not raised yet.
    /// Tiles raised by CheckAndRaisePanels are not excluded, since only this line's raisedPanels
    /// are checked.
    /// </summary>
    private void RaiseTilesInLine()
    {
        if (this.panels == null || this.panels.Length == 0)
        {
            Debug.LogWarning("No panels available to raise.");
            return;
        }

        FloorPopupPanel currentPanel = this.GetRandomRaisablePanel();
        if (currentPanel == null)
        {
            Debug.LogWarning("No raisable panels available to start the line.");
            return;
        }

        List<FloorPopupPanel> raisedPanels = new List<FloorPopupPanel>();
        Vector2[] directions = new Vector2[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        Vector2 currentDirection = directions[Random.Range(0, directions.Length)];
        // About one step in five tries to turn before moving on.
        float directionChangeProbability = 0.2f;

        for (int i = 0; i < this.numOfTilesInLine; i++)
        {
            // The line ends once every height is at its cap.
            if (this.heights.All(h => this.heightUsage[h.amount] >= h.maxInstances)) return;
            PanelHeights randomHeight = this.GetRandomAvailableHeight();
            var time = this.timeToRaiseMultiplier;
            if (!this.shouldAnimateFloor) time = 0;
            currentPanel.Raise(randomHeight.amount, time, i);
            raisedPanels.Add(currentPanel);

            if (Random.value < directionChangeProbability)
            {
                // Vector2.zero means no perpendicular neighbour is free, so the line keeps its
                // direction.
                Vector2 newDirection = this.GetNewDirection(currentDirection, raisedPanels, currentPanel.transform.position);
                if (newDirection != Vector2.zero)
                {
                    currentDirection = newDirection;
                }
            }

            FloorPopupPanel nextPanel = this.GetAdjacentRaisablePanel(currentPanel.transform.position, currentDirection, raisedPanels);
            // Blocked ahead forces a perpendicular turn; the lookup after it finds a panel because
            // GetNewDirection only offers directions whose neighbour meets the same conditions.
            if (nextPanel == null)
            {
                Vector2 newDirection = this.GetNewDirection(currentDirection, raisedPanels, currentPanel.transform.position);
                if (newDirection == Vector2.zero)
                {
                    Debug.LogWarning("No available adjacent raisable panels to continue the line.");
                    return;
                }
                currentDirection = newDirection;
                nextPanel = this.GetAdjacentRaisablePanel(currentPanel.transform.position, currentDirection, raisedPanels);
            }

            currentPanel = nextPanel;
        }
    }

    /// <summary>
    /// Maps the 2D direction onto the floor, x to world X and y to world Z, scaled by scaleOfTiles;
    /// e.g. Vector2.up with scale 0.5 looks 0.5 units along +Z. Returns the first panel there that
    /// is raisable and not in raisedPanels, or null.
    /// </summary>
    private FloorPopupPanel GetAdjacentRaisablePanel(Vector3 position, Vector2 direction, List<FloorPopupPanel> raisedPanels)
    {
        direction *= this.scaleOfTiles;
        Vector3 adjacentPosition = position + new Vector3(direction.x, 0, direction.y);
        foreach (var panel in this.panels)
        {
            if (panel.transform.position == adjacentPosition && panel.Raisable && !raisedPanels.Contains(panel))
            {
                return panel;
            }
        }
        return null;
    }

    /// <summary>
    /// Offers only the two directions perpendicular to currentDirection whose neighbour is raisable
    /// and not yet raised, choosing one at random; Vector2.zero means neither qualifies.
    /// </summary>
    private Vector2 GetNewDirection(Vector2 currentDirection, List<FloorPopupPanel> raisedPanels, Vector3 currentPosition)
    {
        Vector2[] directions = new Vector2[] { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        List<Vector2> availableDirections = new List<Vector2>();

        foreach (Vector2 dir in directions)
        {
            if (dir != currentDirection && dir != -currentDirection)
            {
                FloorPopupPanel adjacentPanel = GetAdjacentPanel(currentPosition, dir);
                if (adjacentPanel != null && adjacentPanel.Raisable && !raisedPanels.Contains(adjacentPanel))
                {
                    availableDirections.Add(dir);
                }
            }
        }

        return availableDirections.Count > 0 ? availableDirections[Random.Range(0, availableDirections.Count)] : Vector2.zero;
    }

    /// <summary>
    /// Null when no panel is raisable.
    /// </summary>
    private FloorPopupPanel GetRandomRaisablePanel()
    {
        var raisablePanels = this.panels.Where(p => p.Raisable).ToList();
        return raisablePanels.Count > 0 ? raisablePanels[Random.Range(0, raisablePanels.Count)] : null;
    }

    /// <summary>
    /// Shares the cap rule of CheckAndRaisePanels; its caller first checks that some height is
    /// under its cap.
    /// </summary>
    private PanelHeights GetRandomAvailableHeight()
    {
        PanelHeights chosenHeight;
        do
        {
            var i = Random.Range(0, this.heights.Length);
            chosenHeight = this.heights[i];
        } while (this.heightUsage[chosenHeight.amount] >= chosenHeight.maxInstances);

        this.heightUsage[chosenHeight.amount]++;
        return chosenHeight;
    }

    /// <summary>
    /// Like GetAdjacentRaisablePanel but ignores Raisable and raisedPanels; the caller applies
    /// those checks.
    /// </summary>
    private FloorPopupPanel GetAdjacentPanel(Vector3 position, Vector2 direction)
    {
        direction *= this.scaleOfTiles;
        Vector3 adjacentPosition = position + new Vector3(direction.x, 0, direction.y);
        foreach (FloorPopupPanel panel in this.panels)
        {
            if (panel.transform.position == adjacentPosition)
            {
                return panel;
            }
        }
        return null;
    }
}
