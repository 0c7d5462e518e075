/*
 * Looks up the GameManager by object name when none is assigned, then on click selects the
 * unlockable whose name matches the text of the first label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListButton: MonoBehaviour {

    public GameManager gameManager;
    public Text[] UItext;
    public Image icon;
    // Use this for initialization
    public void Start() {
        if (gameManager == null) {
            gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        }
    }
    public void ClickUnlockable() {
        string n = UItext[0].text;
        int i = 0;
        // Only the first matching name is selected; if none matches, nothing happens.
        for (i = 0; i < gameManager.achieves.unlockables.Length; i++) {
            if (gameManager.achieves.unlockables[i].myName == n) {
                gameManager.achieves.SelectUnlock(i);
                break;
            }
        }
    }
}
