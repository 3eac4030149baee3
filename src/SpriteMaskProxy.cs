/*
 * Declares an empty component with no fields, methods or behaviour.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class SpriteMaskProxy : MonoBehaviour
{
}
