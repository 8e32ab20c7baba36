/*
 * Resets the record, game count and total score once, when the saved version tag differs from the
 * current one.
 */
using UnityEngine;

public class UpDate : MonoBehaviour {
    private void Awake()
    {
        if (PlayerPrefs.GetString("GameVer", "null") != "1.07")
        {
            PlayerPrefs.SetInt("RecordScore", 0);
            PlayerPrefs.SetInt("StatGame", 0);
            PlayerPrefs.SetInt("StatVsegoScore", 0);
            PlayerPrefs.SetString("GameVer", "1.07");
        }
    }
}
