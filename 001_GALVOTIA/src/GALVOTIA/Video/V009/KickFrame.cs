/*
 * A recorded replay frame that also carries an integer kick action value.
 */
using GALVOTIA.Recording.Replay;
using System;
using UnityEngine;

namespace GALVOTIA.Video.V009
{
    [Serializable]
    public class KickFrame : Frame
    {
        public int actionValue;
    }
}
