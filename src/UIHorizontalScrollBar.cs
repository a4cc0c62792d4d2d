/*
 * Pages a content container horizontally, one element at a time, with each element spaced by a
 * fixed interval, so that element index i sits at container x = -i * interval. Init must run first
 * to store the element count and spacing. A press on the collider starts a drag that moves the
 * container with the pointer and updates the current index live. Release snaps the container to an
 * element through a short tween. OnScroll fires on every position change and OnIndexChanged
 * whenever the chosen index changes.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class UIHorizontalScrollBar : MonoBehaviour {
	[SerializeField]
	private BoxCollider _collider;
	[SerializeField]
	private Transform _contentContainer;

	/// <summary>
	/// Drag state, valid only between press and release and zeroed again on release.
	/// </summary>
	private bool _touchingNow;
	private float _startTouchX;
	private float _startTranslationX;
	private float _deltaTouchX;
	private float _lastFrameDeltaTouchX;
	private float _touchTimer;

	/// <summary>
	/// _startTouchIndex is the index the drag began from, and _lastFrameIndex suppresses repeated
	/// OnIndexChanged while dragging.
	/// </summary>
	private int _currentIndex;
	private int _startTouchIndex;
	private int _lastFrameIndex;
	private int _totalElements;
	private float _elementsInterval;

	public event Action OnScroll;

	private void DispatchOnScroll() {
		if (OnScroll != null) {
			OnScroll();
		}
	}

	public event Action OnIndexChanged;

	private void DispatchOnIndexChanged() {
		if (OnIndexChanged != null) {
			OnIndexChanged();
		}
	}

	public Transform ContentContainer {
		get { return _contentContainer; }
	}

	public int CurrentIndex {
		get { return _currentIndex; }
	}

	public void Init(int totalElements, float elementsInterval) {
		_collider.enabled = false;

		_touchingNow = false;
		_startTouchX = 0;
		_startTranslationX = 0;
		_deltaTouchX = 0;
		_lastFrameDeltaTouchX = 0;
		_touchTimer = 0;

		_currentIndex = 0;
		_startTouchIndex = 0;
		_lastFrameIndex = 0;
		_totalElements = totalElements;
		_elementsInterval = elementsInterval;
	}

	public void SetIndex(int index, bool immediate = false) {
		// Keeps the index inside 0 to totalElements - 1, so out-of-range requests land on the
		// nearest end element.
		_currentIndex = Mathf.Clamp(index, 0, _totalElements - 1);
		_startTouchIndex = _currentIndex;
		_lastFrameIndex = _currentIndex;

		DispatchOnIndexChanged();

		if (immediate) {
			_contentContainer.transform.localPosition = new Vector3(-_currentIndex * _elementsInterval, _contentContainer.transform.localPosition.y, _contentContainer.transform.localPosition.z);
			DispatchOnScroll();
		} else {
			_contentContainer.transform
				.DOLocalMoveX(-_currentIndex * _elementsInterval, 0.2f)
				.SetEase(Ease.OutQuad)
				.OnUpdate(DispatchOnScroll);
		}
	}

	// Update is called once per frame
	void Update () {
		RaycastHit rayhit;
		if (Input.GetMouseButtonDown(0) && Physics.Raycast(MainManager.Instance.GlobalCameraUnity.ScreenPointToRay(Input.mousePosition), out rayhit) && rayhit.collider == _collider) {
			// Stops any snap tween still running so it does not fight the drag for the container
			// position.
			DOTween.Kill(_contentContainer.transform);
			_touchingNow = true;
			_startTouchX = transform.InverseTransformPoint(MainManager.Instance.GlobalCameraUnity.ScreenToWorldPoint(Input.mousePosition)).x;
			_startTranslationX = _contentContainer.transform.localPosition.x;
		} else if (Input.GetMouseButton(0) && _touchingNow) {
			_deltaTouchX = transform.InverseTransformPoint(MainManager.Instance.GlobalCameraUnity.ScreenToWorldPoint(Input.mousePosition)).x - _startTouchX;
			_touchTimer += Time.smoothDeltaTime;

			// Skips repositioning and event dispatch on frames where the pointer has not moved.
			if (!Mathf.Approximately(_deltaTouchX, _lastFrameDeltaTouchX)) {
				_contentContainer.transform.localPosition = new Vector3(_startTranslationX + _deltaTouchX, _contentContainer.transform.localPosition.y, _contentContainer.transform.localPosition.z);
				DispatchOnScroll();

				// Dragging right moves toward lower indices; e.g. interval 100, start index 2,
				// delta -160 gives round(-1.6) = -2, so index 4 (clamped to the last element).
				_currentIndex = Mathf.Clamp(_startTouchIndex - Mathf.RoundToInt(_deltaTouchX / _elementsInterval), 0, _totalElements - 1);
				if (_currentIndex != _lastFrameIndex) {
					_lastFrameIndex = _currentIndex;
					DispatchOnIndexChanged();
				}
			}

			_lastFrameDeltaTouchX = _deltaTouchX;
		} else if (Input.GetMouseButtonUp(0) && _touchingNow) {
			CompleteScrolling();
			_touchingNow = false;
			_startTouchX = 0;
			_startTranslationX = 0;
			_deltaTouchX = 0;
			_lastFrameDeltaTouchX = 0;
			_touchTimer = 0;
		}
	}

	private void CompleteScrolling() {
		// Flick rule: a short, quick drag between 20% and 100% of the interval in under 0.5 s
		// steps one element against the drag direction; e.g. interval 100, delta 30 in 0.3 s moves
		// from index 2 to 1, where plain rounding would have stayed on 2.
		if (Mathf.Abs(_deltaTouchX) < _elementsInterval && Mathf.Abs(_deltaTouchX) > _elementsInterval * 0.2f && _touchTimer < 0.5f) {
			_currentIndex = Mathf.Clamp(_startTouchIndex - (int)Mathf.Sign(_deltaTouchX), 0, _totalElements - 1);
		} else {
			_currentIndex = Mathf.Clamp(_startTouchIndex - Mathf.RoundToInt(_deltaTouchX / _elementsInterval), 0, _totalElements - 1);
		}
		_lastFrameIndex = _currentIndex;
		// The snapped index becomes the base for the next drag.
		_startTouchIndex = _currentIndex;
		DispatchOnIndexChanged();
		_contentContainer.transform
			.DOLocalMoveX(-_currentIndex * _elementsInterval, 0.2f)
			.SetEase(Ease.OutQuad)
			.OnUpdate(DispatchOnScroll);
	}
}
