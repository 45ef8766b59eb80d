// Stand-in for NGUI's UIDragScrollView: drags would pass from its object to the scroll view above
// it; no touch drags a scroll view here, so it does nothing.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
}
