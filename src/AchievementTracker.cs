/*
 * Keeps two lists of Achievement records. In achieveables, counters and earned flags drive pop-up
 * notifications and GameJolt trophies; unlockables are coin-priced skins and options shown in a
 * generated list. EarnAchievement marks an achievement earned, and SetAchievement later shows its
 * pop-up once and unlocks the matching trophy. SpawnUnlocks builds one row per unlockable, with
 * each UnlockList index matching its unlockables index. SelectUnlock, Unlock, DoUnlock and
 * RefreshUnlockColors then keep row colours, price texts and the applied-skin mark in step with
 * savedOptions. Purchases and unlocked names are written to the GameJolt data store, and
 * GameJoltSetUnlocks reads the names back.
 */
using UnityEngine;
using UnityEngine.UI;
using GameJolt.API;
using System.Collections.Generic;

public class AchievementTracker : MonoBehaviour
{
    public GameManager gameManager;

    [SerializeField]
    public Achievement[] achieveables;

    public Achievement[] unlockables;
    public GameObject[] skins;

    /// <summary>
    /// Index of the highlighted unlockable row. -1 means none, which CanBuy and Unlock treat as
    /// nothing to buy.
    /// </summary>
    public int selectedUnlock;

    public GameObject unlockPrefab;
    public List<GameObject> UnlockList = new List<GameObject>(0);

    /// <summary>
    /// Row colours by slot: 0 normal, 1 earned, 5 hidden. For a selected row: 2 unaffordable, 3
    /// earned, 4 hidden, 6 affordable.
    /// </summary>
    public Color[] unlockColors;
    public Sprite hiddenSprite;

    /// <summary>
    /// For unlockables the fields take other roles. counter is the coin price, and maxCounter is a
    /// skin index (0 or above) or -1 for the death-timer option. earned means bought, and shown
    /// means currently applied.
    /// </summary>
    [System.Serializable]
    public class Achievement
    {
        public string myName;
        public string desc;
        public string hiddenDesc;
        public Sprite sprite;
        public int counter;
        public int maxCounter;
        public bool earned;
        public bool shown;
        public bool hidden;
        public int trophyID;
    }

    /// <summary>
    /// Shows the pop-up for an earned achievement once, guarded by shown.
    /// </summary>
    public void SetAchievement(int num)
    {
        if(!achieveables[num].shown && achieveables[num].earned)
        {
            if (gameManager.useGameJoltAPI)
            {
                // If GameJolt reports the trophy as already unlocked, shown is set so no pop-up
                // appears. This only takes effect if the callback has run before the check below.
                Trophies.Get(achieveables[num].trophyID, trophy =>
                {
                    if (trophy.Unlocked)
                    {
                        achieveables[num].shown = true;
                    }
                });
            }

            if (!achieveables[num].shown)
            {
                gameManager.showingAchievement = true;
                gameManager.achieveIcon.sprite = achieveables[num].sprite;
                gameManager.achieveText[0].text = achieveables[num].myName;
                gameManager.achieveText[1].text = achieveables[num].desc;
                gameManager.UIholders[6].SetActive(true);
                gameManager.PlayAnim(true, "LeftSlide", 6);
                StartCoroutine(gameManager.SpawnMenuFX(0));
                gameManager.myAudio.PlayOneShot(gameManager.sounds[5]);

                // Trophy IDs of 0 or less are never sent to GameJolt.
                if (gameManager.useGameJoltAPI && achieveables[num].trophyID > 0)
                {
                    Trophies.Get(achieveables[num].trophyID, trophy =>
                    {
                        if (trophy != null)
                        {
                            Trophies.Unlock(trophy, null);
                            Debug.Log(string.Format("> {0} - {1} - {2} - {3}Unlocked", trophy.Title, trophy.ID, trophy.Difficulty, trophy.Unlocked ? string.Empty : "Not "));
                        }
                    });
                }

                // Set after the pop-up so that later calls, and AddPoint and ResetPoints, leave
                // this achievement alone.
                achieveables[num].shown = true;
            }
        }
    }

    /// <summary>
    /// Marks an achievement earned once its counter reaches maxCounter, or at once when maxCounter
    /// is 0. It records analytics but does not show the pop-up.
    /// </summary>
    public void EarnAchievement(int num)
    {
        if (!achieveables[num].earned)
        {
            if (achieveables[num].counter >= achieveables[num].maxCounter || achieveables[num].maxCounter == 0)
            {
                achieveables[num].earned = true;
                gameManager.DoAnalyticsAchievement(num);
            }
        }
    }

