// BezierPoint (Bezier Curve Editor asset): working replacement; an anchor at its transform's position with two handles as offsets from it (handle1 toward the previous anchor, handle2 toward the next).
using UnityEngine;

public class BezierPoint : MonoBehaviour
{
	public Vector3 handle1;
	public Vector3 handle2;
}
