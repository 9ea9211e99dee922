/*
 * Turns the local player's world position into a map grid label: a number for x and two letters
 * for y, measured from the current map's origin in MapPositions. UpdateMap must set that origin
 * first. Update then writes the label to three UI texts each frame, and GetWorldPosition maps a
 * label back to world space.
 */
using System;
using Cinemachine;
using Mirror;
using Pathfinding;
using TMPro;
using UnityEngine;

public class CoordinateSystem : NetworkBehaviour
{
    public CanvasController CanvasController;
    public TextMeshProUGUI positionText;
    public TextMeshProUGUI positionText2;
    public TextMeshProUGUI positionText3;
    public Player Player;

    float x;
    float y;
    /// <summary>
    /// This alphabet has 23 letters, with no Q, W or X, so each first letter covers 23 rows.
    /// </summary>
    char[] letters = "ABCDEFGHIJKLMNOPRSTUVYZ".ToCharArray();
    public MapPositions MapPositions;
    void Start()
    {
        if (!isLocalPlayer) return;
        CanvasController = GameObject.Find("CanvasController").GetComponent<CanvasController>();

        positionText = CanvasController.CoordinateText;
        positionText2 = CanvasController.CoordinateText2;
        positionText3 = CanvasController.CoordinateText3;
        MapPositions = CanvasController.MapPositions;
    }

    void Update()
    {
        if (!isLocalPlayer) return;

            // Convert.ToInt32 rounds to the nearest integer: if the player is 0.15 past the
            // origin, (0.15+0.65)×38.5 = 30.8 becomes 31.
            int _x = Convert.ToInt32((transform.position.x - x + 0.65f) * 38.5f);

            try
            {
                // Example: 0.3 below the origin gives 0.8×50.5 = 40.4, which rounds to 40 and
                // reads "BS". A negative row makes the index throw, and the empty catch leaves the
                // texts unchanged for that frame.
                string _y = NumberToLetter(Convert.ToInt32((0.5f - transform.position.y + y) * 50.5f));
                
                positionText.text = Player.Map + " - " + _x + " " + _y;
                positionText2.text = Player.Map + " - " + _x + " " + _y;
                positionText3.text = Player.Map + " - " + _x + " " + _y;
            }
            catch { }
    }

    public void UpdateMap(string map)
    {
        if (!isLocalPlayer) return;
        // "2-3" is looked up as "2/3"; an unknown map falls back to the "1/1" origin.
        string _map = map.Replace("-", "/");
        if (!MapPositions.mapPositions.ContainsKey(_map))
        {
            _map = "1/1";
        }
        x = MapPositions.mapPositions[_map].x;

        y = MapPositions.mapPositions[_map].y;
    }

    string NumberToLetter(int number)
    {
        // The second letter is number mod 23. The first is A for 0–22, B to 45, C to 68, and D
        // from 69 on, so rows from 92 repeat D labels.
        int letter1_int = number % 23;
        char letter1 = letters[letter1_int];
        string result;
        if (number < 23)
        {
            result = $"A{letter1}";
        }
        else if (number >= 23 && number < 46)
        {
            result = $"B{letter1}";
        }
        else if (number >= 46 && number < 69)
        {
            result = $"C{letter1}";
        }
        else
        {
            result = $"D{letter1}";
        }
        
        return result;
    }

    public Vector2 GetWorldPosition(int posX, string posY)
    {
        int inputY = LetterToNumber(posY);
        // The scales here (25 and 27) differ from the ones Update uses (38.5 and 50.5).
        float calculatedX = (posX / 25f) + x - 0.65f;
        float calculatedY = 0.55f + y - inputY / 27f;
        return new Vector2(calculatedX, calculatedY);
    }

    int LetterToNumber(string letter)
    {
        string letters = "ABCDEFGHIJKLMNOPRSTUVYZ";
        char[] letterArray = letters.ToCharArray();

        char firstLetter = letter[0];
        char secondLetter = letter[1];

        int letter2_index = Array.IndexOf(letterArray, secondLetter);

        // "BS" gives 1×23+17 = 40. At least two characters are required, and a second letter
        // outside the alphabet gives index -1.
        return (firstLetter - 'A') * 23 + letter2_index;
    }
}
