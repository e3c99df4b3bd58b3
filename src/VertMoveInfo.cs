/*
 * Animates one vertex of a deformable outline. The vertex drifts randomly within about 5% of its
 * Original vector and is shifted along Original by an eased offset averaged with its Prev and Next
 * neighbours. Tick advances both animations each call, SetOffset starts a new offset tween, and
 * CalculatePosition reads the combined result. Prev and Next must be assigned before
 * CalculatePosition is read, because it dereferences both.
 */
using System;
using UnityEngine;

public class VertMoveInfo {

	#region Random movement
	private static readonly System.Random Rnd = new System.Random();
	private Vector3 _from;
	private Vector3 _to;
	public Vector3 Original; // Оригинальный вектор
	public Vector3 LocalVertPosition; // Текущая позиция вектора
	private Vector3 _current; // Текущий радиус-вектор
	private float _randomMovementPercent;
    #endregion

    public Vector3 CalculatePosition { get {
			// Averaging the three offsets smooths the shape. For example, neighbour offsets 0, 0.3
			// and 0 give 0.1, so this vertex moves back by 0.1 times Original.
			var target = (Prev._offsetAmount + _offsetAmount + Next._offsetAmount)/3;
			return _current - (Original)*target;
		}
	}

	private float _offsetFrom = 0;
	private float _offsetTo = 0;
	private float _offsetAmount = 0;
    private readonly float _offsetDuration = 0.2f;
    private float _offsetCurrentDuration = 0;
    private float _randomMovementTime;
    private float _randomMovementDuration;

    public VertMoveInfo Prev = null;
    public VertMoveInfo Next = null;
    public int index = 0;

	public enum EaseType {
		easeInOutSine,
	}

	public EaseType easeType = EaseType.easeInOutSine;

	public VertMoveInfo(int index, Vector3 target, float degrees = 0f) {
		this.index = index;
		_current = _to = _from = Original = target.Rotate(degrees);

		_randomMovementDuration = 1f;
		_randomMovementTime = 1f;
		RefreshRandomMove();
	}


	public void Tick(float delta) {
		TickOffset(delta);
		TickRandomMovement(delta);
	}

	/// <summary>
	/// Обработка движения вершин от тика к тику
	/// </summary>
	private void TickRandomMovement(float delta) {
		// Negative deltas are ignored, and a drift that has reached percent 1 stays put until
		// RefreshRandomMove resets it.
		if(delta < 0 || _randomMovementPercent >= 1)
			return;
		_randomMovementTime += delta;
		_randomMovementPercent = (_randomMovementTime/_randomMovementDuration);
		if(_randomMovementPercent > 1f) _randomMovementPercent = 1f;

		_current.x = easeInOutSine(_from.x, _to.x, _randomMovementPercent);
		_current.y = easeInOutSine(_from.y, _to.y, _randomMovementPercent);
		// When the duration is reached, a new target is picked starting from the current point, so
		// the drift continues without a jump.
		if(_randomMovementTime >= _randomMovementDuration) RefreshRandomMove();
	}

	/// <summary>
	/// Движения увелечения радиуса помещеняя в центр
	/// </summary>
	/// <param name="delta"></param>
	private void TickOffset(float delta) {
        // Once the 0.2 s tween has elapsed, further ticks do nothing. An overshooting tick clamps
        // to exactly _offsetTo.
        if(_offsetCurrentDuration >= _offsetDuration)
			return;
		_offsetCurrentDuration += delta;
		var ratio = _offsetCurrentDuration/_offsetDuration;
		if(ratio > 1) {
			ratio = 1;
			_offsetAmount = _offsetTo;
		} else {
			// easeInSine starts slowly and speeds up. At ratio 0.5 it has covered about 29% of the
			// way, because 1 - cos(pi/4) is about 0.29.
			_offsetAmount = easeInSine(_offsetFrom, _offsetTo, ratio);
		}
	}

    // Обновление случайного перемещения
    private void RefreshRandomMove() {
		// rndCoef 0 (one chance in four) shrinks the target and 1 to 3 grow it, by less than 5%.
		// For example, rnd 0.04 gives a multiplier of 0.96 or 1.04.
		var rndCoef = Rnd.Next(0, 4); // Рандомное движение
		var rnd = (float)(Rnd.NextDouble()*0.05f);
		var multiplyer = 1f + (rndCoef == 0 ? -1 : 1) * rnd;
		_to = Original*multiplyer;
		_from = _current;
		_randomMovementTime = 0f;
		_randomMovementPercent = 0;

        // При увелечении вершин идет сначало замедление и потом увелечение и этот участок делает более быстрое увелечение,
        // для более хорошего вида
        if (_offsetAmount == 0) {
            // With no offset applied, a drift lasts 0.9 to 1.2 s. Otherwise it lasts 0.3 to 0.5 s.
            _randomMovementDuration = (float)Rnd.NextDouble()*0.3f + 0.9f;
        } else {
            _randomMovementDuration = (float)Rnd.NextDouble()*0.2f + 0.3f;
        }
	}

	/// <summary>
	/// Ignores the current target, and with chooseMax ignores any value not above it. The timer
	/// restarts only when the offset is zero or the tween has finished, so retargeting mid-tween
	/// keeps the elapsed time while starting from the current amount.
	/// </summary>
	public void SetOffset(float off, bool chooseMax = false) {
		if(off == _offsetTo)
			return;
		if(chooseMax && off <= _offsetTo)
			return;
		if(_offsetAmount == 0 || _offsetCurrentDuration >= _offsetDuration)
			_offsetCurrentDuration = 0;
		_offsetFrom = _offsetAmount;
		_offsetTo = off;
	}

    /// <summary>
    /// Установка размера вершины без движений
    /// </summary>
    /// <param name="scale">Размер вершины</param>
    public void SetScale(float scale) {
        // Sets only LocalVertPosition. The animated drift and offset held in _current are
        // untouched.
        LocalVertPosition = scale * Original;
    }

	private static float easeInOutSine(float start, float end, float value) {
		end -= start;
		// Cosine ease: value 0 gives start, 0.5 gives the midpoint and 1 gives end.
		return -end*0.5f*(Mathf.Cos(Mathf.PI * value) - 1) + start;
	}
	private static float easeInSine(float start, float end, float value) {
		end -= start;
		return -end * Mathf.Cos(value * (Mathf.PI*0.5f)) + end + start;
	}
}
