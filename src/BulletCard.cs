/*
 * Shows one bullet type as a selectable card with its icon, its remaining count, and grey colours
 * when empty. The count is kept in the card and written to PlayerPrefs under the bullet's
 * bulletName whenever it changes. Selecting a card deselects the other cards under the same parent
 * and passes the bullet to the GameManager's Shooter. A count of -100 marks an infinite bullet,
 * which is shown with no number and counts as available.
 */
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BulletCard : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI bulletsCount;
    [SerializeField] private Image bulletImage, bgImage;
    [SerializeField] private Shadow bgImageShadow;
    [SerializeField] private GameObject selectImage, greyImage;
    [SerializeField] private Button selectBtn;

    public Bullet Bullet => bullet;
    public int CurrentBullets => _currentBullets;

    private Bullet bullet;
    private int _currentBullets;
    private bool _usePlus;
    private AudioSource _audio;

    private void Awake()
    {
        // Takes the Button on this object, replacing any serialized reference, and looks up the
        // AudioSource on the root object.
        selectBtn = GetComponent<Button>();
        _audio = transform.root.GetComponent<AudioSource>();
    }

    private void Start()
    {
        // Clearing listeners first leaves a single Select handler on the button.
        selectBtn.onClick.RemoveAllListeners();
        selectBtn.onClick.AddListener(() => { Select(true); });
    }

    public void SetBullet(Bullet newBullet, int bulletCount, bool usePlus = false)
    {
        bullet = newBullet;
        bulletImage.sprite = bullet.icon;
        _currentBullets = bulletCount;
        _usePlus = usePlus;
        UpdateUI();
    }

    public void AddBulletCount(int bulletCount)
    {
        if (bullet.infinite) return;
        _currentBullets += bulletCount;
        // Negative totals are raised to 0 and there is no upper cap. Example: 0 + (-1) gives -1,
        // which is stored as 0.
        _currentBullets = Mathf.Clamp(_currentBullets, 0,_currentBullets);
        UpdateUI();
        PlayerPrefs.SetInt(bullet.bulletName,_currentBullets);
        // Running out selects the first card under the same parent, with animation.
        if (_currentBullets == 0)
        {
            GameManager.Instance.shipjili();
            transform.parent.GetChild(0).GetComponent<BulletCard>().Select(true);
        }
    }

    private void Update()
    {
        // The shared flag is cleared by whichever card reads it first, so in a given frame only
        // that card refreshes.
        if (GameManager.Instance.isjili)
        {
            UpdateUI();
            GameManager.Instance.isjili = false;
            print("--------------");
        }
        
    }
    private void UpdateUI()
    {
        // Example: -100 shows empty text, and 5 shows "+5" with usePlus or "5" without it.
        bulletsCount.text = _currentBullets == -100 ? "" : _usePlus ? "+" + _currentBullets.ToString() : _currentBullets.ToString();
        bgImage.color = HasBullets() ? bullet.selected : bullet.deSelected;
        greyImage.SetActive(!HasBullets());
    }

    public void Select(bool select, bool animate = true)
    {
        if (animate)
        {
            // A limited bullet with no count only shakes the card and returns, leaving the current
            // selection unchanged.
            if (!bullet.infinite && _currentBullets <= 0)
            {
               
                transform.GetChild(1).DOPunchPosition (new Vector3(10,0,0),.3f,10,1);
                print("------------------");
                GameManager.Instance.shipjili();
                return;
            }
            transform.GetChild(1).DOPunchScale (Vector3.one*0.05f, 0.3f, 10, 1);
            _audio.PlayOneShot(bullet.startSound);
            print("-=================");
            
        }

        if (select)
        {
            // The other cards are deselected without animation, so they skip the empty check and
            // the sound.
            foreach (var card in transform.parent.GetComponentsInChildren<BulletCard>())
            {
                if (card != this)
                {
                    card.Select(false, false);
                }
            }
            GameManager.Instance.Shooter.SetBullet(bullet);
        }
        transform.localScale = select ? Vector3.one * 1.1f : Vector3.one;
        bgImageShadow.enabled = !select;
        selectImage.SetActive(select);
    }

    private bool HasBullets()
    {
        return _currentBullets == -100 || _currentBullets > 0;
    }
}
