using UnityEngine;

// Finds the 2D colliders inside an area on the named layers. The buffer is made once and reused,
// so it also caps how many colliders one query reports.
public class AreaCaster
{
    private int layerMask;

    public Collider2D[] ContactingCollidersArray { get; private set; }
    public int NumContactedColliders { get; private set; }

    public AreaCaster(int maxContactedColliders, params string[] layerNames)
    {
        ContactingCollidersArray = new Collider2D[maxContactedColliders];
        layerMask = LayerMask.GetMask(layerNames);
    }

    public void UpdateWithCircle(Vector2 center, float radius)
    {
        NumContactedColliders = Physics2D.OverlapCircleNonAlloc(center, radius, ContactingCollidersArray, layerMask);
    }

    // The two points are opposite corners of the rectangle.
    public void UpdateWithRectangle(Vector2 pointA, Vector2 pointB)
    {
        NumContactedColliders = Physics2D.OverlapAreaNonAlloc(pointA, pointB, ContactingCollidersArray, layerMask);
    }
}
