/*
 * Declares the character enum and a constant equal to its three values.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    public const int CHARACTER_COUNT = 3;
    
    public enum E_Character
    {
        Yann,
        Sophie,
        Dallas
    }
}
