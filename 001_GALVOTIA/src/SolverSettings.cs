/*
 * Applies the chosen solver position and velocity iteration counts to the Rigidbody on the same
 * object once, in Start.
 */
using UnityEngine;

public class SolverSettings : MonoBehaviour
{
    [Tooltip("Default: 6")]
    [SerializeField] private int iterationsCount = 6;

    [Tooltip("Default: 1")]
    [SerializeField] private int solverVelocityIterationsCount = 1;

    private Rigidbody rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            Debug.LogError("No Rigidbody found on " + gameObject.name);
            return;
        }
    }

    void Start()
    {
        UpdateSolverSettings();
    }


    private void UpdateSolverSettings()
    {
        // Stops here when Awake found no Rigidbody and only logged an error.
        if (!rb) return;

        rb.solverIterations = iterationsCount;
        rb.solverVelocityIterations = solverVelocityIterationsCount;
    }
}
