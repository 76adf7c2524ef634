/*
 * A floor tile that FloorPopupController lowers and raises with DOTween moves on its local Y; it
 * records its authored local position on Awake and plays the shared tile-raise sound on each
 * raise.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FloorPopupPanel : MonoBehaviour
{
    public bool Raisable = false;
    public Vector3 initPosition;

    private AudioSource audioSource;
    private FloorPopupController popupController;

    private void Awake()
    {
        this.initPosition = this.transform.localPosition;
        this.AssignPopupController();
    }

    public void ResetPos(float time)
    {
        this.transform.DOLocalMoveY(0, time);
        
    }

    /// <summary>
    /// Tweens to local Y 0 over 0.2 s, or 0.01 s with noResetAnimation, then from there up by amt
    /// over time with a cubic ease-in, so the end height is amt rather than amt added to the old
    /// height. It then plays the shared tileRaise clip and gives that source a random pitch between
    /// 0.85 and 1.25.
    /// </summary>
    public void Raise(float amt, float time, int delay = 1, bool noResetAnimation = false)
    {
        if (!this.popupController)
        {
            this.AssignPopupController();
        }


        float tweenTime = 0.2f;
        if (noResetAnimation) tweenTime = 0.01f;
        
        this.transform.DOLocalMoveY(0, tweenTime).OnComplete(() =>
        {
            this.transform.DOLocalMoveY(this.transform.localPosition.y + amt, time).SetEase(Ease.InCubic);
        });
        SoundProfile.Instance.tileRaise?.PlayOneShot(SoundProfile.Instance.tileRaise?.clip);
        SoundProfile.Instance.tileRaise.pitch = UnityEngine.Random.Range(0.85f, 1.25f);
    }

    /// <summary>
    /// Finds the controller among the parents and makes sure the tile has an AudioSource, adding
    /// one if absent.
    /// </summary>
    private void AssignPopupController()
    {
        this.popupController = this.GetComponentInParent<FloorPopupController>();
        this.audioSource = this.GetComponent<AudioSource>();
        if (!this.audioSource)
        {
            this.audioSource = this.gameObject.AddComponent<AudioSource>();
        }
    }
}
