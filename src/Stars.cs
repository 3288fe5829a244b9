/*
 * Keeps the star total that StarFly objects add to and shows it as a count over GameManager's
 * unlock requirement and as image fill. The total is saved to PlayerPrefs under "Stars" only when
 * Save is called.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Stars : StarTarget
{
    private Tweener punch;
    public int StarsVal { get; private set; }
    private Vector3 startScale;

    public Transform star;

    [SerializeField] private TextMeshProUGUI starsCount;

    [SerializeField] private bool init;
    [SerializeField] private Image[] fillImage;
    [SerializeField] private AudioClip starsGet;
    [SerializeField] private AudioSource audio;

    private void Start()
    {
        punch = star.DOPunchScale(Vector3.one * 0.2f, 0.3f, 2, 1);
        startScale = star.localScale;
        // With init set and no earlier SetVal, the total starts at 0 instead of the saved value.
        StarsVal = init && StarsVal == 0 ? 0 : PlayerPrefs.GetInt("Stars");
        UpdateUI();
    }

    public void SetVal(int val)
    {
        StarsVal = val;
        UpdateUI();
    }

    private void UpdateUI()
    {
        starsCount.text = string.Format("{0}/{1}", StarsVal, GameManager.Instance.GetNubStarsToUnlock());
        foreach (var image in fillImage)
        {
            // Example: 3 stars out of 10 needed shows "3/10" and a fill of 0.3.
            image.fillAmount = (float)StarsVal / GameManager.Instance.GetNubStarsToUnlock();
        }
    }

    public void AddStars(int stars)
    {
        audio.PlayOneShot(starsGet);
        // Kills the playing punch and resets scale before restarting so overlapping punches do not
        // add up and leave the star scaled.
        if (punch.IsPlaying())
        {
            punch.Kill();
            star.localScale = startScale;
            punch = star.DOPunchScale(Vector3.one * 0.4f, 0.5f, 4, 1);
            punch.Restart();
        }
        else
            punch = star.DOPunchScale(Vector3.one * 0.4f, 0.5f, 4, 1);

        StarsVal += stars;

        if (init)
        {
            // Only init instances cap the total at the unlock requirement. Other instances may go
            // above it.
            StarsVal = Mathf.Clamp(StarsVal, 0, GameManager.Instance.GetNubStarsToUnlock());
        }

        UpdateUI();
    }

    public bool CanUnlock()
    {
        return StarsVal >= GameManager.Instance.GetNubStarsToUnlock();
    }

    public void Save()
    {
        PlayerPrefs.SetInt("Stars", StarsVal);
    }
}
