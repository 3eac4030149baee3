// Stand-in for the vector spline shape plug-in: a shape component the game only keeps references to.
using UnityEngine;

public class RageSpline : MonoBehaviour { }
