/*
 * Demo tween: target rises while rotating, then squashes on Y, shifting X across the full two
 * seconds, yoyoed four times.
 */
using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour {

    public Transform target;

	void Start () {

        var s = DOTween.Sequence();
        s.Append(target.DOMoveY(2f, 1f));
        s.Join(target.DORotate(new Vector3(0, 135f, 0), 1f));
        s.Append(target.DOScaleY(0.2f, 1f));
        s.Insert(0, target.DOMoveX(4f, s.Duration()).SetRelative());

        s.SetLoops(4, LoopType.Yoyo);
	}

}
