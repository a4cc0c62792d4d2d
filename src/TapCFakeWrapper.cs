/*
 * Empty ITapCWrapper implementation; constructing it creates no GameObject and adds nothing to the
 * scene.
 */
using UnityEngine;

public class TapCFakeWrapper : ITapCWrapper {}
