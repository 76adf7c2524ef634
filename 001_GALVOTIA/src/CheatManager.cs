/*
 * Matches typed keyboard cheat codes: subclasses register a code word and an action, each frame's
 * typed characters advance every code's match position, and the action fires when a word is
 * complete.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public abstract class CheatManager : MonoBehaviour
{
    [Serializable]
    public class Cheat
    {
        public string sequence; // Code word to activate this cheat
        public Action onActivated; // Action taken after cheat is activated
        [HideInInspector] public int index; // Changes over time to activate if the inputted letters match
    }

    private List<Cheat> cheats = new List<Cheat>(); // List of cheats

    protected void RegisterCheat(string sequence, Action onActivated)
    {
        // Uppercasing both here and on input makes matching case-insensitive.
        cheats.Add(new Cheat { sequence = sequence.ToUpper(), onActivated = onActivated });
    }

    /// <summary>
    /// Subclasses that override Update must call this method, or matching stops.
    /// </summary>
    protected virtual void Update()
    {
        string inputString = Input.inputString.ToUpper();
        foreach (char inputChar in inputString)
        {
            foreach (var cheat in cheats)
            {
                if (inputChar == cheat.sequence[cheat.index])
                {
                    cheat.index++;
                    // For "GOD", typing G, O, D moves the index to 3, which fires the action and
                    // starts the match over.
                    if (cheat.index >= cheat.sequence.Length)
                    {
                        cheat.onActivated?.Invoke();
                        cheat.index = 0;
                        Debug.Log("Cheat activated: " + cheat.sequence);
                    }
                }
                else
                {
                    cheat.index = 0;
                }
            }
        }
    }
}
