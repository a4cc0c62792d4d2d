// TapCore SDK TCManager component: plain stand-in that does nothing.
using UnityEngine;

public class TCManager : MonoBehaviour
{
}
