/*
 * Holds a list of positions, set in the Inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class TowerSpawnPositions : MonoBehaviour
{
    public List<Vector3> Positions;
}