    public void ShowRandomFact()
    {
        gameManager.achieveText[0].text = "Fun Fact!";
        // The body starts as the title text and stays that way if fact 3 finds nothing to report.
        gameManager.achieveText[1].text = gameManager.achieveText[0].text;
        gameManager.UIholders[6].GetComponent<Button>().interactable = false;
        // Integer Random.Range excludes the upper bound, so facts 0 to 4 are possible.
        int fact = Random.Range(0, 5);
        if (fact == 0)
        {
            gameManager.achieveText[1].text = gameManager.savedOptions.lifetimeCoins > 1 ? "You've collected " + gameManager.savedOptions.lifetimeCoins + " coins over your lifetime!" : gameManager.savedOptions.lifetimeCoins > 0 ? "You've collected only 1 coin in your lifetime! They're worth 10 points you know!" : "You've never picked up a single coin! They're worth 10 points you know!";
        }
        else if (fact == 1)
        {
            gameManager.achieveText[1].text = "You've hopped " + gameManager.savedOptions.lifetimeMove + " spaces forward over your life!";
        }
        else if (fact == 2)
        {
            gameManager.achieveText[1].text = "You've died a total of " + gameManager.savedOptions.deaths + " times.";
        }
        else if (fact == 3)
        {
            int deathType = 0;
            // Finds the death type with the highest count from index 1 up. Ties keep the earlier
            // index, and index 0 is never reported.
            for (int x = 1; x < gameManager.savedOptions.deathScore.Length; x++)
            {
                if (gameManager.savedOptions.deathScore[x] > gameManager.savedOptions.deathScore[deathType] && gameManager.savedOptions.deathScore[x] > 0)
                {
                    deathType = x;
                }
            }
            if (deathType > 0)
            {
                gameManager.achieveText[1].text = "You've been killed by " + ((GameManager.deathTypes)deathType).ToString() + " more than anything else.";
            }
        }
        else if (fact == 4)
        {
            gameManager.achieveText[1].text = "You can sign up for our newsletter here to be mailed about updates!";
            // Only this fact makes the pop-up clickable.
            gameManager.UIholders[6].GetComponent<Button>().interactable = true;
        }
        gameManager.UIholders[6].SetActive(true);
        gameManager.PlayAnim(true, "LeftSlide", 6);
    }

    /// <summary>
    /// Applies an unlockable. A skin replaces any applied skin and is put on the player; the -1
    /// entry copies its shown flag into the death-timer option.
    /// </summary>
    public void DoUnlock(int unlockNum)
    {
        if(unlockables[unlockNum].maxCounter >= 0)
        {
            DeselectSkins();
            // Reads selectedUnlock, but both callers pass selectedUnlock, so it names the same
            // entry as unlockNum.
            gameManager.savedOptions.curSkin = unlockables[selectedUnlock].maxCounter;
            unlockables[unlockNum].shown = true;
            gameManager.player.GetComponent<PlayerController>().ChangeSkin(skins[unlockables[unlockNum].maxCounter]);
        }
        else if (unlockables[unlockNum].maxCounter == -1)
        {
            gameManager.savedOptions.deathTimer = unlockables[unlockNum].shown;
        }
    }

