/*
 * The constructor creates a "TapCore" GameObject at the origin carrying a TCManager component.
 */
using UnityEngine;

public class TapCCustomWrapper : ITapCWrapper
{
    public TapCCustomWrapper()
    {
        GameObject tapCore = new GameObject("TapCore");
        tapCore.AddComponent<TCManager>();
        tapCore.transform.localPosition = Vector3.zero;
    }
}
