/*
 * Empty virtual hooks for subclasses: Initialize takes a camera position, and Updated takes no
 * arguments.
 */
using DoubleRaschel;
using UnityEngine;
using UnityEngine.UI;

public class UIParent : MonoBehaviour
{
    public virtual void Initialize(Vector2 camPos) { }

    public virtual void Updated() { }
}
