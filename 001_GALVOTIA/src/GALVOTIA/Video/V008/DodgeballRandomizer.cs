/*
 * Picks which child dodgeballs are active. ResetDodgeballs switches off every child ball, inactive
 * ones included, then switches on a random sample of sampleCount balls, or all of them if there
 * are fewer. DodgeballRoom calls it after it resets ball positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace GALVOTIA.Video.V008
{
    public class DodgeballRandomizer : MonoBehaviour
    {
        private List<Dodgeball> dodgeballs
        {
            get
            {
                // Queried afresh on each access, so the shuffle sees the current children.
                return GetComponentsInChildren<Dodgeball>(true).ToList();
            }
        }
        [Range(1, 36)]
        public int sampleCount = 10;

        public void ResetDodgeballs()
        {
            var random = new Random();
            
            foreach (Dodgeball dodgeball in dodgeballs)
            {
                // Turn off all dodgeballs
                dodgeball.gameObject.SetActive(false);
            }

            // Take random dodgeballs
            foreach (Dodgeball dodgeball in dodgeballs.OrderBy(x => random.Next()).Take(sampleCount).ToList())
            {
                dodgeball.gameObject.SetActive(true);
            }
        }
    }
    
}
