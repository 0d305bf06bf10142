/*
 * Updates HUD elements: heart sprites from a health value, item counter texts, and the hotbar
 * marker position.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class HeartCounter : MonoBehaviour
{
    public Image[] hearts;

    public Image[] hotbarSlots;
    public TextMeshProUGUI[] counters;

    public Image hotbarSelect;

    public Sprite fullHeart;
    public Sprite halfHeart;
    public Sprite emptyHeart;

    public void UpdateHealth(int health)
    {
        for(int i = 0; i < hearts.Length; i++)
        {
            // Each heart holds two health points: health 5 makes hearts 0 and 1 full, heart 2 half
            // and the rest empty; negative health leaves all empty.
            if(i < health/2)
            {
                hearts[i].sprite = fullHeart;
            } else if(i == health / 2 && health % 2 == 1)
            {
                hearts[i].sprite = halfHeart;
            } else
            {
                hearts[i].sprite = emptyHeart;
            }
        }
    }

    public void UpdateItemCounters(int[] count)
    {
        // Iterates over count, so counters must have at least as many entries.
        for(int i = 0; i < count.Length; i++)
        {
            counters[i].text = count[i].ToString();
        }
    }

    public void SetHotbarSlot(int n)
    {
        hotbarSelect.transform.position = hotbarSlots[n].transform.position;
    }
}
