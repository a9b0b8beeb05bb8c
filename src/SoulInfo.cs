/*
 * Holds one judged soul's name, six prompts with answers, chosen realm and closing line; GameState
 * serializes it whole when saving.
 */
using UnityEngine;

[System.Serializable]
public class SoulInfo
{
    public string SoulName;
    public string Question1;
    public string Answer1;
    public string Question2;
    public string Answer2;
    public string Question3;
    public string Answer3;
    /// <summary>
    /// Stays -1 until ClickedDestination sets 0, 1 or 2.
    /// </summary>
    public int Destination = -1;
    public string Question4;
    public string Answer4;
    public string Question5;
    public string Answer5;
    public string Question6;
    public string Answer6;
    public string DestinationText;
}
