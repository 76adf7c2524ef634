using TMPro;
using UnityEngine;

/// <summary>
/// Shows the average tag reward of the runners (Albert) and of the catchers (Kai).
/// </summary>
public class TagRewardDisplayController : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI albertRewardText;
    [SerializeField] private TextMeshProUGUI kaiRewardText;

    /// <summary>
    /// Writes both averages with two decimals, e.g. 0.5 shows as "0.50".
    /// </summary>
    public void UpdateRewardDisplay(float albertAverage, float kaiAverage)
    {
        albertRewardText.text = albertAverage.ToString("0.00");
        kaiRewardText.text = kaiAverage.ToString("0.00");
    }
}