    /// <summary>
    /// Rebuilds the unlock list. Row i always describes unlockables[i], which every other method
    /// relies on when indexing UnlockList.
    /// </summary>
    public void SpawnUnlocks()
    {
        int i = 0;
        for (i = 0; i < UnlockList.Count; i++)
        {
            Destroy(UnlockList[i]);
        }
        UnlockList.Clear();
        for (i = 0; i < unlockables.Length; i++)
        {
            GameObject go = Instantiate(unlockPrefab, Vector3.zero, Quaternion.identity);
            ListButton list = go.GetComponent<ListButton>();
            go.transform.SetParent(gameManager.UIholders[10].transform, false);
            UnlockList.Add(go);
            list.UItext[0].text = unlockables[i].myName;
            list.UItext[1].text = unlockables[i].hidden ? unlockables[i].hiddenDesc : unlockables[i].desc;
            // Price text is blank for bought or hidden entries.
            list.UItext[2].text = unlockables[i].earned || unlockables[i].hidden ? string.Empty : unlockables[i].counter + string.Empty;
            list.icon.sprite = unlockables[i].hidden ? hiddenSprite : unlockables[i].sprite;
            RefreshUnlockColors(UnlockList.Count - 1);
        }
        // The buy button stays disabled until SelectUnlock picks an affordable entry.
        gameManager.specialButtons[2].GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Highlights a row and restores the previous one's colour. Selecting an owned entry applies it
    /// at once, toggling the -1 option; selecting an affordable unowned entry enables the buy
    /// button.
    /// </summary>
    public void SelectUnlock(int newSelected)
    {
        if (selectedUnlock > -1)
        {
            UnlockList[selectedUnlock].GetComponent<Image>().color = unlockables[selectedUnlock].hidden? unlockColors[5] : unlockables[selectedUnlock].earned ? unlockColors[1] : unlockColors[0];
        }
        UnlockList[newSelected].GetComponent<Image>().color = unlockables[newSelected].hidden ? unlockColors[4] : unlockables[newSelected].earned ? unlockColors[3] : CanBuy(newSelected) ? unlockColors[6] : unlockColors[2];
        selectedUnlock = newSelected;
        if (unlockables[selectedUnlock].earned)
        {
            gameManager.specialButtons[2].GetComponent<Button>().interactable = false;

            
            if (unlockables[selectedUnlock].maxCounter < 0)
            {
                // Entries with negative maxCounter act as on/off switches, so each selection flips
                // them.
                unlockables[selectedUnlock].shown = !unlockables[selectedUnlock].shown;
            }

            DoUnlock(selectedUnlock);
            if (!unlockables[selectedUnlock].earned || unlockables[selectedUnlock].hidden)
            {
                UnlockList[selectedUnlock].GetComponent<ListButton>().UItext[3].transform.parent.gameObject.SetActive(false);
            }
            else
            {
                UnlockList[selectedUnlock].GetComponent<ListButton>().UItext[3].transform.parent.gameObject.SetActive(true);
                UnlockList[selectedUnlock].GetComponent<ListButton>().UItext[3].text = unlockables[selectedUnlock].shown ? "X" : string.Empty;
            }
        }
        else if (CanBuy(selectedUnlock))
        {
            gameManager.specialButtons[2].GetComponent<Button>().interactable = true;
        }
        
    }

    /// <summary>
    /// Clears the applied flag and X mark on every skin entry, leaving entries with negative
    /// maxCounter untouched.
    /// </summary>
    public void DeselectSkins()
    {
        for (int c = 0; c < unlockables.Length; c++)
        {
            if (unlockables[c].maxCounter >= 0)
            {
                unlockables[c].shown = false;
                UnlockList[c].GetComponent<ListButton>().UItext[3].text = string.Empty;
            }
        }
    }

    /// <summary>
    /// Buys the selected entry if it is unowned and affordable. It records the spend locally and in
    /// the GameJolt data store and applies the entry, then refreshes every row because the
    /// remaining balance changed.
    /// </summary>
    public void Unlock()
    {
        if (selectedUnlock > -1 && !unlockables[selectedUnlock].earned && CanBuy(selectedUnlock))
        {
            unlockables[selectedUnlock].earned = true;
            if (unlockables[selectedUnlock].maxCounter > 0)
            {
                // Only skins with maxCounter above 0 count toward achievement 10.
                EarnAchievement(10);
            }
            gameManager.savedOptions.spentCoins += unlockables[selectedUnlock].counter;
            GameJolt.API.DataStore.Set("lifetimeCoins", gameManager.savedOptions.lifetimeCoins + string.Empty, false, success =>
            {

            });
            GameJolt.API.DataStore.Set("spentCoins", gameManager.savedOptions.spentCoins + string.Empty, false, success =>
            {

            });
            string unlockName = unlockables[selectedUnlock].myName;
            // Unlocked names are kept in one stored string: the name is appended when the string
            // exists, and the string is created otherwise.
            GameJolt.API.DataStore.Get("Unlocks", false, value =>
            {
                if (value != null)
                {
                    DataStore.Update("Unlocks", unlockName, DataStoreOperation.Append, false, null);
                }
                else
                {
                    DataStore.Set("Unlocks", unlockName, false, success =>
                    {

                    });
                }
            });

            UnlockList[selectedUnlock].GetComponent<ListButton>().UItext[2].text = string.Empty;
            UnlockList[selectedUnlock].GetComponent<Image>().color = unlockColors[1];
            DoUnlock(selectedUnlock);
            GameJolt.API.DataStore.Set("curSkin", gameManager.savedOptions.curSkin + string.Empty, false, success =>
            {

            });
            gameManager.UpdateCoins();
        }
        for(int u = 0; u < UnlockList.Count; u++)
        {
            RefreshUnlockColors(u);
        }
    }

    /// <summary>
    /// Redraws one row: price text, red price when unaffordable, applied mark and base colour.
    /// </summary>
    public void RefreshUnlockColors(int unlockNum)
    {
        ListButton list = UnlockList[unlockNum].GetComponent<ListButton>();
        list.UItext[2].text = unlockables[unlockNum].earned || unlockables[unlockNum].hidden  ? string.Empty : unlockables[unlockNum].counter + string.Empty;
        // For every entry, shown is forced to match whether that entry's maxCounter equals
        // curSkin.
        if (unlockables[unlockNum].shown && gameManager.savedOptions.curSkin != unlockables[unlockNum].maxCounter)
        {
            unlockables[unlockNum].shown = false;
        }
        else if (gameManager.savedOptions.curSkin == unlockables[unlockNum].maxCounter)
        {
            unlockables[unlockNum].shown = true;
        }
        if (!unlockables[unlockNum].earned || unlockables[unlockNum].hidden)
        {
            list.UItext[3].transform.parent.gameObject.SetActive(false);
        }
        else
        {
            list.UItext[3].transform.parent.gameObject.SetActive(true);
            list.UItext[3].text = unlockables[unlockNum].shown ? "X" : string.Empty;
        }
        if (!CanBuy(unlockNum))
        {
            list.UItext[2].color = Color.red;
        }
        UnlockList[unlockNum].GetComponent<Image>().color = unlockables[unlockNum].hidden ? unlockColors[5] :  unlockables[unlockNum].earned ? unlockColors[1]: unlockColors[0];
    }

    /// <summary>
    /// Affordable means the price is at most lifetimeCoins minus spentCoins and the entry is not
    /// hidden. For example, 120 earned and 70 spent allows a price of 50. Index -1 is never
    /// affordable.
    /// </summary>
    public bool CanBuy(int unlockNum)
    {
        if (unlockNum > -1)
        {
            return unlockables[unlockNum].counter <= gameManager.savedOptions.lifetimeCoins - gameManager.savedOptions.spentCoins && !unlockables[unlockNum].hidden;
        }
        return false;
    }

    public bool CanBuyAnything()
    {
        for(int i = 0; i < unlockables.Length; i++)
        {
            if(CanBuy(i) && !unlockables[i].earned)
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hides entries 3 and 4 below 50 and 100 lifetime coins, and hides entry 0 until more than 3
    /// levels are beaten.
    /// </summary>
    public void UnhideUnlocks()
    {
        unlockables[3].hidden = gameManager.savedOptions.lifetimeCoins < 50;
        unlockables[4].hidden = gameManager.savedOptions.lifetimeCoins < 100;
        unlockables[0].hidden = gameManager.savedOptions.lifetimeBeatenLevels <= 3;
    }

    /// <summary>
    /// Marks as earned each unlockable whose name appears anywhere in the stored Unlocks string,
    /// since the match uses Contains.
    /// </summary>
    public void GameJoltSetUnlocks()
    {
        if (gameManager.useGameJoltAPI)
        {
            DataStore.Get("Unlocks", false, value =>
            {
                if (value != null)
                {
                    for (int i = 0; i < unlockables.Length; i++)
                    {
                        if (value.Contains(unlockables[i].myName))
                        {
                            unlockables[i].earned = true;
                        }
                    }
                }
            });
        }
    }

    /// <summary>
    /// Counters only change until the achievement's pop-up has been shown.
    /// </summary>
    public void AddPoint(int num)
    {
        if (!achieveables[num].shown)
        {
            achieveables[num].counter += 1;
        }
    }

    public void ResetPoints(int num)
    {
        if (!achieveables[num].shown)
        {
            achieveables[num].counter = 0;
        }
    }
}
