/*
 * Singleton that builds one BulletCard per bullet in GameDB, looks cards up by bullet name, and
 * reports whether a bullet can still be fired. Limited bullets read their counts from PlayerPrefs
 * at start, and infinite bullets get the -100 marker.
 */
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using UnityEngine;

public class BulletSelector : MonoBehaviour
{
    public static BulletSelector Instance;

    [SerializeField] private BulletCard bulletCardPrefab;
    private List<BulletCard> _cards;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance destroys its whole GameObject and keeps the first as Instance.
            Destroy(gameObject);
        }
    }

    public bool HasNoBusters()
    {
        // Infinite cards are skipped. The result is true when no limited card has a positive
        // count, which includes an empty list.
        foreach (var card in _cards)
        {
            if (!card.Bullet.infinite && card.CurrentBullets > 0)
            {
                return false;
            }
        }
        return true;
    }

    public bool CanShootThatBullet(string bulletName)
    {
        var card = GetCardWitnBulletName(bulletName);
        return card.Bullet.infinite || card.CurrentBullets > 0;
    }

    private BulletCard GetCardWitnBulletName(string bulletName)
    {
        // Matches the Unity object name of the Bullet, not its bulletName, and returns null when
        // nothing matches.
        return _cards.FirstOrDefault(c => c.Bullet.name == bulletName);
    }
    
    public void AddBullet(string bulletName,int number)
    {
        var card = GetCardWitnBulletName(bulletName);
        card.AddBulletCount(number);
    }

    private void Start()
    {
        _cards = new List<BulletCard>();
        Sequence sequence = DOTween.Sequence();
        sequence.PrependInterval(0.2f);
        foreach (var bullet in GameDB.Instance.bullets)
        {
            var card = Instantiate(bulletCardPrefab, transform);
            // PlayerPrefs.GetInt returns 0 for a key never saved, so a limited bullet with no
            // saved count starts empty.
            card.SetBullet(bullet, bullet.infinite ? -100 : PlayerPrefs.GetInt(bullet.bulletName));
            print(PlayerPrefs.GetInt(bullet.bulletName));
            print(bullet.bulletName);

            // Each card gets a short punch, played one after another after the 0.2 second lead
            // interval.
            sequence.Append(card.transform.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1));
            _cards.Add(card);
        }
        // Selects the first child card without animation, so no sound plays and the empty check is
        // skipped.
        transform.GetChild(0).GetComponent<BulletCard>().Select(true,false);
    }
    public void init()
    {
        _cards = new List<BulletCard>();
        Sequence sequence = DOTween.Sequence();
        sequence.PrependInterval(0.2f);
        foreach (var bullet in GameDB.Instance.bullets)
        {
            print(PlayerPrefs.GetInt(bullet.bulletName));
            print(bullet.bulletName);

        }
        // Re-selects the first child card without animation.
        transform.GetChild(0).GetComponent<BulletCard>().Select(true,false);
    }
}
