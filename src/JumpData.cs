/*
 * Drives a two-leg vertical hop frame by frame. CurrentY moves from a start height to a
 * destination and then back to the start, each leg easing in quadratically over its own duration.
 * Init with arguments starts or resumes a hop, and Update must then be called once per frame to
 * advance it by Time.deltaTime. IsValid stays true until the return leg finishes.
 */
using UnityEngine;

public class JumpData {
    float _timeTo;
    float _timeBack;
    float _startY;
    float _destinationY;
    float _distanceY;
    /// <summary>
    /// 0 means idle, 1 means the outward leg, 2 means the return leg.
    /// </summary>
    int _currentPhase;
    float _currentTime;

    public JumpData() {
        Init();
    }

    public float CurrentY {
        get;
        private set;
    }

    public void Init() {
        CurrentY = 0.0f;
        _currentTime = _distanceY = _destinationY = _startY = _timeBack = _timeTo = 0.0f;
        _currentPhase = 0;
    }

    public void Init(float timeTo, float timeBack, float startY, float destinationY, float currentY) {
        CurrentY = currentY;
        _timeTo = timeTo;
        _timeBack = timeBack;
        _startY = startY;
        _destinationY = destinationY;
        _distanceY = Mathf.Abs(destinationY - startY);
        _currentPhase = 1;
        // Resumes from any height by inverting the ease: the covered fraction is clamped to [0,
        // 1], and its square root is scaled by timeTo. Start 0, destination 4 and current 1 give a
        // fraction of 0.25 and a root of 0.5; with timeTo 2 the start time is 1, where the ease
        // again yields height 1.
        _currentTime = UneaseQuadIn(Mathf.Clamp(Mathf.Abs(currentY - _startY) / _distanceY, 0.0f, 1.0f)) * _timeTo;
    }

    public void Update() {
        switch (_currentPhase) {
            case 1:
                if (_currentTime < _timeTo) {
                    // Position comes from the time reached before this frame's delta is added, so
                    // it trails the clock by one frame.
                    CurrentY = _startY + EaseQuadIn(_currentTime / _timeTo) * _distanceY;
                    _currentTime += Time.deltaTime;
                } else {
                    // Snaps exactly to the destination and restarts the clock for the return leg.
                    CurrentY = _destinationY;
                    _currentTime = 0.0f;
                    _currentPhase = 2;
                }
                break;
            case 2:
                if (_currentTime < _timeBack) {
                    CurrentY = _destinationY - EaseQuadIn(_currentTime / _timeBack) * _distanceY;
                    _currentTime += Time.deltaTime;
                } else {
                    CurrentY = _startY;
                    _currentPhase = 0;
                }
                break;
        }
    }

    public bool IsValid() {
        return _currentPhase != 0;
    }

    float EaseQuadIn(float t) {
        return t * t;
    }

    float UneaseQuadIn(float t) {
        return Mathf.Sqrt(t);
    }
}
