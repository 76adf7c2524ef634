/*
 * Fades a post-processing volume's weight linearly to zero over the given seconds with DOTween,
 * then deactivates the given stacked camera and this object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace GALVOTIA.Video.V009
{
    public class HandleVolume : MonoBehaviour
    {
        [SerializeField]
        private Volume _vol;

        private void Awake()
        {
            _vol = GetComponent<Volume>();
        }

        public void GraduallyReduceWeight(float timeToReduceOver, Camera stackedPostCamera)
        {
            // The getter and setter lambdas let DOTween drive the weight property;
            // stackedPostCamera must be non-null when the tween completes.
            DOTween.To(()=> _vol.weight, x=> _vol.weight = x, 0, timeToReduceOver).SetEase(Ease.Linear).OnComplete(() =>
            {
                stackedPostCamera.gameObject.SetActive(false);
                gameObject.SetActive(false);
            });
        } 
    }
}
