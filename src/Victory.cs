using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The end panels. A win flies one star per earned star to the counter, then pays the rewards once
/// the counter reaches the unlock count.
/// </summary>
public class Victory : MonoBehaviour
{
    [SerializeField] private GameObject winPanel, losePanel;
    [SerializeField] private Transform[] winStars;
    [SerializeField] private Stars stars;
    [SerializeField] private StarFly starFlyPrefab;
    [SerializeField] private Transform rewards;
    [SerializeField] private BulletCard rewardCardPrefab;

    public void Win(int count)
    {
        winPanel.SetActive(true);
        for (int i = 0; i < winStars.Length; i++)
        {
            winStars[i].gameObject.SetActive(i < count);
        }
        StartCoroutine(FlyStars(count));
    }

    public void Lose()
    {
        losePanel.SetActive(true);
    }

    private IEnumerator FlyStars(int count)
    {
        var flies = new List<StarFly>();
        for (int i = 0; i < count; i++)
        {
            var fly = Instantiate(starFlyPrefab, winStars[i].position, Quaternion.identity, transform);
            fly.target = stars;
            flies.Add(fly);
            yield return new WaitForSeconds(0.2f);
        }
        // A star destroys itself on landing, and a destroyed object compares equal to null.
        yield return new WaitUntil(() => flies.TrueForAll(f => f == null));
        stars.Save();
        if (stars.CanUnlock())
        {
            foreach (var pair in GameManager.Instance.GetRewards())
            {
                if (pair.Value > 0)
                {
                    BulletSelector.Instance.AddBullet(pair.Key.name, pair.Value);
                    Instantiate(rewardCardPrefab, rewards).SetBullet(pair.Key, pair.Value, true);
                }
            }
            stars.SetVal(0);
            stars.Save();
        }
    }
}
