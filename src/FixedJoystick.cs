/*
 * Adds nothing to Joystick, so the background keeps its placed position.
 */
using UnityEngine;

public class FixedJoystick : Joystick
{

}
