/*
 * Value snapshot of one touch, built either from a Unity Touch or from explicit fields, such as
 * for a mouse pointer. Every property is read-only outside the struct, and ToString joins them
 * with commas.
 */
using System;
using UnityEngine;
public struct tk2dUITouch
{
  /// <summary>
  /// Finger ID given to a pointer that comes from the mouse rather than from a touch.
  /// </summary>
  public const int MOUSE_POINTER_FINGER_ID = 9999;
      
  /// <summary>
  /// The this() call is needed because a struct constructor must assign every auto-property backing
  /// field before the property setters can run.
  /// </summary>
  public tk2dUITouch(TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime) : this()
  {
      phase = _phase;
      fingerId = _fingerId;
      position = _position;
      deltaPosition = _deltaPosition;
      deltaTime = _deltaTime;
  }
  
  /// <summary>
  /// Copies each field of the Touch; since Touch is a value type, later changes to the source don't
  /// reach this snapshot.
  /// </summary>
  public tk2dUITouch(Touch touch) : this()
  {
      phase = touch.phase;
      fingerId = touch.fingerId;
      position = touch.position;
      deltaPosition = touch.deltaPosition;
      deltaTime = touch.deltaTime;
  }
  
  // A unique number assigned for each finger touch
  public int fingerId
  {
    get; private set;
  }
  public TouchPhase phase
  {
    get; private set;
  }
  public Vector2 position
  {
    // Position of the touch in screen coordinates
    get; private set;
  }
      
  public Vector2 deltaPosition
  {
    get; private set;
  }
      
  public float deltaTime
  {
    get; private set;
  }
      
  /// <summary>
  /// Order is phase, fingerId, position, deltaPosition, deltaTime; each Vector2 prints with its own
  /// comma, so splitting on commas gives more than five parts.
  /// </summary>
  public override String ToString()
  {
      return phase.ToString() + ","+ fingerId  + ","+ position + ","+ deltaPosition + ","+ deltaTime;
  }
}
