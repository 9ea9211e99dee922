/*
 * Carries the name, tag and leader strings used to create a fleet.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Mirror;

public class CreateFleetDto
{
  public string Name { get; set; }
  public string Tag { get; set; }
  public string Leader { get; set; }
}
