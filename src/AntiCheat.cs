// Stands in for the project's AntiCheat component, absent from src: only its flag is read, and nothing in src sets it.
using UnityEngine;

public class AntiCheat : MonoBehaviour
{
    public bool IsCheatDetected;
}
