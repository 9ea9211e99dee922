/*
 * Holds a single version string as a serialised field.
 */
using UnityEngine;

public class Version : MonoBehaviour
{
    public string VersionData;
}
